/*
 * Shows a warning window with an optional close control in its title, an optional OK button and a
 * list of detail lines that can be expanded. Static helpers build and configure an instance, then
 * show it modally, show it modelessly, or return it unshown. The setters only store a value and
 * notify. The Loaded handler applies the stored title type, button type, text and detail count to
 * named controls, so changes made after loading reach those controls only through bindings.
 */
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Interop;

namespace MultiCamCaptureEditor.Controls.Dialog
{
    /// <summary>
    /// WariningDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WarningDialog : Window, INotifyPropertyChanged
    {
        //Change Event
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));

            }
        }

        #region binding Variable
        /// <summary>
        /// This setter and the ones below notify only when the value really changes.
        /// </summary>
        private string _contentString = string.Empty;
        public string ContentString
        {
            get { return _contentString; }
            set {
                if( _contentString != value)
                {
                    _contentString = value;
                    this.OnPropertyChanged("ContentString");
                }
                     
            }
        }
        /// <summary>
        /// When false, the Loaded handler leaves content's text alone instead of copying
        /// ContentString into it.
        /// </summary>
        public bool updatecontent = true;
        private TitleType _titleType = TitleType.None;
        public TitleType TitleType
        {
            get { return _titleType; }
            set {
                if(_titleType != value)
                {
                    _titleType = value;
                    this.OnPropertyChanged("TitleType");
                }
            }
        }
        private ButtonType _buttonType = ButtonType.None;
        public ButtonType ButtonType
        {
            get { return _buttonType; }
            set {
                if(_buttonType != value)
                {
                    _buttonType = value;
                    this.OnPropertyChanged("ButtonType");
                }
            }
        }
        private bool _titleVis = true;
        public bool TitleVis
        {
            get { return _titleVis; }
            set {
                if (_titleVis != value)
                {
                    _titleVis = value;
                    this.OnPropertyChanged("TitleVis");
                }
            }
        }

        /// <summary>
        /// UpdateDetailList appends to whichever instance this field holds, so replacing it through
        /// the setter sends later appends to the new collection.
        /// </summary>
        private ObservableCollection<string> _detailList = new ObservableCollection<string>();
        public ObservableCollection<string>  DetailList
        {
            get { return _detailList; }
            set {
                if(_detailList != value)
                {
                    _detailList = value;
                    this.OnPropertyChanged("DetailList");
                }
            }
        }
        #endregion

        public WarningDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Blocks until the window closes. A call with only text and owner binds to this overload,
        /// because C# prefers the candidate that needs no default argument.
        /// </summary>
        public static void ShowMessage( string contentStr, Window owner )
        {
            WarningDialog w = new WarningDialog();
            w.ContentString = contentStr;
            w.Owner = owner;
            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            w.TitleType = TitleType.CloseButton;
            w.ButtonType = ButtonType.OKButton;

            w.ShowDialog();
        }

        /// <summary>
        /// Shows the window modelessly and returns at once while it stays open.
        /// </summary>
        public static void ShowMessage(string contentStr, Window owner, bool IsShowDialog = false)
        {
            WarningDialog w = new WarningDialog();
            w.ContentString = contentStr;
            w.Owner = owner;
            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            w.TitleType = TitleType.CloseButton;
            w.ButtonType = ButtonType.OKButton;

            w.Show();
        }

        /// <summary>
        /// Fills the detail collection before showing, so the Loaded handler sees a non-zero count
        /// and reveals the detail area. Setting the window as its own DataContext makes bindings
        /// resolve against these properties.
        /// </summary>
        public static void ShowMessage(string contentStr, Window owner, List<string> detailList )
        {
            WarningDialog w = new WarningDialog();
            w.ContentString = contentStr;
            w.Owner = owner;
            w.ShowActivated = true;
            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            w.TitleType = TitleType.CloseButton;
            w.ButtonType = ButtonType.OKButton;

            w.UpdateDetailList(detailList);
            w.DataContext = w;

            w.ShowDialog();
        }

        /// <summary>
        /// Returns the window configured but unshown, so the caller can adjust it and choose Show
        /// or ShowDialog.
        /// </summary>
        public static WarningDialog CreateDialog(string contentStr, Window owner)
        {
            WarningDialog w = new WarningDialog();
            w.ContentString = contentStr;
            w.Owner = owner;
            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            w.TitleType = TitleType.CloseButton;
            w.ButtonType = ButtonType.OKButton;

            return w;
        }

        /// <summary>
        /// Appends in order and keeps existing lines, so two calls with two lines each leave four
        /// entries.
        /// </summary>
        public void UpdateDetailList(List<string> detailList)
        {
            foreach (string str in detailList)
            {
                _detailList.Add(str);
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute passes the URI to the shell, which opens it with the default handler
            // for its scheme.
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
        }

        private void WariningDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Each case only makes a control visible, and None leaves it as the XAML set it.
            switch (_titleType)
            {
                case TitleType.None:
                    break;
                case TitleType.CloseButton:
                    Title_close.Visibility = Visibility.Visible;
                    break;
            }

            switch (_buttonType)
            {
                case ButtonType.None:
                    break;
                case ButtonType.OKButton:
                    Button_OK.Visibility = Visibility.Visible;
                    break;
            }

            if (updatecontent)
                content.Text = _contentString;

            // Checked only on load, so lines added later join the list but do not reveal the
            // detail area by themselves.
            if (_detailList.Count > 0)
            {
                DetailView.Visibility = Visibility.Visible;
            }

            // Runs a layout pass with the new visibilities before the window is brought to the
            // front.
            this.UpdateLayout();
            Activate();
        }

         

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult can only be set on a window opened with ShowDialog, and setting it
            // closes that window. A window opened with Show has to be closed directly.
            // IsThreadModal is also true while another window is modal, so that case is closed
            // directly too.
            if( ComponentDispatcher.IsThreadModal)
            {
                try { DialogResult = true; }
                catch (InvalidOperationException) { this.Close(); }
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Works like the OK handler but with a false result, so a modal caller can tell closing
        /// apart from OK.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (ComponentDispatcher.IsThreadModal)
            {
                try { DialogResult = false; }
                catch (InvalidOperationException) { this.Close(); }
            }
            else
            {
                this.Close();
            }
        }

        private void Detail_Click(object sender, RoutedEventArgs e)
        {
            // Each click flips between Visible and Collapsed, so a hidden list takes no space.
            DetailListView.Visibility = (DetailListView.Visibility == Visibility.Visible )? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Returns true once any window the application tracks is a WarningDialog, and false if
        /// none is.
        /// </summary>
        public static bool IsThisShow()
        {
            foreach (Window item in App.Current.Windows)
            {
                if (item is WarningDialog)
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Read in Loaded to decide whether the title's close control is shown.
    /// </summary>
    public enum TitleType
    {
        None,
        CloseButton
    }

    /// <summary>
    /// Read in Loaded to decide whether the OK button is shown.
    /// </summary>
    public enum ButtonType
    {
        None,
        OKButton
    }
}
