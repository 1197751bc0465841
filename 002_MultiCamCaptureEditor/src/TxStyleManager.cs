/*
 * Loads transition presets from an XML file beside the executable into a static list of
 * TxItemModel, once per process. LoadTxStyleFile starts the default image load, reads the file and
 * passes it to _loadStyles, which calls _loadTxItemAsync for each TxItem element under the
 * Tx_Style root. Each item gets its file name prefixed with the mfx folder and its name
 * translated, and it is kept only if its animated bitmap loads. A failed read or a parse exception
 * ends loading quietly, and earlier items stay.
 */
using MultiCamCaptureEditor.Controls.Settings;
using MultiCamCaptureEditor.Model;
using System.Collections.Generic;
using System.Windows;
using System.Drawing.Text;
using System;
using System.Xml;

namespace MultiCamCaptureEditor
{
    class TxStyleManager
    {
        public static void LoadTxStyleFile()
        {
            // If no item was added, a later call repeats the whole load.
            if (_vecTxItemModels.Count != 0)
                return;
            TxItemModel.LoadDefaultPNGAsync();
            XmlDocument xml = new XmlDocument();
            try
            {
                xml.Load(TX_STYLE_FILENAME);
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
                // The document's root element must be the Tx_Style element. An XML declaration
                // or comment before it is skipped.
                if (xml.DocumentElement is XmlElement node && node.Name == "Tx_Style" && node.HasChildNodes)
                {
                    foreach (var childNode in node.ChildNodes)
                    {
                        var txItemNode = childNode as XmlElement;
                        if (txItemNode == null || txItemNode.Name != "TxItem")
                            continue;
                        // This is a plain void method, so each item is fully built before the next
                        // element is read.
                        _loadTxItemAsync(txItemNode);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        static private void _loadTxItemAsync(XmlElement txItemNode)
        {
            TxItemModel txItem = new TxItemModel();
            txItem.FileName = TX_FOLDER + txItemNode.GetAttribute("FileName");
            txItem.TxName = StringTranslator.GetString(txItemNode.GetAttribute("TxName"));
            // A missing or non-numeric Direction value makes Convert throw; _loadStyles catches it
            // and stops the remaining items.
            txItem.Direction = Convert.ToInt32(txItemNode.GetAttribute("Direction"));
            txItem.DirectionAttr = Convert.ToInt32(txItemNode.GetAttribute("DirectionAttr"));
            bool bRst = txItem.LoadAnimatedBMP();
            if ( bRst )
                _vecTxItemModels.Add(txItem);
        }

        private static readonly string TX_STYLE_FILENAME = AppDomain.CurrentDomain.BaseDirectory + "PresetStyle\\TxStyle.xml";
        private static List<TxItemModel> _vecTxItemModels = new List<TxItemModel>();
        public static List<TxItemModel> TX_MODELS
        {
            get { return _vecTxItemModels; }
        }
        /// <summary>
        /// A relative folder, unlike the style file path, which starts from the application base
        /// directory.
        /// </summary>
        private static readonly string TX_FOLDER = "mfx\\";
    }
}
