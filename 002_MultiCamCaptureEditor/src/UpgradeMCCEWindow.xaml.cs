/*
 * Shows the upgrade offer. The caller fills the texts through the properties, each of which reads
 * and writes its text block directly, sets the thumbnail, and then calls ShowDialog. Only Buy sets
 * DialogResult to true; closing the window any other way makes ShowDialog return false.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace MultiCamCaptureEditor
{
    /// <summary>
    /// The upgrade offer. ShowDialog returns true when the user chooses Buy.
    /// </summary>
    public partial class UpgradeMCCEWindow : Window
    {
        public UpgradeMCCEWindow()
        {
            InitializeComponent();
        }

        public string TitleString
        {
            get { return TitleText.Text; }
            set { TitleText.Text = value; }
        }

        public string Describe
        {
            get { return DescribeText.Text; }
            set { DescribeText.Text = value; }
        }

        public string TypeDescription
        {
            get { return TypeDescriptionText.Text; }
            set { TypeDescriptionText.Text = value; }
        }

        public string SavingsBadge
        {
            get { return SavingsBadgeText.Text; }
            set { SavingsBadgeText.Text = value; }
        }

        public string Price
        {
            get { return PriceText.Text; }
            set { PriceText.Text = value; }
        }

        public string SalesPrice
        {
            get { return SalesPriceText.Text; }
            set { SalesPriceText.Text = value; }
        }

        /// <summary>
        /// The path must be absolute, because the Uri constructor throws on a relative one.
        /// </summary>
        public void SetThumbnail(string path)
        {
            Thumbnail.Source = new BitmapImage(new Uri(path, UriKind.Absolute));
        }

        private void BuyButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog also closes that window.
            DialogResult = true;
        }
    }
}
