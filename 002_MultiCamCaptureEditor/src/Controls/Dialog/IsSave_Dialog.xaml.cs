/*
 * Asks the user a yes/no/cancel question about saving. The answer is not returned directly: each
 * button writes its choice to SettingManager.GetData().SaveEnum and closes the window, and the
 * caller reads that value afterwards. Text raises PropertyChanged so bound XAML can show a
 * message.
 */
using MultiCamCaptureEditor.Controls.Dialog;
using MultiCamCaptureEditor.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MultiCamCaptureEditor.Controls.Dialog {
    /// <summary>
    /// Interaction logic for IsSave_Dialog.xaml
    /// </summary>
    public partial class IsSave_Dialog : Window, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Set only by the parameterless constructor; the withCancel constructor leaves it
        /// unchanged.
        /// </summary>
        public static IsSave_Dialog _isSave;
        #region Property

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        private string _text;
        public string Text {
            get {
                return this._text;
            }

            set {
                this._text = value;
                this.OnPropertyChanged("Text");
            }
        }
        #endregion

        private SaveAsControl saveAs = new SaveAsControl();

        public IsSave_Dialog() {
            InitializeComponent();
            _isSave = this;
        }

        public IsSave_Dialog(bool withCancel) {
            this.InitializeComponent();
            if (withCancel == false)
            {
                // With Cancel hidden, the two remaining buttons get new margins to fill the gap,
                // and the user must answer Yes or No.
                this.CancelButton.Visibility = System.Windows.Visibility.Collapsed;
                this.NoButton.Margin = new System.Windows.Thickness(60, 0, 0, 0);
                this.YesButton.Margin = new System.Windows.Thickness(60, 0, 12, 0);
            }
        }

        private async void YesButton_ClickAsync(object sender, RoutedEventArgs e) {
            SettingManager.GetData().SaveEnum = SaveEnum.Yes;
            Close();
        }

        private async void NoButton_ClickAsync(object sender, RoutedEventArgs e) {
            SettingManager.GetData().SaveEnum = SaveEnum.No;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            SettingManager.GetData().SaveEnum = SaveEnum.Cancel;
            Close();
        }
    }
}
