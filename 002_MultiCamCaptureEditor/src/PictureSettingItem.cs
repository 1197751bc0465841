/*
 * Holds the state of one setting row: label, range, default, current value, auto and drag flags,
 * and device property id. Each setter except Name's raises PropertyChanged, and only when the
 * value actually changes. CurValue is rounded to an integer and clamped into [MinValue, MaxValue]
 * on every assignment, and clearing CanDrag also clears DragEnable.
 */
using System;
using System.Windows;
using System.ComponentModel;
using Capture;

namespace MultiCamCaptureEditor
{
    public class PictureSettingItem : INotifyPropertyChanged
    {
        #region Private Property
        private string _describe;
        private bool _showDescribe;
        private double _maxValue;
        private double _minValue;
        /// <summary>
        /// Only the CurValue setter writes this, so it holds an integer within the range in force
        /// at that moment; changing MinValue or MaxValue later does not re-clamp it.
        /// </summary>
        private double _curValue;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises nothing when no handler is attached; the argument is the property name that
        /// bindings listen for.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region Public Property

        /// <summary>
        /// The Name setter raises no change notification, so bound views do not see a renamed row.
        /// </summary>
        private string _name = string.Empty;

        private double _defaultValue = 0;

        private PropertyID _propertyID = PropertyID.Brightness;

        private UIElement _titleElement = null;

        /// <summary>
        /// These defaults apply until overwritten; initSettingInfo sets CanAuto, CanDrag,
        /// DragEnable and IsChecked from the device info.
        /// </summary>
        private bool _canAuto = true;

        private bool _canDrag = true;

        private bool _isEnabled = true;

        private bool _dragEnable = true;

        private bool _titleEnable = true;

        private bool _isChecked = true;
        public PictureSettingItem(string name)
        {
            _name = name;
        }
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                }
            }
        }

        public string Describe
        {
            get
            {
                return _describe;
            }
            set
            {
                if (_describe != value)
                {
                    _describe = value;
                    OnPropertyChanged("Describe");
                }
            }
        }

        public bool ShowDescribe
        {
            get
            {
                return _showDescribe;
            }
            set
            {
                if (_showDescribe != value)
                {
                    _showDescribe = value;
                    OnPropertyChanged("ShowDescribe");
                }
            }
        }

        public double DefaultValue
        {
            get
            {
                return _defaultValue;
            }
            set
            {
                if (_defaultValue != value)
                {
                    _defaultValue = value;
                    OnPropertyChanged("DefaultValue");
                }
            }
        }


        public PropertyID PropertyID
        {
            get
            {
                return _propertyID;
            }
            set
            {
                if (_propertyID != value)
                {
                    _propertyID = value;
                    OnPropertyChanged("PropertyID");
                }
            }
        }

        public UIElement TitleElement
        {
            get
            {
                return _titleElement;
            }
            set
            {
                if (_titleElement != value)
                {
                    _titleElement = value;
                    OnPropertyChanged("TitleElement");
                }
            }
        }

        public double MaxValue
        {
            get
            {
                return _maxValue;
            }
            set
            {
                if (_maxValue != value)
                {
                    _maxValue = value;
                    OnPropertyChanged("MaxValue");
                }
            }
        }
        public double MinValue
        {
            get
            {
                return _minValue;
            }
            set
            {
                if (_minValue != value)
                {
                    _minValue = value;
                    OnPropertyChanged("MinValue");
                }
            }
        }
        public double CurValue
        {
            get
            {
                return _curValue;
            }
            set
            {
                // The test compares the unrounded new value with the stored one. So assigning the
                // same out-of-range number again (150 with range 0..100 and 100 stored) clamps and
                // notifies again.
                if (_curValue != value)
                {
                    // Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 3.5 gives 4, and
                    // the result is then clamped: 150.4 with range 0..100 gives 150, then 100. If
                    // MinValue exceeds MaxValue, MinValue wins.
                    _curValue = Math.Max(MinValue, Math.Min(MaxValue, Convert.ToInt32(value)));
                    //直接更新当前值去给二级元素赋值会导致事件调用顺序出现错误，从而赋值出现异常（如focus）
                    //所以这里发送出去的值需要更改为Math.Max(MinValue, Math.Min(MaxValue, Convert.ToInt32(value)))
                    OnPropertyChanged("CurValue");
                }
            }
        }
        /// <summary>
        /// Raises CurValue's change without altering it, so bound controls read the stored value
        /// again; CameraSettings_Picture uses this to revert rejected text.
        /// </summary>
        public void OnPropertyChangedCur()
        {
            OnPropertyChanged("CurValue");
        }

        public bool CanAuto
        {
            get
            {
                return _canAuto;
            }
            set
            {
                if (_canAuto != value)
                {
                    _canAuto = value;
                    OnPropertyChanged("CanAuto");
                }
            }
        }

        public bool CanDrag
        {
            get
            {
                return _canDrag;
            }
            set
            {
                if (_canDrag != value)
                {
                    _canDrag = value;
                    OnPropertyChanged("CanDrag");
                    // Turning CanDrag off also turns DragEnable off; turning it back on leaves
                    // DragEnable as it is.
                    if (!_canDrag)
                        DragEnable = false;
                }
            }
        }
        
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// CameraSettings_Picture switches this with auto mode, while CanDrag records whether
        /// manual control is allowed at all.
        /// </summary>
        public bool DragEnable
        {
            get
            {
                return _dragEnable;
            }
            set
            {
                if (_dragEnable != value)
                {
                    _dragEnable = value;
                    OnPropertyChanged("DragEnable");
                }
            }
        }

        public bool TitleEnable
        {
            get
            {
                return _titleEnable;
            }
            set
            {
                if (_titleEnable != value)
                {
                    _titleEnable = value;
                    OnPropertyChanged("TitleEnable");
                }
            }
        }

        /// <summary>
        /// CameraSettings_Picture sends this as the auto-mode flag with each value and stores it as
        /// CurIsAutoState.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }
        #endregion
    }
}
