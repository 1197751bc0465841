/*
 * Presents one timeline track to a track-header view as bindable properties. The constructor
 * copies the Track's values straight into fields, while Refresh goes through the setters so that
 * PropertyChanged fires only for values that actually differ; most setters ignore equal values,
 * but a few always raise. Both paths read shared application state: the preview control's
 * recording flag decides whether deletion is offered, and the main window supplies one of four PIP
 * button styles chosen by the track's PIP icon position. The brushes, margin and fonts are header
 * appearance with fixed defaults that only callers change.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using MultiCamCaptureEditor.Controls;
using MultiCamCaptureEditor.Controls.Settings;
using static MultiCamCaptureEditor.TimelineControl;

using Media = System.Windows.Media;

namespace MultiCamCaptureEditor.Model
{
    public class TrackHeadModel : INotifyPropertyChanged
    {
        #region Constructors


        /// <summary>
        /// PreviewControl._previewControl and MainWindow._mainWindow must already exist, because
        /// both are dereferenced here. Assigning fields instead of properties raises no
        /// PropertyChanged events, which cannot matter before any view has bound.
        /// </summary>
        public TrackHeadModel(Track track) {
            _track = track;

            _trackName = track.Name;
            _trackType = track.Type;
            _trackId = track.Id;
            _trackSyncOpen = track.SyncOpen;
            _trackSoundOpen = track.SoundOpen;
            _trackSoundButtonEnable = track.SoundButtonEnable;
            // Calls Copy on the PipPosition made by the field initializer instead of keeping a
            // reference to the Track's instance.
            _trackPIPPosition.Copy(track.PIPPosition);
            _trackPIPIconPosition = track.PIPIconPosition;
            _trackHeight = track.Height;

            // Deleting a track is not offered while a recording is in progress; the flag is read
            // once here and again on each Refresh.
            if(PreviewControl._previewControl.IsRecording)
                _deleteButtonEnable = false;
            else
                _deleteButtonEnable = true;

            _currentFontColor = track.FontColor;
            _currentBackgroundColor = track.BackgroundColor;
            _keystrokeAvailable = track.KeystrokeEnable;

            // FindResource throws if a key is missing from the main window's resources, and a
            // position outside these four leaves the style null.
            if(_trackPIPIconPosition == PipIconPosition.UpLeft)
                _PIPButtonStyle = MainWindow._mainWindow.FindResource("TrackHeadPIPULButton_Style") as Style;
            else if(_trackPIPIconPosition == PipIconPosition.UpRight)
                _PIPButtonStyle = MainWindow._mainWindow.FindResource( "TrackHeadPIPURButton_Style") as Style;
            else if (_trackPIPIconPosition == PipIconPosition.BottomLeft)
                _PIPButtonStyle = MainWindow._mainWindow.FindResource("TrackHeadPIPBLButton_Style") as Style;
            else if (_trackPIPIconPosition == PipIconPosition.BottomRight)
                _PIPButtonStyle = MainWindow._mainWindow.FindResource("TrackHeadPIPBRButton_Style") as Style;

            // ulong.MaxValue marks a track with no link. Any other value is shown as decimal text,
            // so link 3 gives LinkNumber "3" and IsLink true.
            if (track.LinkNumber != ulong.MaxValue)
            {
                LinkNumber = track.LinkNumber.ToString();
                IsLink = true;
            }
            else
            {
                LinkNumber = string.Empty;
                IsLink = false;
            }
        }

        /// <summary>
        /// Brings this header in line with a possibly different Track object. Each setter compares
        /// before raising, so calling Refresh with unchanged data sends no notifications apart from
        /// DeleteButtonEnable, whose setter always raises.
        /// </summary>
        public void Refresh(Track track)
        {
            _track = track;
            TrackName = track.Name;
            TrackId = track.Id;
            TrackType = track.Type;
            TrackSoundOpen = track.SoundOpen;
            TrackSoundButtonEnable = track.SoundButtonEnable;
            TrackSyncOpen = track.SyncOpen;
            TrackHeight = track.Height;
            // Replaced with a new instance only when Diff reports a difference, so the setter
            // receives a different value and raises TrackPIPPosition. The Track's own instance is
            // not shared.
            if (TrackPIPPosition.Diff(track.PIPPosition))
                TrackPIPPosition = new PipPosition(track.PIPPosition);
            if (PreviewControl._previewControl.IsRecording)
                DeleteButtonEnable = false;
            else
                DeleteButtonEnable = true;

            CurrentFontColor = track.FontColor;
            CurrentBackgroundColor = track.BackgroundColor;
            KeystrokeAvailable = track.KeystrokeEnable;

            // The style lookup runs only when the icon position changed. The setter updates
            // _trackPIPIconPosition before the checks below read that field.
            if (TrackPIPIconPosition != track.PIPIconPosition)
            {
                TrackPIPIconPosition = track.PIPIconPosition;
                if (_trackPIPIconPosition == PipIconPosition.UpLeft)
                    PIPButtonStyle = MainWindow._mainWindow.FindResource("TrackHeadPIPULButton_Style") as Style;
                else if (_trackPIPIconPosition == PipIconPosition.UpRight)
                    PIPButtonStyle = MainWindow._mainWindow.FindResource("TrackHeadPIPURButton_Style") as Style;
                else if (_trackPIPIconPosition == PipIconPosition.BottomLeft)
                    PIPButtonStyle = MainWindow._mainWindow.FindResource("TrackHeadPIPBLButton_Style") as Style;
                else if (_trackPIPIconPosition == PipIconPosition.BottomRight)
                    PIPButtonStyle = MainWindow._mainWindow.FindResource("TrackHeadPIPBRButton_Style") as Style;
            }

            if (track.LinkNumber != ulong.MaxValue)
            {
                LinkNumber = track.LinkNumber.ToString();
                IsLink = true;
            }
            else
            {
                LinkNumber = string.Empty;
                IsLink = false;
            }
        }
        #endregion


        #region Fields

        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises for the given name only when a handler is attached; before a view binds, setters
        /// just store the value.
        /// </summary>
        private void OnPropertyChanged(String propName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
        private string _trackName;
        Track _track = null;
        private ulong _trackId;
        private Track.TrackType _trackType;
        private bool _trackSoundOpen;
        /// <summary>
        /// Public field behind TrackPIPIconPosition. Writing it directly skips both the change
        /// notification and the style update done in Refresh.
        /// </summary>
        public PipIconPosition _trackPIPIconPosition;
        private bool _trackSoundButtonEnable;
        private bool _trackSyncOpen;
        /// <summary>
        /// Starts as 0,0,1,1; the constructor then calls Copy on this instance with the Track's
        /// position.
        /// </summary>
        private PipPosition _trackPIPPosition = new PipPosition(0, 0, 1, 1);
        private double _trackHeight;

        /// <summary>
        /// The border is transparent on the left and black on the other sides by default. The brush
        /// setters below compare references, so changing the colour inside a brush already held
        /// raises no event.
        /// </summary>
        private Media.SolidColorBrush _leftBorderBrush = new Media.SolidColorBrush(Media.Colors.Transparent);
        private Media.SolidColorBrush _topBorderBrush = new Media.SolidColorBrush(Media.Colors.Black);
        private Media.SolidColorBrush _rightBorderBrush = new Media.SolidColorBrush(Media.Colors.Black);
        private Media.SolidColorBrush _bottomBorderBrush = new Media.SolidColorBrush(Media.Colors.Black);
        private Style _PIPButtonStyle;
        /// <summary>
        /// Shifts the header border up by 2 by default.
        /// </summary>
        private Thickness _boederMargin = new Thickness(0, -2, 0, 0);
        private int _comboxSelectIndex = 0;
        private Media.SolidColorBrush _gridBackGroundBrush = new Media.SolidColorBrush(Media.Colors.Transparent);
        /// <summary>
        /// Default text colour: an opaque gray with equal red, green and blue.
        /// </summary>
        private Media.SolidColorBrush _textBlockBrush = new Media.SolidColorBrush(Media.Color.FromArgb(0xFF, 0xB8, 0xB8, 0xB8));
        private bool _deleteButtonEnable = true;
        private bool _keystrokeButtonEnable = true;
        private string _linkNumber = string.Empty;
        private bool _isLink = false;

        private Media.Color _currentFontColor = Media.Colors.White;
        private Media.Color _currentBackgroundColor = Media.Colors.Transparent;

        private bool _keystrokeAvailable = false;

        /// <summary>
        /// FontSize and FontFamily raise no change notification, and neither the constructor nor
        /// Refresh sets them.
        /// </summary>
        private int _fontSize = 14;
        private string _fontFamily = "Verdana";

        #endregion


        #region Public Properties
        public string TrackName {
            get { return _trackName; }
            set {
                if (_trackName != value) {
                    _trackName = value;
                    OnPropertyChanged("TrackName");
                }
            }
        }

        public ulong TrackId {
            get { return _trackId; }
            set {
                if (_trackId != value) {
                    _trackId = value;
                    OnPropertyChanged("TrackId");
                }
            }
        }

        public Track.TrackType TrackType {
            get { return _trackType; }
            set {
                if (_trackType != value) {
                    _trackType = value;
                    OnPropertyChanged("TrackType");
                }
            }
        }
        public bool TrackSoundOpen
        {
            get { return _trackSoundOpen; }
            set {
                if (_trackSoundOpen != value) {
                    _trackSoundOpen = value;
                    OnPropertyChanged("TrackSoundOpen");
                }
            }
        }

        public PipIconPosition TrackPIPIconPosition
        {
            get { return _trackPIPIconPosition; }
            set
            {
                if (_trackPIPIconPosition != value)
                {
                    _trackPIPIconPosition = value;
                    OnPropertyChanged("TrackPIPIconPosition");
                }
            }
        }

        public bool TrackSoundButtonEnable
        {
            get { return _trackSoundButtonEnable; }
            set
            {
                if (_trackSoundButtonEnable != value)
                {
                    _trackSoundButtonEnable = value;
                    OnPropertyChanged("TrackSoundButtonEnable");
                }
            }
        }

        public bool TrackSyncOpen {
            get { return _trackSyncOpen; }
            set {
                if (_trackSyncOpen != value) {
                    _trackSyncOpen = value;
                    OnPropertyChanged("TrackSyncOpen");
                }
            }
        }

        public PipPosition TrackPIPPosition {
            get { return _trackPIPPosition; }
            set {
                if (_trackPIPPosition != value) {
                    _trackPIPPosition = value;
                    OnPropertyChanged("TrackPIPPosition");
                }
            }
        }
        /// <summary>
        /// Compared with exact double equality, so any difference at all in Track.Height triggers a
        /// notification.
        /// </summary>
        public double TrackHeight {
            get { return _trackHeight; }
            set {
                if (_trackHeight != value)
                {
                    _trackHeight = value;
                    OnPropertyChanged("TrackHeight");
                }
            }
        }


        public Media.SolidColorBrush LeftBorderBrush {
            get { return _leftBorderBrush; }
            set {
                if (_leftBorderBrush != value)
                {
                    _leftBorderBrush = value;
                    OnPropertyChanged("LeftBorderBrush");
                }
            }
        }
        public Media.SolidColorBrush TopBorderBrush {
            get { return _topBorderBrush; }
            set {
                if (_topBorderBrush != value)
                {
                    _topBorderBrush = value;
                    OnPropertyChanged("TopBorderBrush");
                }
            }
        }
        public Media.SolidColorBrush RightBorderBrush {
            get { return _rightBorderBrush; }
            set {
                if (_rightBorderBrush != value)
                {
                    _rightBorderBrush = value;
                    OnPropertyChanged("RightBorderBrush");
                }
            }
        }
        public Media.SolidColorBrush BottomBorderBrush {
            get { return _bottomBorderBrush; }
            set {
                if (_bottomBorderBrush != value)
                {
                    _bottomBorderBrush = value;
                    OnPropertyChanged("BottomBorderBrush");
                }
            }
        }

        public Style PIPButtonStyle {
            get { return _PIPButtonStyle; }
            set {
                if (_PIPButtonStyle != value)
                {
                    _PIPButtonStyle = value;
                    OnPropertyChanged("PIPButtonStyle");
                }
            }
        }

        public Thickness BorderMargin {
            get { return _boederMargin; }
            set
            {
                if (_boederMargin != value)
                {
                    _boederMargin = value;
                    OnPropertyChanged("BorderMargin");
                }
            }
        }
        /// <summary>
        /// Has no backing field and returns the timeline control's shared collection, so every
        /// header sees the same sources and no PropertyChanged is raised for it.
        /// </summary>
        public ObservableCollection<SourceItemInfo> SourceChildren {
            get { return TimelineControl._timeLineControl.SourceChildren; }
        }

        /// <summary>
        /// Raises on every assignment, even of the same index, unlike the comparing setters.
        /// </summary>
        public int ComboxSelectIndex {
            get { return _comboxSelectIndex; }
            set
            {
                _comboxSelectIndex = value;
                OnPropertyChanged("ComboxSelectIndex");
            }
        }

        public Media.SolidColorBrush GridBackGroundBrush {
            get { return _gridBackGroundBrush; }
            set {
                if (_gridBackGroundBrush != value)
                {
                    _gridBackGroundBrush = value;
                    OnPropertyChanged("GridBackGroundBrush");
                }
            }
        }

        public Media.SolidColorBrush TextBlockBrush {
            get { return _textBlockBrush; }
            set {
                if (_textBlockBrush != value) {
                    _textBlockBrush = value;
                    OnPropertyChanged("TextBlockBrush");
                }
            }
        }

        /// <summary>
        /// Always raises, so each Refresh sends a DeleteButtonEnable notification even when the
        /// recording state did not change.
        /// </summary>
        public bool DeleteButtonEnable {
            get { return _deleteButtonEnable; }
            set {
                _deleteButtonEnable = value;
                OnPropertyChanged("DeleteButtonEnable");
            }
        }

        /// <summary>
        /// Also raises on every assignment. Nothing in this class sets it, so it stays true unless
        /// a caller changes it.
        /// </summary>
        public bool KeystrokeButtonEnable {
            get { return _keystrokeButtonEnable; }
            set {
                _keystrokeButtonEnable = value;
                OnPropertyChanged("KeystrokeButtonEnable");
            }
        }

        public string LinkNumber {
            get { return _linkNumber; }
            set {
                if (value != _linkNumber)
                {
                    _linkNumber = value;
                    OnPropertyChanged("LinkNumber");
                }
            }
        }

        public bool IsLink {
            get { return _isLink; }
            set {
                if (value != _isLink)
                {
                    _isLink = value;
                    OnPropertyChanged("IsLink");
                }
            }
        }

        public Media.Color CurrentFontColor {
            get { return _currentFontColor; }
            set {
                if (value != _currentFontColor)
                {
                    _currentFontColor = value;
                    OnPropertyChanged("CurrentFontColor");
                }
            }
        }

        public Media.Color CurrentBackgroundColor {
            get { return _currentBackgroundColor; }
            set {
                if (value != _currentBackgroundColor)
                {
                    _currentBackgroundColor = value;
                    OnPropertyChanged("CurrentBackgroundColor");
                }
            }
        }

        /// <summary>
        /// Mirrors Track.KeystrokeEnable; KeystrokeButtonEnable is a separate flag.
        /// </summary>
        public bool KeystrokeAvailable {
            get { return _keystrokeAvailable; }
            set {
                if (value != _keystrokeAvailable)
                {
                    _keystrokeAvailable = value;
                    OnPropertyChanged("KeystrokeAvailable");
                }
            }
        }

        public int FontSize {
            get { return _fontSize; }
            set { if (value != _fontSize) _fontSize = value; }
        }

        public string FontFamily {
            get { return _fontFamily; }
            // The null check lets a null stored family be replaced; setting an equal family does
            // nothing. No event is raised in either case.
            set { if (null == _fontFamily || !_fontFamily.Equals(value)) _fontFamily = value; }
        }
        #endregion

    }
}
