/*
 * Pairs a timeline position with display text. Only Update raises change notifications.
 */
namespace MultiCamCaptureEditor {
    /// <summary>タイムライン上の位置とテキストを保持するコンテナです。</summary>
    public class TimelineTextItem : TimelineItem {

        /// <summary>表示テキストを取得/設定します。</summary>
        public string Text {
            get {
                return this._text;
            }
            set {
                this._text = value;
            }
        }
        /// <summary>すべてのプロパティを設定し、変更を通知します。</summary>
        public void Update(double pos, string text) {
            this.TimelinePos = pos;
            this.Text = text;
            // The position change is reported under the name "Left".
            OnPropertyChanged("Left");
            OnPropertyChanged("Text");
        }

        private string _text = string.Empty;
    }
}
