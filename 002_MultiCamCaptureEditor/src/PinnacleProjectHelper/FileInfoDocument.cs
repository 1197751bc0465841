/*
 * Keeps a list of FileInfo entries looked up by path, compared case-insensitively through ToLower.
 * An unknown path is added on its first lookup, so each distinct path keeps one ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows;


namespace MultiCamCaptureEditor.PinnacleProjectHelper
{
    internal class FileInfoDocument : List<FileInfo>
    {
        public int GetFileIDByPath(string path)
        {
            var fileInfo = GetFileInfoByPath(path);
            return fileInfo.PinnacleFileID;
        }

        public FileInfo GetFileInfoByPath(string path)
        {
            FileInfo fileInfo = this.Find(i => i.FilePath.ToLower() == path.ToLower());
            if (fileInfo == null)
            {
                fileInfo = new FileInfo(path, GetNewID());
                this.Add(fileInfo);
            }
            return fileInfo;
        }

        private int GetNewID()
        {
            // The next ID is the last entry's ID plus one, e.g. IDs 0, 1, 2 give 3; an empty list
            // starts at 0.
            return this.Count == 0 ? 0 : this[Count - 1].PinnacleFileID + 1;
        }
    }
}
