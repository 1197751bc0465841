/*
 * Loads preset title styles from an XML file beside the executable into a static list of preview
 * models, once per process. LoadTitleStyleFile first gathers the sorted names of installed font
 * families, then reads the file and hands it to _loadStyles, which walks the Text elements under
 * the root and calls _loadText for each. _loadText builds a TitleText from the element's
 * attributes and drops entries whose font is not installed. A failed read or a parse exception
 * stops loading quietly, and any models added before it stay in the list.
 */
using MultiCamCaptureEditor.Controls.Settings;
using MultiCamCaptureEditor.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Drawing.Text;
using System;
using System.Xml;
using System.Globalization;

namespace MultiCamCaptureEditor
{
    class TitleStyleManager
    {
        public static void LoadTitleStyleFile()
        {
            // The guard rests on the model list alone, so if no style was added, a later call runs
            // the whole load again.
            if (_vecTitleModels.Count != 0)
                return;

            InstalledFontCollection installedFontColl = new InstalledFontCollection();
            foreach (var fontFamily in installedFontColl.Families)
            {
                if (!fontFamily.Name.Equals( "" ) )
                    _fontFamiliesList.Add(fontFamily.Name);
            }
            _fontFamiliesList.Sort();

            XmlDocument xml = new XmlDocument();
            try
            {
                // On a read or parse failure the font list is already filled but no model is
                // added.
                xml.Load(TITLE_STYLE_FILENAME);
            }
            catch (Exception)
            {
                return;
            }
            _loadStyles(xml);
        }


        static private bool _loadStyles(XmlDocument xml)
        {
            try
            {
                // The document's root element must be the Title_Style element. An XML
                // declaration or comment before it is skipped.
                if (xml.DocumentElement is XmlElement node && node.Name == "Title_Style" && node.HasChildNodes)
                {
                    // Whitespace and comment nodes are not XmlElements, so the cast below yields
                    // null and they are skipped.
                    foreach (var childNode in node.ChildNodes)
                    {
                        var textNode = childNode as XmlElement;
                        if (textNode == null || textNode.Name != "Text")
                            continue;
                        _loadText(textNode);
                    }
                }
            }
            catch (Exception)
            {
                // An exception from one Text element ends the loop, so later elements are not
                // loaded while earlier ones remain.
                return false;
            }
            return true;
        }

        static private void _loadText(XmlElement textNode)
        {
            // The displayed text always starts as the localized default label; the XML holds only
            // styling.
            TitleText text = new TitleText() { TextStr = StringTranslator.GetString("TitleTextDefault_Label") };
            text.FontFamily = textNode.GetAttribute("FontFamily");
            // Only fonts whose exact name matches an installed family are accepted; other entries
            // are dropped without error.
            if (!_fontFamiliesList.Contains(text.FontFamily))
                return;
            text.FontSize = Convert.ToInt32(textNode.GetAttribute("FontSize"));
            text.FontColor = (Color)ColorConverter.ConvertFromString(textNode.GetAttribute("FontColor"));
            // Left and Top are parsed with the invariant culture, so "12.5" reads the same on a
            // locale that uses a decimal comma.
            text.Left = Convert.ToDouble(textNode.GetAttribute("Left"), CultureInfo.InvariantCulture);
            text.Top = Convert.ToDouble(textNode.GetAttribute("Top"), CultureInfo.InvariantCulture);
            // Only the exact value "1" switches bold, italic or underline on; any other value, or
            // a missing attribute, leaves it off.
            text.IsBold = textNode.GetAttribute("IsBold") == "1" ? FontWeights.Bold : FontWeights.Normal;
            text.IsItalic = textNode.GetAttribute("IsItalic") == "1" ? FontStyles.Italic : FontStyles.Normal;
            text.IsUnderline = textNode.GetAttribute("IsUnderline") == "1";
            text.AnimationType = (TitleAnimation)Convert.ToInt32(textNode.GetAttribute("AnimationType"));
            text.AnimationSpeed = Convert.ToInt32(textNode.GetAttribute("Speed"));
            var titleModel = new TitlePreviewModel(text);
            _vecTitleModels.Add(titleModel);
        }

        /// <summary>
        /// Resolved from the application base directory rather than the current working directory.
        /// </summary>
        private static readonly string TITLE_STYLE_FILENAME = AppDomain.CurrentDomain.BaseDirectory + "PresetStyle\\TitleStyle.xml";
        private static List<TitlePreviewModel> _vecTitleModels = new List<TitlePreviewModel>();
        public static List<TitlePreviewModel> TITLE_MODELS
        {
            get { return _vecTitleModels; }
        }
        private static List<string> _fontFamiliesList = new List<string>();

    }
}
