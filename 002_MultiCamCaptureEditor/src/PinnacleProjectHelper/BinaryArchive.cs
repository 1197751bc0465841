/*
 * Writes every collected binary block inside one BinaryArchive element. That element is appended
 * to the parent only after each block has saved.
 */
using System.Collections.Generic;
using System.Xml;

namespace MultiCamCaptureEditor.PinnacleProjectHelper
{
    class BinaryArchive : MCLObject
    {
        public BinaryArchive()
        {

        }

        public bool Save(XmlDocument doc, ref XmlElement parent)
        {
            // With no blocks, nothing is written and the call still succeeds.
            if (this.BinaryBlockList.Count == 0)
                return true;

            XmlElement emBinaryArchive = doc.CreateElement("BinaryArchive");
            foreach (BinaryBlock binBlock in this.BinaryBlockList)
            {
                // On the first block that fails, the method returns false and the partly filled
                // element is never appended.
                if (!binBlock.Save(doc, ref emBinaryArchive))
                    return false;
            }
            parent.AppendChild(emBinaryArchive);
            return true;
        }

        public List<BinaryBlock> BinaryBlockList = new List<BinaryBlock>();		// member variable(s) for nested element(s)
    }
}
