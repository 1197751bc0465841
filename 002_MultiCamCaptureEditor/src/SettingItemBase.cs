/*
 * Base for a setting entry: a name fixed at construction, a control-type string and a default
 * value, with change notification for bindings. Only DefaultValue raises PropertyChanged by
 * itself. Name and CustomizedControlType change silently, and Notify lets a caller raise the event
 * for any property name it passes.
 */
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;

namespace MultiCamCaptureEditor
{
    class SettingItemBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implements

        /// <summary>
        /// PropertyChanged Tell user control or caller that the property is changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Should invoke when someone write the property
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private string _customizedControlType = string.Empty;
        private string _name = string.Empty;
        private object _defaultValue = null;


        #endregion

        #region Methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">item's name</param>
        public SettingItemBase(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Raises PropertyChanged with the given text as the property name, for properties whose
        /// setters do not notify.
        /// </summary>
        public void Notify(string value)
        {
            OnPropertyChanged(value);
        }
        #endregion

        #region Properties

        /// <summary>
        /// CustomizedControlType
        /// </summary>
        public string CustomizedControlType
        {
            get { return _customizedControlType; }
            set
            {
                // Assigns without raising PropertyChanged, so bindings do not see the new value
                // unless Notify is called.
                if (_customizedControlType != value)
                {
                    _customizedControlType = value;
                }
            }
        }

        /// <summary>
        /// Property Name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                }
            }
        }


        /// <summary>
        /// Property default values
        /// </summary>
        public object DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                // On object this comparison is by reference, so assigning a separately boxed equal
                // value, such as a new boxed 5 over an old boxed 5, still counts as a change and
                // notifies.
                if (_defaultValue != value)
                {
                    _defaultValue = value;
                    OnPropertyChanged("DefaultValue");
                }
            }
        }
        #endregion
    }
}
