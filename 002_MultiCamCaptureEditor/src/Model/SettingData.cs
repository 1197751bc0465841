/*
 * Keeps the project options that users choose from. Each option is a list of display strings
 * paired with a selected index, and most numeric options also keep a parallel list of doubles. The
 * getters read the chosen values through the indices. InitializeWithProjectSetting maps an
 * incoming ProjectSetting onto those indices, and GenerateProjectSettings turns the current
 * selection back into a ProjectSetting. Flags and the SaveEnum and SaveDeal answers carry state
 * for the new, open, save and close flow.
 */
using System;
using System.Collections.Generic;
using Capture;

namespace MultiCamCaptureEditor.Model
{
    /// <summary>
    /// The answer to the save-before-leaving question (IsSave_Dialog).
    /// </summary>
    public enum SaveEnum
    {
        Yes,
        No,
        Cancel,
    }

    /// <summary>
    /// What runs once a save started from New, Open or Close has finished.
    /// </summary>
    public enum SaveDeal
    {
        dealNo,
        dealNew,
        dealOpen,
        dealClose,
    }

    public class SettingData
    {
        List<string> _autoPlays;
        List<string> _imageDurations;
        List<string> _transitionDurations;
        List<string> _formats;
        List<string> _resolutions;
        List<string> _framerates;
        string _name;

        /// <summary>
        /// Each index points into its own list. No setter checks bounds, so a value outside its
        /// list's range throws when the matching Get method or GenerateProjectSettings reads it.
        /// </summary>
        int _autoPlayIndex;
	    int _imageDurationIndex;
	    int _transitionDurationIndex;
	    int _formatIndex; 
	    int _resolutionIndex ;
	    int _framerateIndex;

        SaveEnum _saveEnum;

        private bool _isNew;
        private bool _AddCamOrCap;
        private bool _isSaveAsFile;
        private bool _isShowWaveForm;

        SaveDeal _saveDeal;

        /// <summary>
        /// Each double list shares its positions with the string list built from it, so one index
        /// selects both the label and the value.
        /// </summary>
        List<double> _autoPlayList;
        List<double> _imageDurationList;
        List<double> _transitionDurationList;
        List<double> _framerateList;

        public List<string> AutoPlays
        {
            get {return _autoPlays;}
        }

        public List<string> ImageDurations
        {
            get{ return _imageDurations;}
        }

        public List<string> TransitionDurations
        {
            get {return _transitionDurations;}
        }

        public List<string> Formats
        {
            get{return _formats;}
        }

        public List<string> Resolutions
        {
            get {return _resolutions;}
        }

        public List<string> Framerates
        {
            get {return _framerates;}
        }

        public string Name
        {
            get{return _name;}
            set{_name = value;}
        }


        public int ImageDurationIndex
        {
            get {return _imageDurationIndex;}
            set{_imageDurationIndex = value;}
        }

        public int TransitionDurationIndex
        {
            get {return _transitionDurationIndex;}
            set{_transitionDurationIndex = value;}
        }

        public int FormatIndex
        {
            get {return _formatIndex;}
            set{_formatIndex = value;}
        }

        public int ResolutionIndex
        {
            get {return _resolutionIndex;}
            set{_resolutionIndex = value;}
        }

        public int FramerateIndex
        {
            get{ return _framerateIndex;}
            set{_framerateIndex = value;}
        }

        public SaveEnum SaveEnum
        {
            get{return _saveEnum;}
            set{_saveEnum = value;}
        }

        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        public bool AddCamOrCap
        {
            get { return _AddCamOrCap; }
            set { _AddCamOrCap = value; }
        }

        public bool IsSaveAsFile
        {
            get { return _isSaveAsFile; }
            set { _isSaveAsFile = value; }
        }

        public bool IsShowWaveForm
        {
            get { return _isShowWaveForm; }
            set { _isShowWaveForm = value; }
        }

        public SaveDeal SaveDeal
        {
            get { return _saveDeal; }
            set { _saveDeal = value; }
        }

        public SettingData()
        {
            // Labels are made by appending " s" to each number, so 1 becomes "1 s". The same index
            // then reads either the label or the number.
            _autoPlayList = new List<double>{1, 2 , 3 , 4  ,5 };
            _autoPlays = ListDoubleToSeconds(_autoPlayList);

            _imageDurationList = new List<double>{1 , 2 , 3 , 4 , 5 , 6 , 7 , 8 , 9 , 10};
            _imageDurations = ListDoubleToSeconds(_imageDurationList);

            _transitionDurationList = new List<double>{1 , 2 , 3 , 4 , 5};
            _transitionDurations = ListDoubleToSeconds(_transitionDurationList);

            _formats = new List<string>{"AVC"};

            // Each entry must be written as width*height. GenerateProjectSettings splits it at the
            // "*", and InitializeWithProjectSetting compares it as text.
            _resolutions = new List<string>{"720*480" , "1280*720" , "1920*1080" , "3840*2160" , "4096*2160"};
            
            _framerateList = new List<double>{ 25 , 30 , 50 , 60 };
            _framerates = ListDoubleToSting(_framerateList);

            _name = "Untitled";

            // Default selection: frame rate index 1 gives 30 fps, resolution index 2 gives
            // "1920*1080", and image duration index 8 gives 9 s. The auto-play index is set only
            // here, so GetAutoPlay returns 1.
            _autoPlayIndex = 0;
	        _formatIndex = 0;
	        _framerateIndex = 1;
	        _imageDurationIndex = 8;
	        _resolutionIndex = 2;
	        _transitionDurationIndex = 0;

            _isNew = false;
            // Nothing has been answered or queued yet: the save answer starts as Cancel and the
            // pending action as dealNo.
            _saveEnum = SaveEnum.Cancel;
            _AddCamOrCap = false;
            _isSaveAsFile = false;
            _isShowWaveForm = false;
            _saveDeal = SaveDeal.dealNo;
        }

        /// <summary>
        /// Adds the " fps" suffix to each value, so 25 becomes "25 fps". The result keeps the
        /// input's order, so indices still line up.
        /// </summary>
        public List<string> ListDoubleToSting(List<double> list)
        {
            List<string> listRet = new List<string>();
            foreach(var doubleElem in list)
            {
                listRet.Add(doubleElem + " fps");
            }
            return listRet;
        }

        private List<string> ListDoubleToSeconds(List<double> list)
        {
            List<string> listRet = new List<string>();
            foreach (var doubleElem in list)
            {
                listRet.Add(doubleElem + " s");
            }
            return listRet;
        }

        /// <summary>
        /// Takes unsigned integers but builds the same "N fps" labels as ListDoubleToSting.
        /// </summary>
        public List<string> ListIntToSting(List<uint> list)
        {
            List<string> listRet = new List<string>();
            foreach (var doubleElem in list)
            {
                listRet.Add(doubleElem + " fps");
            }
            return listRet;
        }

        public double GetImageDuration()
        {
            return _imageDurationList[_imageDurationIndex];
        }

        public double GetAutoPlay()
        {
            return _autoPlayList[_autoPlayIndex];
        }

        public double GetTransitionDuration()
        {
            return _transitionDurationList[_transitionDurationIndex];
        }

        public double GetFramerate()
        {
            return _framerateList[_framerateIndex];
        }

        public string GetResolution()
        {
            return _resolutions[_resolutionIndex];
        }

        /// <summary>
        /// A null setting leaves every field unchanged. If a value matches no entry, the earlier
        /// index stays.
        /// </summary>
        public void InitializeWithProjectSetting(ProjectSetting setting)
        {
            if(setting != null)
            {
                int i = 0;
                for (i = 0; i < _framerateList.Count; i++)
                {
                    // Frame rates match within 0.1, so 29.97 selects 30 at index 1. The first
                    // match wins.
                    if (Math.Abs(setting.frameRate - _framerateList[i]) < 0.1)
                    {
                        _framerateIndex = i;
                        break;
                    }
                }

                string resolutionStr;
                // Builds the same text form as the resolution list, for example 1280 and 720
                // become "1280*720". Only an exact match moves the index.
                resolutionStr = setting.width.ToString() + "*" + setting.height.ToString();

                for (i = 0; i < _resolutions.Count; i++)
                {
                    if (resolutionStr == _resolutions[i])
                    {
                        _resolutionIndex = i;
                        break;
                    }
                }

                _name = setting.projectName;
            }
        }

        public ProjectSetting GenerateProjectSettings()
        {
            ProjectSetting setting = new ProjectSetting();
            setting.frameRate = GetFramerate();
            
            setting.projectName = _name;

            // Splits the selected entry at its "*". For example, "3840*2160" gives a width of 3840
            // and a height of 2160. Convert.ToInt32 then parses each side.
            string strResolution = _resolutions[_resolutionIndex];
            int index = strResolution.IndexOf("*");
            string strWidth = strResolution.Substring(0, index);
            string strHeight = strResolution.Substring(index + 1);

            setting.width = Convert.ToInt32(strWidth);
            setting.height = Convert.ToInt32(strHeight);
            return setting;
        }
    }
}
