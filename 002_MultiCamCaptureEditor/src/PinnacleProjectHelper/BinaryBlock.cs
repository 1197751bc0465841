/*
 * Writes one identified block of text content into an XML document as a child element of a
 * caller-supplied parent.
 */
using System.Xml;

namespace MultiCamCaptureEditor.PinnacleProjectHelper
{
    class BinaryBlock : MCLObject
    {
        public static readonly string RightUpperPropertyID = "c32s:283f30c7-af8";
        public static readonly string RightUpperPropertyString = "";
        public static readonly string LeftUpperPropertyID = "c32s:ad7a7f31-b0e";
        public static readonly string LeftUpperPropertyString = "";
        public static readonly string RightBottomPropertyID = "c32s:182877f9-b0e";
        public static readonly string RightBottomPropertyString = "";
        public static readonly string LeftBottomPropertyID = "c32s:8afe2769-afa";
        public static readonly string LeftBottomPropertyString = "";
        /// <summary>
        /// Save writes nothing unless this and BlockContent are both non-empty.
        /// </summary>
        public string BinBlockID = string.Empty;
        public string BlockContent = string.Empty;

        /// <summary>
        /// Returns false and leaves parent unchanged when either field is null or empty; otherwise
        /// appends one element and returns true.
        /// </summary>
        public bool Save(XmlDocument doc, ref XmlElement parent)
        {
            if (string.IsNullOrEmpty(BinBlockID) || string.IsNullOrEmpty(BlockContent)) return false;

            var n = doc.CreateElement("Bin3FFF");
            n.SetAttribute("BinBlockID", BinBlockID);
            // Setting InnerText escapes XML special characters, so the content is stored as text
            // rather than markup.
            n.InnerText = BlockContent;
            parent.AppendChild(n);
            return true;
        }
    }
}
