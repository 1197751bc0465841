/*
 * Flags the main window as taking text input while this box has focus, and clears the flag when
 * focus leaves.
 */
using System.Windows;
using System.Windows.Controls;

namespace MultiCamCaptureEditor
{
	class CustomTextBox : TextBox
	{
		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			MainWindow._mainWindow.IsTextInput = true;
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			MainWindow._mainWindow.IsTextInput = false;
		}
	}
}
