/*
 * A WPF user control for choosing the camera, microphone, encode format, resolution, frame rate,
 * anti-flicker frequency and latency of a capture track, either for a new camera or for an
 * existing track. Init records the mode and track id, and the Loaded handler then fills the bound
 * lists once and snapshots the starting choices into SettingBackup through GetSelection. FrameInfo
 * holds the device's encode → resolution → frame-rate table. The selection handlers use it to
 * refill the dependent list whenever an upstream choice changes, keeping the old choice when it is
 * still offered. The _inited flag keeps those handlers idle while the lists are being filled in
 * code.
 */
using MultiCamCaptureEditor.Controls.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MultiCamCaptureEditor
{
    public sealed partial class CameraSettings_CameraFrame : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Used as id, name and serial of the extra "no microphone" entry, which is always appended
        /// last to MicrophoneList.
        /// </summary>
        public static readonly string SPECIAL_DEVICE_NONE = "None";
        /// <summary>
        /// Step between latency choices: the latency list offers 0, 30, …, 300, so index n stands
        /// for n * 30.
        /// </summary>
        public static readonly int FRAME_LENGTH = 30;
        /// <summary>
        /// INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only IsComboBoxEnable raises this, so a binding to it updates when the combo boxes are
        /// enabled or disabled.
        /// </summary>
        void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            { PropertyChanged(this, new PropertyChangedEventArgs(propName)); }
        }

        /// <summary>
        /// Because DataContext is this control, XAML binds to these lists; within this class they
        /// are only assigned in the constructor and afterwards cleared and refilled, so bound
        /// controls keep the same instances.
        /// </summary>
        public ObservableCollection<CameraSetting.DeviceInfo> CameraList
        {
            get;
            set;
        }
        public ObservableCollection<CameraSetting.DeviceInfo> MicrophoneList
        {
            get;
            set;
        }

        public ObservableCollection<string> ResolutionList
        {
            get;
            set;
        }
        public ObservableCollection<string> EncodeList
        {
            get;
            set;
        }
        public ObservableCollection<int> FrameRateList
        {
            get;
            set;
        }

        public ObservableCollection<string> AntiList
        {
            get;
            set;
        }

        public ObservableCollection<string> LatencyList
        {
            get;
            set;
        }

        /// <summary>
        /// Encode name → resolution text ("WxH" in the configure path) → frame rates, as returned
        /// by EnumerateResolution for the current video device; the selection handlers read it to
        /// refill the dependent lists.
        /// </summary>
        private Dictionary<string, Dictionary<string, IList<int>>> FrameInfo
        {
            get;
            set;
        }

        private CameraSetting _settingBackup = new CameraSetting();
        public CameraSetting SettingBackup
        {
            get { return _settingBackup; }
            set { _settingBackup = value; }
        }

        /// <summary>
        /// Public field read directly by GetSelection; changing it through IsComboBoxEnable also
        /// notifies bindings.
        /// </summary>
        public bool isComboBoxEnable = true;

        /// <summary>
        /// False while the lists are being filled, so the SelectionChanged handlers ignore
        /// selections made in code.
        /// </summary>
        private bool _inited = false;

        private bool _addCamera = false;//配置 添加
        private ulong _trackId = ulong.MaxValue;//修改时的TrackId，添加情况为ulong.MaxValue
        /// <summary>
        /// Holds the latency property read from the device in configure mode; it is only written
        /// here.
        /// </summary>
        private int LastLatency = 0;

        /// <summary>
        /// Makes the Loaded handler run its setup once per instance, even if Loaded is raised
        /// again.
        /// </summary>
        private bool isInitalize = true;
        public CameraSettings_CameraFrame()
        {
            InitializeComponent();

            CameraList = new ObservableCollection<CameraSetting.DeviceInfo>();
            MicrophoneList = new ObservableCollection<CameraSetting.DeviceInfo>();

            ResolutionList = new ObservableCollection<string>();
            EncodeList = new ObservableCollection<string>();
            FrameRateList = new ObservableCollection<int>();

            LatencyList = new ObservableCollection<string>();
            AntiList = new ObservableCollection<string>();

            isInitalize = true;
            DataContext = this;
        }

        /// <summary>
        /// 初始化 add/Config
        /// </summary>
        /// <param name="bAddCamera"></param>
        /// <param name="trackId"></param>
        public void Init( bool bAddCamera, ulong trackId = ulong.MaxValue)
        {
            _addCamera = bAddCamera;
            _trackId = trackId;
        }

        private void AddCameraInit()
        {
            Clear();
            // The loop starts at 1, so the entry at index 0 of the enumeration is never offered;
            // devices already added to the library are skipped too.
            IList<Capture.DeviceInfo> videoDevices = Capture.CaptureManager.EnumerateDeviced(Capture.DeviceType.Video);
            CameraList.Clear();
            for (int i = 1; i < videoDevices.Count; i++)
            {
                Capture.DeviceInfo item = videoDevices[i];
                if (!LibraryControl._libraryControl.IsCameraAdded(item.ID))
                    CameraList.Add(new CameraSetting.DeviceInfo(item.ID, item.Name, item.SerailString));
            }
            if (CameraList.Count > 0)
            {
                VideoSoure.SelectedIndex = 0;
                // The first free camera is preselected, and its id drives the audio and resolution
                // lookups below.
                string key = CameraList[0].Id;

                IList<Capture.DeviceInfo> audioDevices = Capture.CaptureManager.EnumerateDeviced(Capture.DeviceType.Audio);
                MicrophoneList.Clear();
                int selectIndex = 0, curIndex = 0;
                foreach (var item in audioDevices)
                {
                    MicrophoneList.Add(new CameraSetting.DeviceInfo(item.ID, item.Name, item.SerailString));
                    // Preselects the microphone whose serial matches the camera's serial (a
                    // camera's own microphone); otherwise index 0 stays selected.
                    if (item.SerailString == CameraList[0].Serial)
                    {
                        selectIndex = curIndex;
                    }
                    curIndex++;
                }
                MicrophoneList.Add(new CameraSetting.DeviceInfo(SPECIAL_DEVICE_NONE, SPECIAL_DEVICE_NONE, SPECIAL_DEVICE_NONE));
                if (MicrophoneList.Count > 0)
                {
                    AudioSource.SelectedIndex = selectIndex;
                }

                Dictionary<string, Dictionary<string, IList<int>>> frameInfo = Capture.CaptureManager.EnumerateResolution(key);

                FrameInfo = frameInfo;

                foreach (var item in frameInfo)
                {
                    EncodeList.Add(item.Key);
                }
                if (EncodeList.Count > 0)
                {
                    int selected = 0;
                    // MJPEG is preferred when the camera offers it; otherwise the first encode in
                    // enumeration order is used.
                    if (frameInfo.ContainsKey("MJPEG"))
                    {
                        selected = GetKeyIndex(frameInfo, "MJPEG");
                        Encode.SelectedIndex = selected;
                    }
                    else
                    {
                        selected = 0;
                        Encode.SelectedIndex = 0;
                    }

                    Dictionary<string, IList<int>> resolutions = frameInfo[EncodeList[selected]];
                    foreach (var item in resolutions)
                    {
                        ResolutionList.Add(item.Key);
                    }
                    if (ResolutionList.Count > 0)
                    {
                        // The last resolution and the last frame rate in enumeration order are
                        // preselected.
                        Resolution.SelectedIndex = ResolutionList.Count - 1;

                        IList<int> frameRates = resolutions[ResolutionList[ResolutionList.Count - 1]];
                        foreach (var item in frameRates)
                        {
                            FrameRateList.Add(item);
                        }
                        if (FrameRateList.Count > 0)
                        {
                            FrameRate.SelectedIndex = FrameRateList.Count - 1;
                        }
                    }
                }

                string hzText = StringTranslator.GetString("Hz_Text");//"Hz";
                AntiList.Add("50 " + hzText);
                AntiList.Add("60 " + hzText);
                AntiCombox.SelectedIndex = 0;

                InitVideoLatency();

                // Defaults the latency to index 5, i.e. 5 * 30 = 150.
                LatencyCombox.SelectedIndex = 5;
            }
            else
            {
                // With no free camera, a single placeholder with a null id is shown and the combo
                // boxes are disabled, so GetSelection reports no video device.
                CameraList.Add(new CameraSetting.DeviceInfo(null, StringTranslator.GetString("None_Label"), null));
                VideoSoure.SelectedIndex = 0;
                IsComboBoxEnable = false;
            }
        }

        private void ConfigCameraInit()
        {
            Clear();

            // Configure mode reads the track's existing source item; the camera list holds only
            // that track's camera.
            SourceItem sourceItem = LibraryControl._libraryControl.GetSourceItem(_trackId);

            CameraList.Add(new CameraSetting.DeviceInfo(sourceItem.VideoInfo.ID, sourceItem.VideoInfo.Name, sourceItem.VideoInfo.SerailString));
            string key = sourceItem.VideoInfo.ID;
            VideoSoure.SelectedIndex = 0;


            IList<Capture.DeviceInfo> audioDevices = Capture.CaptureManager.EnumerateDeviced(Capture.DeviceType.Audio);
            int selectIndex = 0;
            for (int i = 0; i < audioDevices.Count; i++)
            {
                Capture.DeviceInfo item = audioDevices[i];
                MicrophoneList.Add(new CameraSetting.DeviceInfo(item.ID, item.Name, item.SerailString));
                // Selects the microphone the track currently uses by id; the check below moves the
                // selection to the "None" entry when the track has no microphone set.
                if (sourceItem.AudioInfo != null && item.ID == sourceItem.AudioInfo.ID)
                {
                    selectIndex = i;
                }
            }
            MicrophoneList.Add(new CameraSetting.DeviceInfo(SPECIAL_DEVICE_NONE, SPECIAL_DEVICE_NONE, SPECIAL_DEVICE_NONE));
            if (sourceItem.AudioInfo != null && SPECIAL_DEVICE_NONE == sourceItem.AudioInfo.ID)
                selectIndex = MicrophoneList.Count - 1;
            AudioSource.SelectedIndex = selectIndex;

            Dictionary<string, Dictionary<string, IList<int>>> frameInfo = Capture.CaptureManager.EnumerateResolution(key);

            FrameInfo = frameInfo;

            int width = 0, height = 0;
            Capture.CaptureManager.GetResolution(key, ref width, ref height);
            object val = 0d;
            string hzText = StringTranslator.GetString("Hz_Text");
            AntiList.Add("50 " + hzText);
            AntiList.Add("60 " + hzText);
            // Also stores the device's manual-enable state in _settingBackup, which GetSelection
            // later leaves untouched.
            int selectedIndex = AntiFlickerSelectIndex();
            AntiCombox.SelectedIndex = selectedIndex;

            selectedIndex = 0;
            InitVideoLatency(ref selectedIndex);

            LatencyCombox.SelectedIndex = selectedIndex;
            // The value read for this property id is used below as the current frame rate when
            // matching the table.
            Capture.CaptureManager.GetProperty(key, Capture.PropertyID.VIDEOPROCAMP_BACKLIGHTCOMPENSATION, ref val);
            double bcVal = (double)val;

            object codec = Capture.CodecType.AVC;
            // The value read here decides the current encode: AVC maps to "AVC", any other codec
            // to "MJPEG".
            Capture.CaptureManager.GetProperty(key, Capture.PropertyID.VIDEOPROCAMP_LIGHTINGCONDITIONS, ref codec);
            Capture.CodecType ct = (Capture.CodecType)codec;

            string encode = ct == Capture.CodecType.AVC ? "AVC" : "MJPEG";
            int encodeSelectedIndex = 0;
            bool isSelected = false;
            // Walks the whole table in enumeration order, so the three counters match positions in
            // EncodeList, ResolutionList and FrameRateList.
            foreach (var item in frameInfo)
            {
                EncodeList.Add(item.Key);
                int resolutionSelectedIndex = 0;
                foreach (var resolution in item.Value)
                {
                    int frameRateSelectedIndex = 0;
                    foreach (var framRate in resolution.Value)
                    {
                        // Picks the first entry whose encode, "WxH" resolution and frame rate all
                        // match the device's current state. Only then are ResolutionList and
                        // FrameRateList filled and the three indices set. If nothing matches,
                        // those two lists stay empty.
                        if (encode == item.Key && resolution.Key == width.ToString() + "x" + height.ToString() && (int)framRate == (int)bcVal && !isSelected)
                        {
                            isSelected = true;
                            foreach (var key1 in item.Value)
                            {
                                ResolutionList.Add(key1.Key);
                            }
                            foreach (var framRate1 in resolution.Value)
                            {
                                FrameRateList.Add(framRate1);
                            }

                            Encode.SelectedIndex = encodeSelectedIndex;
                            Resolution.SelectedIndex = resolutionSelectedIndex;
                            FrameRate.SelectedIndex = frameRateSelectedIndex;
                        }
                        frameRateSelectedIndex++;
                    }
                    resolutionSelectedIndex++;
                }
                encodeSelectedIndex++;
            }
        }
        /// <summary>
        /// MainWindow 返回时调用，如果是添加修改前为空
        /// </summary>
        /// <param name="setting"></param>
        public void GetSelection(ref CameraSetting setting)
        {
            // A disabled camera box (the "None" placeholder case) yields a null video device
            // whatever is shown.
            setting.VideoDeviceInfo = isComboBoxEnable ? (VideoSoure.SelectedItem == null ? null : VideoSoure.SelectedItem as CameraSetting.DeviceInfo) : null;
            setting.AudioDeviceInfo = AudioSource.SelectedItem == null ? null : AudioSource.SelectedItem as CameraSetting.DeviceInfo;
            setting.Resolution = Resolution.SelectedItem == null ? null : Resolution.SelectedItem as string;
            setting.Encode = Encode.SelectedItem == null ? null : Encode.SelectedItem as string;
            setting.FrameRate = FrameRate.SelectedItem == null ? 0 : (int)FrameRate.SelectedItem;
            setting.Anti = AntiCombox.SelectedIndex;
            setting.Latency = LatencyCombox.SelectedIndex;
        }

        /// <summary>
        /// Also re-enables the combo boxes, so a previous "no camera" state does not carry over.
        /// </summary>
        private void Clear()
        {
            CameraList.Clear();
            MicrophoneList.Clear();
            ResolutionList.Clear();
            EncodeList.Clear();
            FrameRateList.Clear();
            AntiList.Clear();
            LatencyList.Clear();
            IsComboBoxEnable = true;
        }

        /// <summary>
        /// Returns the key's position in the dictionary's enumeration order, matching the order in
        /// which EncodeList is filled, or -1 when absent.
        /// </summary>
        private int GetKeyIndex<K, V>(Dictionary<K, V> dic, K key)
        {
            int i = 0;
            foreach (var item in dic)
            {
                if (Comparer<K>.Default.Compare(item.Key, key) == 0)
                {
                    return i;
                }
                ++i;
            }

            return -1;
        }
        /// <summary>
        /// Runs only after loading and when the boxes are enabled; it re-enumerates the chosen
        /// camera's capabilities into FrameInfo.
        /// </summary>
        private void VideoSoure_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_inited) return;
            if (!isComboBoxEnable) return;
            CameraSetting.DeviceInfo item = (sender as ComboBox).SelectedValue as CameraSetting.DeviceInfo;
            if (item == null) return;

            // Read before EncodeList is replaced, so the earlier encode name is still available to
            // compare.
            string encodeKey = Encode.SelectedItem as string;//记住修改前的Encode

            FrameInfo = Capture.CaptureManager.EnumerateResolution(item.Id);

            List<string> frameKeys = new List<string>(FrameInfo.Keys);
            // If the new camera reports no encodes, the old lists and FrameInfo keys stay as they
            // were in the boxes.
            if (frameKeys.Count > 0)
            {
                ListCopy(frameKeys, EncodeList);
                for (int i = 0; i < frameKeys.Count; i++)
                {
                    string key = frameKeys[i];
                    if (key == encodeKey)
                    {
                        // Keeps the same encode name when the new camera offers it; otherwise the
                        // first encode is selected.
                        Encode.SelectedIndex = i;
                        return;
                    }
                }

                Encode.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Clears and refills in place rather than replacing the collection, so anything bound to
        /// it keeps its reference.
        /// </summary>
        private void ListCopy<T>(List<T> from, System.Collections.ObjectModel.Collection<T> to)
        {
            to.Clear();
            foreach (T item in from)
            {
                to.Add(item);
            }
        }

        public bool IsComboBoxEnable
        {
            get { return isComboBoxEnable; }
            set
            {
                isComboBoxEnable = value;
                OnPropertyChanged("IsComboBoxEnable");
            }
        }

        /// <summary>
        /// Refills the frame rates for the chosen encode and resolution, but only when both keys
        /// exist in FrameInfo.
        /// </summary>
        private void Resloution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_inited) return;
            string resolutionKey = (sender as ComboBox).SelectedValue as string;
            string encodeKey = Encode.SelectedItem as string;

            if (resolutionKey != null && encodeKey != null && FrameInfo != null
                && FrameInfo.ContainsKey(encodeKey) && FrameInfo[encodeKey].ContainsKey(resolutionKey))
            {
                object frameRate = FrameRate.SelectedItem;
                List<int> frameKeys = new List<int>(FrameInfo[encodeKey][resolutionKey]);
                if (frameKeys.Count > 0)
                {
                    ListCopy(frameKeys, FrameRateList);
                    for (int i = 0; i < frameKeys.Count; i++)
                    {
                        int key = frameKeys[i];
                        // Keeps the previous frame rate if the new resolution offers it; otherwise
                        // the last rate in the list is selected.
                        if (frameRate != null && (int)frameRate == key)
                        {
                            FrameRate.SelectedIndex = i;
                            return;
                        }
                    }
                    FrameRate.SelectedIndex = FrameRateList.Count - 1;
                }
            }
        }

        /// <summary>
        /// Refills resolutions for the chosen encode, keeping the current resolution when it is
        /// still offered; otherwise the last one is selected.
        /// </summary>
        private void Encode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_inited) return;
            string encodeKey = (sender as ComboBox).SelectedValue as string;
            if (encodeKey == null) return;

            if (FrameInfo != null && FrameInfo.ContainsKey(encodeKey))
            {
                List<string> resolutionKeys = new List<string>(FrameInfo[encodeKey].Keys);
                string curResolution = Resolution.SelectedItem as string;
                if (resolutionKeys.Count > 0)
                {
                    ListCopy(resolutionKeys, ResolutionList);
                    for (int i = 0; i < resolutionKeys.Count; i++)
                    {
                        string key = resolutionKeys[i];
                        if (curResolution == key)
                        {
                            Resolution.SelectedIndex = i;
                            return;
                        }
                    }
                    Resolution.SelectedIndex = ResolutionList.Count - 1;
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isInitalize)
                return;

            // Handlers stay disabled while the add or configure path sets selections. A new backup
            // is created first so values written during setup, such as AntiEnabled, land in the
            // snapshot.
            _inited = false;
            _settingBackup = new CameraSetting();
            if (_addCamera)
            {
                AddCameraInit();
            }
            else
            {
                ConfigCameraInit();
            }

            // Captures the initial choices so they can later be compared with the final selection.
            GetSelection(ref _settingBackup);

            isInitalize = false;
            _inited = true;
        }

        /// <summary>
        /// Builds the same 11 latency choices and returns the index whose value equals the device's
        /// current latency exactly. For example, 60 gives index 2; an unlisted value leaves index
        /// 0.
        /// </summary>
        private void InitVideoLatency(ref int nIndex)
        {
            nIndex = 0;

            object val = 0;
            SourceItem sourceItem = LibraryControl._libraryControl.GetSourceItem(_trackId);

            Capture.CaptureManager.GetProperty(sourceItem.VideoInfo.ID, Capture.PropertyID.VIDEOPROCAMP_LOUDNESS, ref val);

            LastLatency = Convert.ToInt32(val);

            for (int n = 0; n < 11; ++n)
            {
                int combolatency = n * FRAME_LENGTH;
                LatencyList.Add(combolatency.ToString());
                if (Convert.ToInt32(val) == combolatency)
                    nIndex = n;
            }
        }

        /// <summary>
        /// Builds the latency choices without reading the device; the caller picks the default
        /// index.
        /// </summary>
        private void InitVideoLatency()
        {
            for (int n = 0; n < 11; ++n)
            {
                int combolatency = n * FRAME_LENGTH;
                LatencyList.Add(combolatency.ToString());
            }
        }

        /// <summary>
        /// Reads the anti-flicker control of the track's camera and maps its current value to a
        /// list index.
        /// </summary>
        private int AntiFlickerSelectIndex()
        {
            object val = new Capture.ControlInfo();
            SourceItem sourceItem = LibraryControl._libraryControl.GetSourceItem(_trackId);

            Capture.CaptureManager.GetProperty(sourceItem.VideoInfo.ID, Capture.PropertyID.DEVPROP_PDO_NAME, ref val);
            Capture.ControlInfo aV = val as Capture.ControlInfo;
            _settingBackup.AntiEnabled = aV.ManualEnabled;//记下初始开关状态，后续使用
            // Example: CurVal 0 → -1 → 0 (50 Hz), 1 → 0 (50 Hz), 2 → 1 (60 Hz).
            return Math.Min(Math.Max((val as Capture.ControlInfo).CurVal - 1, 0), 1);//CurVal有的is 0,1,2
        }

        /// <summary>
        /// Opens the adjust dialog modally for this track, and calls AdjustWindowClose after it
        /// closes, whether cancelled or accepted.
        /// </summary>
        private void DetectButton_Click(object sender, RoutedEventArgs e)
        {
            AdjustWindow adjustWin = new AdjustWindow();
            adjustWin.Init(_trackId);
            adjustWin.ShowDialog();

            if (adjustWin.DialogResult == false)
            {
                PreviewControl._previewControl.AdjustWindowClose(ulong.MaxValue);
                return;
            }
            PreviewControl._previewControl.AdjustWindowClose(ulong.MaxValue);
            {
                // A negative result leaves the latency choice unchanged.
                if (adjustWin.OcrLatency >= 0)
                {
                    // Converts the measured latency to a list index. For example, 90 / 30 = 3
                    // selects "90", and 400 gives 13, which is capped at the last index, 10
                    // ("300").
                    int index = Convert.ToInt32(adjustWin.OcrLatency / CameraSettings_CameraFrame.FRAME_LENGTH);
                    index = Math.Min(index, 10);
                    LatencyCombox.SelectedIndex = index;
                }
            }
        }
    }
}
