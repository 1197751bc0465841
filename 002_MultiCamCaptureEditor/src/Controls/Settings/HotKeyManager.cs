/*
 * Reads hot key definitions once from an XML file under the application's base directory into a
 * static list shared by the whole process. LoadHotKeySettingFile loads the document, _loadSetting
 * walks the root's KeyItem children, and _loadHotKeyItem parses each one into a HotKeyItem that
 * HotKeyItems then exposes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Xml;

namespace MultiCamCaptureEditor.Controls.Settings
{
    public class HotKeyManager
    {
        #region Defination

        /// <summary>
        /// The path is built by plain concatenation, so it relies on BaseDirectory ending with a
        /// separator.
        /// </summary>
        private static readonly string HOTKEY_FILENAME = AppDomain.CurrentDomain.BaseDirectory + @"PresetStyle\HotKeySetting.xml";

        private static List<HotKeyItem> _vecHotKeyItems = new List<HotKeyItem>();

        #endregion

        #region Method

        /// <summary>
        /// 读取xml文件中HotKey的设置.
        /// </summary>
        public static void LoadHotKeySettingFile()
        {
            // A non-empty list means an earlier call already loaded items, so the file is read
            // only once; an empty list, including after a failed load, lets the next call try
            // again.
            if (_vecHotKeyItems.Count > 0)
            {
                return;
            }

            XmlDocument document = new XmlDocument();
            try
            {
                document.Load(HOTKEY_FILENAME);
            }
            catch (Exception)
            {
                // A missing or malformed file is ignored and leaves the list empty.
                return;
            }

            _loadSetting(document);
            return;
        }

        /// <summary>
        /// 加载xml文件中HotKey的设置
        /// </summary>
        private static bool _loadSetting(XmlDocument xml)
        {
            try
            {
                // Only the document's root element is checked; an XML declaration or comment
                // before the HotKey element is skipped.
                XmlElement topNode = xml.DocumentElement;
                if (topNode != null && topNode.Name == "HotKey" && topNode.HasChildNodes)
                {
                    foreach (object nodeObj in topNode.ChildNodes)
                    {
                        XmlElement itemNode = nodeObj as XmlElement;
                        if (itemNode == null || itemNode.Name != "KeyItem")
                        {
                            continue;
                        }
                        _loadHotKeyItem(itemNode);
                    }
                }
            }
            catch (Exception)
            {
                // A conversion failure in any item stops the walk here, but items added before it
                // stay in the list, and the count check above then blocks a reload.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 加载HotKey子节点的内容并保存了HotKeyItem.
        /// </summary>
        private static void _loadHotKeyItem(XmlElement hotkeyItemNode)
        {
            string name = hotkeyItemNode.GetAttribute("name");
            // id and selectKey are read as hexadecimal, so "1A" gives 26, while key is decimal and
            // cast straight to Key; a missing attribute yields an empty string and the conversion
            // throws.
            uint id = Convert.ToUInt32(hotkeyItemNode.GetAttribute("id"), 16);

            Key key = (Key)(Convert.ToInt32(hotkeyItemNode.GetAttribute("key")));
            uint selectkey = Convert.ToUInt32(hotkeyItemNode.GetAttribute("selectKey"), 16);

            HotKeyItem temp = new HotKeyItem(name, key, selectkey, id);
            _vecHotKeyItems.Add(temp);
        }

        /// <summary>
        /// 获取hotkeyitem值
        /// </summary>
        public static List<HotKeyItem> HotKeyItems
        {
            get
            {
                // The live list is returned, so changes made by callers alter the shared state.
                return _vecHotKeyItems;
            }
        }
        #endregion
    }
}
