/*
 * Describes one media file: its full path, the folder and file name split at the last backslash, a
 * numeric file ID given by the caller, a fresh random Guid, and a CRC Guid computed from the path.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows;


namespace MultiCamCaptureEditor.PinnacleProjectHelper
{
    internal class FileInfo
    {
        public string FilePath = string.Empty;
        public string Path = string.Empty;
        public string Name = string.Empty;

        public int PinnacleFileID = -1;
        public Guid Guid = Guid.NewGuid();
        public Guid PinnacleFileCRC = new Guid();

        public FileInfo(string path, int pinnacleFileID)
        {
            FilePath = path;
            int slashPos = path.LastIndexOf('\\');
            // With no backslash, or only one at index 0, Path and Name stay empty.
            if (slashPos > 0 && slashPos < path.Count())
            {
                Path = path.Substring(0, slashPos);
                Name = path.Substring(slashPos + 1, path.Count() - slashPos - 1);

            }

            PinnacleFileID = pinnacleFileID;
            PinnacleFileCRC = PinnacleTools.PinnacleVfcoreHelper.GetFileCRC(path);
        }
    }
}
