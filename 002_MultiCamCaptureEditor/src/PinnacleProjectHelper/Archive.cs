/*
 * Writes the archive section of the project XML. Binary blocks go first. Then comes a MediaArchive
 * element that groups the file entries by directory. Each distinct directory, normalized to end in
 * a backslash, gets one Directory element. That element lists the File entries whose path matches
 * it, each carrying its file ID, GUID and CRC as attributes and its name as text.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;

namespace MultiCamCaptureEditor.PinnacleProjectHelper
{
    class Archive : MCLObject
    {
        /// <summary>
        /// Returns false only when the binary archive fails to save. A missing or empty Document
        /// still counts as success.
        /// </summary>
        public bool Save(XmlDocument doc, ref XmlElement parent)
        {
            if(BinaryArchive != null)
                if (!BinaryArchive.Save(doc, ref parent))
                    return false;
            
            if (Document != null && Document.Count > 0)
            {
                XmlElement emMediaArchive = doc.CreateElement("MediaArchive");
                List<string> directoryList = new List<string>();
                for (int i = 0; i < Document.Count; i++)
                {
                    // Example: the paths C:\a and C:\a\ both become C:\a\, so their files end up
                    // under a single Directory element.
                    string directoryName = Document[i].Path.EndsWith("\\") ? Document[i].Path : Document[i].Path + "\\";
                    if (!directoryList.Contains(directoryName))
                        directoryList.Add(directoryName);
                }
                foreach (string directory in directoryList)
                {
                    XmlElement emDirectory = doc.CreateElement("Directory");
                    emDirectory.SetAttribute("Path", directory);
                    // The whole list is rescanned for each directory, so the files inside a
                    // directory keep their order from Document.
                    for (int i = 0; i < Document.Count; i++)
                    {
                        string directoryName = Document[i].Path.EndsWith("\\") ? Document[i].Path : Document[i].Path + "\\";
                        if (directory == directoryName)
                        {
                            FileInfo file = Document[i];
                            XmlElement emFile = doc.CreateElement("File");
                            emFile.SetAttribute("FileID", file.PinnacleFileID.ToString());
                            emFile.SetAttribute("GUID", file.Guid.ToString());
                            emFile.SetAttribute("FileCRC", file.PinnacleFileCRC.ToString());
                            emFile.InnerText = file.Name;
                            emDirectory.AppendChild(emFile);
                        }
                    }
                    emMediaArchive.AppendChild(emDirectory);
                }
                parent.AppendChild(emMediaArchive);
            }
            return true;
        }

        public BinaryArchive BinaryArchive = new BinaryArchive();		// member variable(s) for nested element(s)
        /// <summary>
        /// Set by the caller before Save; when it is left null, no MediaArchive element is written.
        /// </summary>
        public FileInfoDocument Document = null;		// member variable(s) for nested element(s)
    }
}
