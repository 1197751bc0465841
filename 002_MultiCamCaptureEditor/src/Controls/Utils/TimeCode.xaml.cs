using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Capture;

namespace MultiCamCaptureEditor.Controls.Utils
{
    /// <summary>
    /// Interaction logic for TimeCode.xaml
    /// </summary>
    public partial class TimeCode : UserControl
    {

        #region delegates and events
        /// <summary>
        /// Receives the requested time in seconds. Public delegate field, so every caller checks it
        /// for null before invoking.
        /// </summary>
        public delegate void OnTimeChangeHandler(double newTime);
        public OnTimeChangeHandler OnTimeChange;
        #endregion

        #region public

        #region constructors
        /// <summary>
        /// Constructor for the TimeCode control for each player, just initializes
        /// the component
        /// </summary>
        public TimeCode()
        {
            this.InitializeComponent();
        }
        #endregion

        #region public methods
        /// <summary>
        /// Updates this timecode control to reflect the new time
        /// </summary>
        /// <param name="newTime">The new time from 0 to wherever, this will
        /// be turned into hrs/mins/secs/frames</param>
        public void UpdateTime(double newTime, bool bOutDurantion = false) {
            // Convert pos into its parts
            int iWholeSecs = (int)newTime;
            // Fractional part converted to frames. Example at a frame rate of 30: 12.5 s gives 12
            // whole seconds and 0.5 * 30 = 15 frames.
            double fFraction = newTime - iWholeSecs;
            fFraction *= CaptureManager.GetTimelineFrameRate();
            // Round
            if (bOutDurantion == false && (int)Math.Round(fFraction) >= CaptureManager.GetTimelineFrameRate())
            {
                fFraction = 0;
                iWholeSecs += 1;
            }

            // Split whole seconds
            this.hourTextBox.Text = (iWholeSecs / 3600).ToString();

            // Pad hours to two digits. Values of 100 hours or more are shown with three or more
            // digits.
            if (this.hourTextBox.Text.Length == 1)
            {
                this.hourTextBox.Text = "0" + this.hourTextBox.Text;
            }

            this.minuteTextBox.Text = ((iWholeSecs % 3600) / 60).ToString();

            if (this.minuteTextBox.Text.Length == 1)
            {
                this.minuteTextBox.Text = "0" + this.minuteTextBox.Text;
            }

            this.secondTextBox.Text = (iWholeSecs % 60).ToString();

            if (this.secondTextBox.Text.Length == 1)
            {
                this.secondTextBox.Text = "0" + this.secondTextBox.Text;
            }

            // Put frames right in
            if (bOutDurantion)
                this.frameTextBox.Text = ((int)fFraction).ToString();
            else
                this.frameTextBox.Text = ((int)Math.Round(fFraction)).ToString();
            // Frames are padded to three digits, unlike the two-digit hour, minute and second
            // fields.
            if (this.frameTextBox.Text.Length == 1)
            {
                this.frameTextBox.Text = "00" + this.frameTextBox.Text;
            }
            else if (this.frameTextBox.Text.Length == 2)
            {
                this.frameTextBox.Text = "0" + this.frameTextBox.Text;
            }

            // In duration mode the exact time passed in is kept. Otherwise the time is rebuilt
            // from the whole seconds and the rounded frame count, after any carry.
            if (bOutDurantion)
                this.currentTime = newTime;
            else
                this.currentTime = iWholeSecs + (int)Math.Round(fFraction)/CaptureManager.GetTimelineFrameRate();
        }
        #endregion

        #region public properties
        /// <summary>
        /// The time currently shown by the control
        /// </summary>
        public double CurrentTime
        {
            get
            {
                return currentTime;
            }
        }


        #endregion
        #endregion

        #region private

        #region private methods
        /// <summary>
        /// Increments time by a certain amount
        /// depending on the last focused part
        /// of the time code
        /// </summary>
        /// <param name="sender">The object of interest that raised this handler</param>
        /// <param name="e">Information about the event that caused this handler 
        /// to be ran</param>
        private void TimeUpBtn_Click(object sender, RoutedEventArgs e)
        {
            // Clicking the button first takes focus from a text box, which stops the blinking.
            // This restarts it on lastFocusedIndex, which still points at the field last edited,
            // so the step applies to that field.
            if( isTimecode == false )
                startTimeCode();
            double newTime = currentTime;
            // Step size follows the last focused field: hour 3600 s, minute 60 s, second 1 s,
            // frame 1/(timeline frame rate) s.
            switch (lastFocusedIndex)
            {
                case 1:
                    newTime += 3600;
                    break;

                case 2:
                    newTime += 60;
                    break;

                case 3:
                    newTime += 1;
                    break;

                case 4:
                    newTime += 1.0 / CaptureManager.GetTimelineFrameRate();
                    break;

            }
            // Only reports the new time. currentTime and the fields change only when the owner
            // calls UpdateTime.
            if (OnTimeChange != null) OnTimeChange(newTime);
        }

        /// <summary>
        /// Starts the flashing animation of the field being edited
        /// </summary>
        public void startTimeCode()
        {
            // Guard against adding the Rendering handler twice, which would run the tick more than
            // once per frame.
            if (isTimecode == true)
                return;
            // All fields reset to white so a field left transparent mid-blink becomes visible
            // again.
            hourTextBox.Foreground = new SolidColorBrush(Colors.White);
            minuteTextBox.Foreground = new SolidColorBrush(Colors.White);
            secondTextBox.Foreground = new SolidColorBrush(Colors.White);
            frameTextBox.Foreground = new SolidColorBrush(Colors.White);
            CompositionTarget.Rendering += TimeCodeTimer_Tick;
            isTimecode = true;
        }

        /// <summary>
        /// Reverts this timecode widget to a static widget
        /// </summary>
        public void stopTimeCode()
        {
            // Removing a handler that was never added has no effect, so calling this while stopped
            // is harmless.
            CompositionTarget.Rendering -= TimeCodeTimer_Tick;
            hourTextBox.Foreground = new SolidColorBrush(Colors.White);
            minuteTextBox.Foreground = new SolidColorBrush(Colors.White);
            secondTextBox.Foreground = new SolidColorBrush(Colors.White);
            frameTextBox.Foreground = new SolidColorBrush(Colors.White);
            isTimecode = false;
        }

        /**
         * Substracts from timecode widget
         * */
        private void TimeDownBtn_Click(object sender, RoutedEventArgs e)
        {
            if (isTimecode == false)
                startTimeCode();
            double newTime = currentTime;
            switch (lastFocusedIndex)
            {
                case 1:
                    // The result may go below zero. It is passed on as is.
                    newTime -= 3600;
                    break;

                case 2:
                    newTime -= 60;
                    break;

                case 3:
                    newTime -= 1;
                    break;

                case 4:
                    newTime -= 1.0 / CaptureManager.GetTimelineFrameRate();
                    break;

            }
            if (OnTimeChange != null) OnTimeChange(newTime);
        }

        /// <summary>
        /// Handler for each rendered frame that animates the flashing
        /// of the field presently being edited
        /// </summary>
        /// <param name="sender">The object of interest that raised this handler</param>
        /// <param name="e">Information about the event that caused this handler 
        /// to be ran</param>
        private void TimeCodeTimer_Tick(object sender, EventArgs e)
        {
            if (isTimecode == false)
                startTimeCode();
            // The focused field is hidden while the tick count modulo 1000 is below 500 and shown
            // for the rest of the cycle.
            ulong tickCount = PreviewControl.GetTimerTickCount() % 1000;
            if (tickCount < 500)
            {
                switch (lastFocusedIndex)
                {
                    case 1:
                        hourTextBox.Foreground = new SolidColorBrush(Colors.Transparent);
                        break;

                    case 2:
                        minuteTextBox.Foreground = new SolidColorBrush(Colors.Transparent);
                        break;

                    case 3:
                        secondTextBox.Foreground = new SolidColorBrush(Colors.Transparent);
                        break;

                    case 4:
                        frameTextBox.Foreground = new SolidColorBrush(Colors.Transparent);
                        break;
                }
            }
            else
            {
                switch (lastFocusedIndex)
                {
                    case 1:
                        hourTextBox.Foreground = new SolidColorBrush(Colors.White);
                        break;

                    case 2:
                        minuteTextBox.Foreground = new SolidColorBrush(Colors.White);
                        break;

                    case 3:
                        secondTextBox.Foreground = new SolidColorBrush(Colors.White);
                        break;

                    case 4:
                        frameTextBox.Foreground = new SolidColorBrush(Colors.White);
                        break;
                }
            }
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Starts animation for the field that is gotten focus
        /// </summary>
        /// <param name="sender">The object of interest that raised this handler</param>
        /// <param name="e">Information about the event that caused this handler 
        /// to be ran</param>
        private void hourTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Set while a field is edited; cleared in TextBox_LostFocus.
            MainWindow._mainWindow.IsTextInput = true;
            this.lastFocusedIndex = 1;
            // Digit count is reset on every focus change, so a half-typed entry never carries into
            // another field.
            this.insertKeyCount = 0;
            // Value at focus time is the base against which typed digits are turned into a change.
            // A field that does not parse counts as 0.
            int.TryParse(hourTextBox.Text, out currentHour);
            startTimeCode();
        }

        /// <summary>
        /// Starts animation for the field that is gotten focus
        /// </summary>
        /// <param name="sender">The object of interest that raised this handler</param>
        /// <param name="e">Information about the event that caused this handler 
        /// to be ran</param>
        private void minuteTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            MainWindow._mainWindow.IsTextInput = true;
            this.lastFocusedIndex = 2;
            this.insertKeyCount = 0;
            int.TryParse(minuteTextBox.Text, out currentMinute);
            startTimeCode();
        }

        /// <summary>
        /// Starts animation for the field that is gotten focus
        /// </summary>
        /// <param name="sender">The object of interest that raised this handler</param>
        /// <param name="e">Information about the event that caused this handler 
        /// to be ran</param>
        private void secondTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            MainWindow._mainWindow.IsTextInput = true;
            this.lastFocusedIndex = 3;
            this.insertKeyCount = 0;
            int.TryParse(secondTextBox.Text, out currentSecond);
            startTimeCode();
        }


        /// <summary>
        /// Starts animation for the field that is gotten focus
        /// </summary>
        /// <param name="sender">The object of interest that raised this handler</param>
        /// <param name="e">Information about the event that caused this handler 
        /// to be ran</param>
        private void frameTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            MainWindow._mainWindow.IsTextInput = true;
            this.lastFocusedIndex = 4;
            this.insertKeyCount = 0;
            int.TryParse(frameTextBox.Text, out currentFrame);
            startTimeCode();
        }

        /// <summary>
        /// Update player's current time when user is done editing the timecode
        /// </summary>
        /// <param name="sender">The object of interest that raised this handler</param>
        /// <param name="e">Information about the event that caused this handler 
        /// to be ran</param>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Reports the time read back from all four fields. This runs on every focus change
            // between fields as well as when editing ends.
            e.Handled = true;
            if (OnTimeChange != null)
                OnTimeChange(CreateNewTime());
            stopTimeCode();
            MainWindow._mainWindow.IsTextInput = false;
            insertKeyCount = 0;
        }

        private double CreateNewTime()
        {
            double newVal;
            int tempVal;

            // TryParse leaves 0 for an unparsable field, so that part counts as 0. Example: "01",
            // "02", "03", "015" gives 3600 + 120 + 3 + 0.5 = 3723.5 s at 30 fps.
            int.TryParse(hourTextBox.Text, out tempVal);
            newVal = tempVal * 3600;

            int.TryParse(minuteTextBox.Text, out tempVal);
            newVal += tempVal * 60;

            int.TryParse(secondTextBox.Text, out tempVal);
            newVal += tempVal;

            int.TryParse(frameTextBox.Text, out tempVal);
            newVal += tempVal / CaptureManager.GetTimelineFrameRate();

            return newVal;

        }

        /// <summary>
        /// Handles digit entry in the hour field; the first digit is shown,
        /// the second one applies the new value and moves to the next field.
        /// Return moves the focus away to finish editing.
        /// </summary>
        /// <param name="sender">The object of interest that raised this handler</param>
        /// <param name="e">Information about the event that caused this handler 
        /// to be ran</param>
        private void hourTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key is marked handled, not only digits, so the box never receives typed text.
            // Its text changes only through this code and UpdateTime.
            e.Handled = true;
            Key key;
            // Alt-modified and IME keys report the real key in SystemKey or ImeProcessedKey.
            if (e.Key == Key.System)
            {
                key = e.SystemKey;
            }
            else if (e.Key == Key.ImeProcessed)
            {
                key = e.ImeProcessedKey;
            }
            else
            {
                key = e.Key;
            }
            int currNum = -1;
            if (key >= Key.D0 && key <= Key.D9)
            {
                currNum = key - Key.D0;
            }
            else if (key >= Key.NumPad0 && key <= Key.NumPad9)
            {
                currNum = key - Key.NumPad0;
            }
            else if (key == Key.Return)
            {
                // Moving focus to FocusButton raises LostFocus here, which reports the time and
                // ends editing.
                FocusButton.Focus();
                return;
            }
            if (currNum != -1)
            {
                if (insertKeyCount == 0)
                {
                    // First digit is shown as the low digit of the field. Nothing is reported yet.
                    this.hourTextBox.Text = "0" + currNum;
                    insertKeyCount++;
                }

                else if (insertKeyCount == 1)
                {
                    int tempVal;
                    // The field now holds "0d", which parses to d, so the two typed digits form d
                    // * 10 + the second digit. Example: hour was 01, typing 2 then 3 gives 23, a
                    // move of 22 and a change of 79200 s.
                    int.TryParse(hourTextBox.Text, out tempVal);
                    int move = tempVal * 10 + currNum - currentHour;
                    if (OnTimeChange != null)
                        OnTimeChange(currentTime + move * 3600);
                    // The change is reported before focus moves because the LostFocus that follows
                    // reports the time read back from the fields. Those fields show the typed
                    // value only if the owner updated them in the callback.
                    minuteTextBox.Focus();
                    insertKeyCount = 0;
                }
            }
        }

        private void minuteTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            Key key;
            if (e.Key == Key.System)
            {
                key = e.SystemKey;
            }
            else if (e.Key == Key.ImeProcessed)
            {
                key = e.ImeProcessedKey;
            }
            else
            {
                key = e.Key;
            }
            int currNum = -1;
            if (key >= Key.D0 && key <= Key.D9)
            {
                currNum = key - Key.D0;
            }
            else if (key >= Key.NumPad0 && key <= Key.NumPad9)
            {
                currNum = key - Key.NumPad0;
            }
            else if (key == Key.Return)
            {
                FocusButton.Focus();
                return;
            }
            if (currNum != -1)
            {
                if (insertKeyCount == 0)
                {
                    this.minuteTextBox.Text = "0" + currNum;
                    insertKeyCount++;
                }

                else if (insertKeyCount == 1)
                {
                    int tempVal;
                    int.TryParse(minuteTextBox.Text, out tempVal);
                    int move = tempVal * 10 + currNum - currentMinute;
                    if (OnTimeChange != null)
                        OnTimeChange(currentTime + move * 60);
                    secondTextBox.Focus();
                    insertKeyCount = 0;
                }
            }
        }
        private void secondTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            Key key;
            if (e.Key == Key.System)
            {
                key = e.SystemKey;
            }
            else if (e.Key == Key.ImeProcessed)
            {
                key = e.ImeProcessedKey;
            }
            else
            {
                key = e.Key;
            }
            int currNum = -1;
            if (key >= Key.D0 && key <= Key.D9)
            {
                currNum = key - Key.D0;
            }
            else if (key >= Key.NumPad0 && key <= Key.NumPad9)
            {
                currNum = key - Key.NumPad0;
            }
            else if (key == Key.Return)
            {
                FocusButton.Focus();
                return;
            }
            if (currNum != -1)
            {
                if (insertKeyCount == 0)
                {
                    this.secondTextBox.Text = "0" + currNum;
                    insertKeyCount++;
                }

                else if (insertKeyCount == 1)
                {
                    int tempVal;
                    int.TryParse(secondTextBox.Text, out tempVal);
                    int move = tempVal * 10 + currNum - currentSecond;
                    if (OnTimeChange != null)
                        OnTimeChange(currentTime + move);
                    frameTextBox.Focus();
                    insertKeyCount = 0;
                }
            }
        }
        private void frameTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            Key key;
            if (e.Key == Key.System)
            {
                key = e.SystemKey;
            }
            else if (e.Key == Key.ImeProcessed)
            {
                key = e.ImeProcessedKey;
            }
            else
            {
                key = e.Key;
            }
            int currNum = -1;
            if (key >= Key.D0 && key <= Key.D9)
            {
                currNum = key - Key.D0;
            }
            else if (key >= Key.NumPad0 && key <= Key.NumPad9)
            {
                currNum = key - Key.NumPad0;
            }
            else if (key == Key.Return)
            {
                FocusButton.Focus();
                return;
            }
            if (currNum != -1)
            {
                if (insertKeyCount == 0)
                {
                    // Shown with the three-digit frame padding, but entry still takes only two
                    // digits.
                    this.frameTextBox.Text = "00" + currNum;
                    insertKeyCount++;
                }

                else if (insertKeyCount == 1)
                {
                    int tempVal;
                    int.TryParse(frameTextBox.Text, out tempVal);
                    int move = tempVal * 10 + currNum - currentFrame;
                    if (OnTimeChange != null)
                        OnTimeChange(currentTime + move / CaptureManager.GetTimelineFrameRate());
                    // After the frame field, focus wraps around to the hour field.
                    hourTextBox.Focus();
                    insertKeyCount = 0;
                }
            }
        }

        /// <summary>
        /// Leaving an up/down button reports the time shown in the fields and stops blinking.
        /// IsTextInput is not touched here.
        /// </summary>
        private void TimeBtn_LostFocus(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (OnTimeChange != null)
                OnTimeChange(CreateNewTime());
            stopTimeCode();
        }


        /// <summary>
        /// Moves the focus away from the up/down buttons when Return is pressed
        /// </summary>
        /// <param name="sender">The object of interest that raised this handler</param>
        /// <param name="e">Information about the event that caused this handler 
        /// to be ran</param>
        private void TimeBtn_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // All keys are swallowed on the buttons; Return only moves focus away, which ends
            // editing through LostFocus.
            e.Handled = true;
            Key key;
            if (e.Key == Key.System)
            {
                key = e.SystemKey;
            }
            else if (e.Key == Key.ImeProcessed)
            {
                key = e.ImeProcessedKey;
            }
            else
            {
                key = e.Key;
            }
            if (key == Key.Return)
            {
                FocusButton.Focus();
            }
        }
        #endregion

        #region private members
        /// <summary>
        /// Time on the player when the widget is being edited, or not
        /// </summary>
        private double currentTime = (double)0.0;
        /// <summary>
        /// Tracks the last part of the time code the usr was editing,
        /// used in the flashing animation logic
        /// </summary>
        private int lastFocusedIndex = 3;

        /// <summary>
        /// True while the Rendering handler is attached.
        /// </summary>
        private bool isTimecode = false;
        /// <summary>
        /// Shared by all four fields. 0 means no digit typed yet, 1 means one digit is waiting for
        /// its second.
        /// </summary>
        private int insertKeyCount = 0; // To track the number of inserted digits

        /// <summary>
        /// Field values captured when each field got focus, used as the base for typed changes.
        /// </summary>
        private int currentHour = 0;
        private int currentMinute = 0;
        private int currentSecond = 0;
        private int currentFrame = 0;
        #endregion

        #endregion

    }
}
