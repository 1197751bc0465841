/*
 * Keeps every open document in a static dictionary keyed by an integer id and tracks the newest
 * id. Ids come from a counter that starts at -1 and only grows, so the first document gets 0 and a
 * closed document's id is never handed out again. GetDocument returns null for any id not in the
 * dictionary.
 */
using System.Collections.Generic;
using MultiCamCaptureEditor;

namespace MultiCamCaptureEditor
{
    public class DocumentManager
    {
        static int _curID = -1;
        static int _latestDocID = -1;
        static Dictionary<int, Document> _docDic = new Dictionary<int, Document>();

        /// 创建空的Document
        /// true-新建默认的轨道，false-不创建默认轨道
        public static int CreateEmptyDocument(int nTracks, bool bAddDefaultTracks = true)
        {
            // Default tracks end up as MultiCam at 0, PIP at 1 and Keystroke at 2, because the
            // first PIP is inserted at index 1; that is why GetTrack(1) is the PIP track whose
            // position is set.
            Document doc = new Document();
            if (bAddDefaultTracks)
            {
                var seq = doc.Sequence;
                seq.AddTrack(Track.TrackType.MultiCam);
                seq.AddTrack(Track.TrackType.PIP);
                seq.AddTrack(Track.TrackType.Keystroke);
                seq.GetTrack(1).PIPPosition.Copy(PipPosition.BottomRight);
                seq.GetTrack(1).PIPIconPosition = PipIconPosition.BottomRight;

            }
            ++_curID;
            _docDic[_curID] = doc;
            _latestDocID = _curID;
            return _curID;
        }

        public static int GetLatestDocuemntID()
        {
           return _latestDocID;
        }

        ///
        /// 从磁盘打开第docid个文档并读取到内存
        ///
        public static int Open(string path)
        {
            // A path that is already open returns -1, as does a failed load; neither uses up an
            // id.
            foreach (var id in _docDic)
            {
                if (id.Value.Path == path)
                    return -1;
            }

            Document doc = new Document();
            if (!doc.Load(path))
                return -1;

            ++_curID;
            _docDic[_curID] = doc;
            _latestDocID = _curID;

            return _curID;
        }

        ///
        /// 保存第docid个文档到磁盘上的path路径处
        ///
        /// 自身有关编辑生成的文档ID
        /// 文档的存储路径
        /// 保存是否成功
        public static bool Save(int docId, string path)
        {
            Document doc = GetDocument(docId);
            if (doc == null)
                return false;

            return doc.Store(path);
        }

        ///
        /// 关闭第docid个文档
        ///
        public static void Close(int docId)
        {
            Document doc = GetDocument(docId);
            if (doc == null)
                return;
            doc.Close();
            _docDic.Remove(docId);
            // The latest id becomes the largest remaining key, or -1 once no document is left.
            _latestDocID = -1;
            foreach (var id in _docDic.Keys)
                if (id > _latestDocID)
                    _latestDocID = id;
        }

        ///
        /// 获取第docid个文档的引用
        ///
        /// 目标文档的引用
        public static Document GetDocument(int docId)
        {
            if (!_docDic.ContainsKey(docId))
                return null;
                 
            return _docDic[docId];
        }
    }
}
