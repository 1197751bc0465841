/*
 * Defines the handler signature and the event data for document changes, which carry one
 * ChangeType saying what was added, removed or modified, or None.
 */
using System;
namespace MultiCamCaptureEditor {
    public delegate void DocumentChangedEventHandle(object sender, DocumentChangedEventArgs e);

    /// <summary>
    /// 当文档变化时携带该数据
    /// </summary>
    public class DocumentChangedEventArgs : EventArgs
    {
        public enum ChangeType
        {
            AddVideo,
            AddCamera,
            AddScreenCapture,
            AddPIP,
            AddTitle,
            RemoveVideo,
            ModifyVideo,
            None,
        }
        private ChangeType _changeType;
        public ChangeType Type
        {
            set { _changeType = value; }
            get { return _changeType; }
        }
        public DocumentChangedEventArgs(ChangeType type)
        {
            _changeType = type;
        }
    }
}
