/*
 * Shows the transition styles loaded by TxStyleManager as a templated list, lets the user drag an
 * entry out or click it to add it to a track, and highlights entries on hover. Loading fills the
 * list once and then applies the normal vertical layout. ChangeDetach and ChangeNormal swap the
 * item template, panel and scrolling between layouts, so whichever ran last decides how the list
 * looks. The static fields expose the most recently constructed instance and a default item shared
 * across instances.
 */
using MultiCamCaptureEditor.Controls.Dialog;
using MultiCamCaptureEditor.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;

namespace MultiCamCaptureEditor.Library
{
    /// <summary>
    /// TxViewControl.xaml 的互動邏輯
    /// </summary>
    public partial class TxViewControl : UserControl
    {
        /// <summary>
        /// Backing list for TxGridView; it is filled only while empty, so a repeated Loaded event
        /// does not add duplicates.
        /// </summary>
        ObservableCollection<TxItemModel> _vecTxItemModels = new ObservableCollection<TxItemModel>();
        /// <summary>
        /// Points at the most recently constructed instance, because the constructor overwrites it
        /// each time.
        /// </summary>
        public static TxViewControl _txViewControl;
        /// <summary>
        /// Static, so it survives across instances; it is only set here when still null.
        /// </summary>
        public static TxItemModel LastItemModel;
        public bool IsBRIVERIADetach = false;
        
        public TxViewControl()
        {
            InitializeComponent();
            _txViewControl = this;
        }

        /// <summary>
        /// Loaded can fire again when the control is re-shown. If the style file yields no models,
        /// the list stays empty and loading is retried on the next Loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(_vecTxItemModels.Count == 0)
            {
                TxStyleManager.LoadTxStyleFile();
                foreach (var item in TxStyleManager.TX_MODELS)
                {
                    var itemModel = new TxItemModel(item);
                    _vecTxItemModels.Add(itemModel);
                }
                // The source is bound before ChangeNormal so the normal template and panel apply
                // to the items just added.
                TxGridView.ItemsSource = _vecTxItemModels;
                this.DataContext = this;
                ChangeNormal();
                if(LastItemModel == null)
                {
                    // First() needs at least one loaded model; with none it throws
                    // InvalidOperationException.
                    LastItemModel = new TxItemModel(_vecTxItemModels.First());
                }
            }
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            Grid grid = sender as Grid;
            // Only a left-button drag over a templated Grid starts a drag; plain mouse movement
            // does nothing.
            if (grid != null && e.LeftButton == MouseButtonState.Pressed)
            {
                // Drop on the main container is turned off before the drag starts. DoDragDrop
                // blocks until the drop completes, and the dragged data is the effect's
                // TxItemModel, since the Slide entries share one FileName.
                MainWindow._mainWindow.mainContainer.AllowDrop = false;
                DragDrop.DoDragDrop(grid, grid.DataContext as TxItemModel, DragDropEffects.All);
            }
        }

        private void preImage_MouseEnter(object sender, MouseEventArgs e)
        {
            Image thisImage = sender as Image;
            // Expects the preview Image to sit directly inside a Border, which carries the hover
            // outline.
            Border thisBorder = thisImage.Parent as Border;
            var solidColor = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF2D8CEB"));
            solidColor.Opacity = 1;
            thisBorder.BorderBrush = solidColor;
        }

        private void preImage_MouseLeave(object sender, MouseEventArgs e)
        {
            Image thisImage = sender as Image;
            Border thisBorder = thisImage.Parent as Border;
            var solidColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            // Both the brush and its opacity are cleared, so the outline disappears without
            // changing the border's layout thickness.
            solidColor.Opacity = 0;
            thisBorder.BorderBrush = solidColor;
        }

        /// <summary>
        /// In the detached templates the Image sits in a Grid inside a Border. Leaving it hides the
        /// sibling named coverImage and clears the outline.
        /// </summary>
        private void DetachPreImage_MouseLeave(object sender, MouseEventArgs e)
        {
            Image thisImage = sender as Image;
            Grid grid = thisImage.Parent as Grid;
            Border thisBorder = grid.Parent as Border;
            var solidColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            solidColor.Opacity = 0;
            thisBorder.BorderBrush = solidColor;
            // Every child of the Grid is cast to FrameworkElement; only the one named coverImage
            // is changed.
            foreach(var item in grid.Children)
            {
                FrameworkElement element = item as FrameworkElement;
                if(element.Name == "coverImage")
                    element.Opacity = 0;
            }
        }

        /// <summary>
        /// Mirrors DetachPreImage_MouseLeave by showing the outline and the coverImage overlay.
        /// </summary>
        private void DetachPreImage_MouseEnter(object sender, MouseEventArgs e)
        {
            Image thisImage = sender as Image;
            Grid grid = thisImage.Parent as Grid;
            Border thisBorder = grid.Parent as Border;
            var solidColor = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF2D8CEB"));
            solidColor.Opacity = 1;
            thisBorder.BorderBrush = solidColor;
            foreach (var item in grid.Children)
            {
                FrameworkElement element = item as FrameworkElement;
                if (element.Name == "coverImage")
                    element.Opacity = 1;
            }
        }

        /// <summary>
        /// Once coverImage is shown over the preview it receives the mouse itself, so these
        /// handlers keep or clear the outline and the overlay's own opacity.
        /// </summary>
        private void DetachCoverImage_MouseLeave(object sender, MouseEventArgs e)
        {
            Image thisImage = sender as Image;
            Grid grid = thisImage.Parent as Grid;
            Border thisBorder = grid.Parent as Border;
            var solidColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            solidColor.Opacity = 0;
            thisBorder.BorderBrush = solidColor;
            thisImage.Opacity = 0;
        }

        private void DetachCoverImage_MouseEnter(object sender, MouseEventArgs e)
        {
            Image thisImage = sender as Image;
            Grid grid = thisImage.Parent as Grid;
            Border thisBorder = grid.Parent as Border;
            var solidColor = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF2D8CEB"));
            solidColor.Opacity = 1;
            thisBorder.BorderBrush = solidColor;
            thisImage.Opacity = 1;
        }

        /// <summary>
        /// When not in the screen pad, or for the screen1 series narrower than 1500 (e.g. 1400),
        /// only the template changes and the panel and scrolling stay as they were. Otherwise, e.g.
        /// at 1920, the Libra template with a horizontally scrolling panel is used.
        /// </summary>
        public void ChangeDetach(bool IsInScreenPad = true)
        {
            if (!IsInScreenPad)
            {
                this.TxGridView.ItemTemplate = this.FindResource("BRIVERIATxTemplateDetach") as DataTemplate;                
            }
            else
            {
                StringBuilder thisSeriesType = Controls.Settings.Settings.Instance.GetMutiScreenSeriesType();
                if (thisSeriesType.Equals(Controls.Settings.Settings.Instance.screen1) && Controls.Settings.Settings.Instance.GetMultiScreenSeriesRect().Width < 1500)
                {
                    this.TxGridView.ItemTemplate = this.FindResource("BRIVERIATxTemplateDetach") as DataTemplate;
                }
                else
                {
                    this.TxGridView.ItemTemplate = this.FindResource("BRIVERIATxTemplateDetachLibra") as DataTemplate;
                    this.TxScrollViewer.PanningMode = PanningMode.HorizontalOnly;
                    this.TxScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    this.TxScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    this.TxGridView.ItemsPanel = this.FindResource("TxBiglPanel") as ItemsPanelTemplate;
                    // NaN lets the width size to its content, which the horizontal panel needs in
                    // order to scroll.
                    this.TxGridView.Width = double.NaN;
                }
            }
        }

        /// <summary>
        /// Restores the template, vertical scrolling and panel that ChangeDetach may have replaced.
        /// Resetting Height to NaN returns it to automatic sizing.
        /// </summary>
        public void ChangeNormal()
        {
            this.TxGridView.ItemTemplate = this.FindResource("TxTemplate") as DataTemplate;
            this.TxScrollViewer.PanningMode = PanningMode.VerticalOnly;
            this.TxScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            this.TxScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            this.TxGridView.ItemsPanel = this.FindResource("TxNomarlPanel") as ItemsPanelTemplate;
            this.TxGridView.Height = double.NaN;
        }

        /// <summary>
        /// The preview handler lets a press on a detached entry add it through BasicTrackControl
        /// before child elements handle the click.
        /// </summary>
        private void BRIVERIADetachTx_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            var item = border.DataContext as TxItemModel;
            BasicTrackControl.ClickAddTx(item);
        }
    }
}
