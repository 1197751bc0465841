/*
 * Describes picture-in-picture placement as fractions of the frame, with four preset corner boxes,
 * and a value type that identifies an audio selection by file name and clip id. PipPosition is
 * mutable: Copy and the copy constructor transfer all four fractions, and Diff reports whether any
 * of them changed. AudioSelectItem equality deliberately ignores its Update flag.
 */
namespace MultiCamCaptureEditor
{
    /// <summary>
    /// The corner a PIP track sits in; project files store these names.
    /// </summary>
    public enum PipIconPosition { UpLeft, UpRight, BottomLeft, BottomRight }
    public class PipPosition
    {
        #region Variables
        #region StaticVariables
        /// <summary>
        /// Each preset is a 0.3 by 0.3 box inset 0.1 from two edges; for example, UpRight starts at
        /// x 0.6, so its right edge lands at 0.9.
        /// </summary>
        public static readonly PipPosition UpLeft = new PipPosition(0.1, 0.1, 0.3, 0.3);
        public static readonly PipPosition UpRight = new PipPosition(0.6, 0.1, 0.3, 0.3);
        public static readonly PipPosition BottomLeft = new PipPosition(0.1, 0.6, 0.3, 0.3);
        public static readonly PipPosition BottomRight = new PipPosition(0.6, 0.6, 0.3, 0.3);
        #endregion

        #endregion

        public PipPosition(double px, double py, double pw, double ph)
        {
            PercentX = px;
            PercentY = py;
            PercentW = pw;
            PercentH = ph;
        }
        public PipPosition(PipPosition position)
        {
            Copy(position);
        }

        public double PercentX
        {
            get;
            set;
        }
        public double PercentY
        {
            get;
            set;
        }
        public double PercentW
        {
            get;
            set;
        }
        public double PercentH
        {
            get;
            set;
        }
        public void Copy(PipPosition pipPosition)
        {
            PercentX = pipPosition.PercentX;
            PercentY = pipPosition.PercentY;
            PercentW = pipPosition.PercentW;
            PercentH = pipPosition.PercentH;
        }
        /// <summary>
        /// Returns true when any single fraction differs, using exact double comparison, so 0.3
        /// against a computed 0.30000000000000004 counts as a change.
        /// </summary>
        public bool Diff(PipPosition position)
        {
            return PercentX != position.PercentX || PercentY != position.PercentY ||
                    PercentW != position.PercentW || PercentH != position.PercentH;
        }
   }
   public struct AudioSelectItem
    {
        public string FileName;
        public ulong ClipId;
        public bool Update;

        public override bool Equals(object obj)
        {
            // Delegates to operator ==, so two items differing only in Update compare equal.
            return (obj is AudioSelectItem) && (this == (AudioSelectItem)obj);
        }
        public override int GetHashCode()
        {
            // Hashes only the two fields that operator == compares, keeping equal items in the
            // same hash bucket.
            return FileName.GetHashCode() ^ ClipId.GetHashCode();
        }

        public static bool operator ==(AudioSelectItem x, AudioSelectItem y)
        {
            // String == compares file names by value and is case-sensitive.
            return x.FileName == y.FileName && x.ClipId == y.ClipId;
        }

        public static bool operator !=(AudioSelectItem x, AudioSelectItem y)
        {
            return !(x == y);
        }
    }
}
