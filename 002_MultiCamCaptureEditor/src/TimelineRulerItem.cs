/*
 * Holds a timeline ruler mark's height and vertical offset on top of the position kept by
 * TimelineItem. The property setters raise no change notification, so Update is the way to change
 * values that bindings will see.
 */
namespace MultiCamCaptureEditor {
    /// <summary>タイムライン上の位置と大きさ、垂直位置を保持するコンテナです。</summary>
    public class TimelineRulerItem : TimelineItem {

        /// <summary>アイテムの高さを取得/設定します。</summary>
        public double Height {
            get {
                return this._height;
            }
            set {
                this._height = value;
            }
        }
        /// <summary>アイテムの垂直位置を取得/設定します。</summary>
        public double Top {
            get {
                return this._top;
            }
            set {
                this._top = value;
            }
        }
        /// <summary>すべてのプロパティを設定し、変更を通知します。</summary>
        public void Update(double pos, double height, double top) {
            this.TimelinePos = pos;
            this.Height = height;
            this.Top = top;
            // The new TimelinePos is announced as "Left".
            OnPropertyChanged("Left");
            OnPropertyChanged("Height");
            OnPropertyChanged("Top");
        }

        /// <summary>
        /// These defaults apply until the first Update.
        /// </summary>
        private double _height = 14.6;
        private double _top = 30;
    }
}
