/*
 * Holds the state of a shared dialog and turns its button commands, the Enter and Escape keys and
 * an exit request into a reported button press. That state is the title, texts, button captions
 * and visibilities, an input box and a progress bar, all kept in static fields behind notifying
 * properties. Each press handler first checks that its button is visible, may set the shared
 * Pressed_button from that button's caption, and then awaits Bounce_dialog_button_press. Instance
 * builds one object lazily, but because the fields are static, any instance made through the
 * public constructor reads and writes the same values.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Server.GlobalVariables;
using static RoboTests.ViewModelBase;
using Server;

namespace RoboTests
{
    public class CustomDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Marked volatile so the unlocked first read in Instance cannot act on a stale reference.
        /// </summary>
        private static volatile CustomDialogViewModel instance;
        private static readonly object lockObj = new object();

        public static CustomDialogViewModel Instance
        {
            get
            {
                // The outer check skips the lock once the object exists; the inner check stops two
                // threads that both saw null from each creating an object.
                if (instance == null)
                {
                    lock (lockObj)
                    {
                        if (instance == null)
                        {
                            instance = new CustomDialogViewModel();
                        }
                    }
                }

                return instance;
            }
        }

        #region commands
        public RelayCommand Cancle_button_command { get; set; }

        public RelayCommand Ok_button_command { get; set; }

        public RelayCommand Skip_button_command { get; set; }

        public RelayCommand Exit_command { get; set; }
        #endregion

        #region Private variables

        /// <summary>
        /// Static, so every instance shares this value, while a setter only raises its change
        /// notice through the instance it is called on.
        /// </summary>
        private static string title;

        private static string main_Text;

        private static string sub_text;

        private static Visibility ok_button_visibility;

        private static Visibility cancel_button_visibility;

        private static Visibility skip_button_visibility;

        private static Visibility progressbar_Visiblity;

        private static Visibility input_visibility;

        private static string input_content;

        private static string cancel_button_content;

        private static string ok_button_content;

        private static string skip_button_content;

        private static bool progressbar_indeterminate;

        private static double progress_present;

        #endregion

        public string Title { get => title; set { title = value; On_property_changed("Title"); } }

        public string Main_Text { get => main_Text; set { main_Text = value; On_property_changed("Main_Text"); } }

        public string Sub_text { get => sub_text; set { sub_text = value; On_property_changed("Sub_text"); } }

        public Visibility Ok_button_visibility { get => ok_button_visibility; set { ok_button_visibility = value; On_property_changed("Ok_button_visibility"); } }

        public Visibility Cancel_button_visibility { get => cancel_button_visibility; set { cancel_button_visibility = value; On_property_changed("Cancel_button_visibility"); } }

        public Visibility Skip_button_visibility { get => skip_button_visibility; set { skip_button_visibility = value; On_property_changed("Skip_button_visibility"); } }

        public Visibility Progressbar_Visiblity { get => progressbar_Visiblity; set { progressbar_Visiblity = value; On_property_changed("Progressbar_Visiblity"); } }

        public Visibility Input_visibility { get => input_visibility; set { input_visibility = value; On_property_changed("Input_visibility"); } }

        public string Input_content { get => input_content; set { input_content = value; On_property_changed("Input_content"); } }

        public string Cancel_button_content { get => cancel_button_content; set { cancel_button_content = value; On_property_changed("Cancel_button_content"); } }

        public string Ok_button_content { get => ok_button_content; set { ok_button_content = value; On_property_changed("Ok_button_content"); } }

        public string Skip_button_content { get => skip_button_content; set { skip_button_content = value; On_property_changed("Skip_button_content"); } }

        public bool Progressbar_indeterminate { get => progressbar_indeterminate; set { progressbar_indeterminate = value; On_property_changed("Progressbar_indeterminate"); } }

        public double Progress_present { get => progress_present; set { progress_present = value; On_property_changed("Progress_present"); } }

        public CustomDialogViewModel()
        {
            // Set Relay commands
            Cancle_button_command = new RelayCommand(Cancel_button_pressed, false);

            Ok_button_command = new RelayCommand(Ok_button_pressed, false);

            Skip_button_command = new RelayCommand(Skip_button_pressed, false);

            Exit_command = new RelayCommand(Exit, false);

            // Setting these also resets the shared static values seen by any existing instance;
            // Input_visibility and Progressbar_Visiblity are left alone, so they start as
            // default(Visibility), which is Visible.
            Ok_button_visibility = Visibility.Visible;

            Cancel_button_visibility = Visibility.Visible;

            Skip_button_visibility = Visibility.Collapsed;
        }

        public void InputTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the text box only when the input is shown; a sender that is not a
            // TextBox makes the cast throw.
            if (Input_visibility == Visibility.Visible)
                Keyboard.Focus((TextBox)sender);
        }

        public void MainDialogGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // A sender that is not a Grid makes the cast throw; clearing FocusVisualStyle hides
            // the focus rectangle WPF would draw around the focused grid.
            Grid grid = (Grid)sender;

            Keyboard.Focus(grid);

            grid.FocusVisualStyle = null;
        }

        /// <summary>
        /// user pressed key on the keyboard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return and Escape are acted on, and e.Handled is never set, so the key keeps
            // routing; Return with the OK button hidden does nothing.
            if (e.Key == Key.Return)
            {
                if (Ok_button_visibility == Visibility.Visible)
                    Ok_button_pressed();
            }
            else if (e.Key == Key.Escape)
            {
                if (Cancel_button_visibility == Visibility.Visible)
                    Cancel_button_pressed();
            }
        }

        /// <summary>
        /// close dialog as if cancel was pressed
        /// </summary>
        public void Exit()
        {
            // Goes through the cancel handler, so when the cancel button is hidden Exit does
            // nothing.
            Cancel_button_pressed();
        }

        /// <summary>
        /// Being async void, this returns to callers such as the key handler before the awaited
        /// press finishes, and they cannot catch its exceptions.
        /// </summary>
        private async void Ok_button_pressed()
        {
            if (Ok_button_visibility == Visibility.Visible)
            {
                // Enum.IsDefined with a string needs an exact, case-sensitive member name and
                // throws on a null caption; for example, a caption equal to a DialogsUserButton
                // member sets Pressed_button to it, while the same word in other case leaves it
                // unchanged. Whatever is parsed, the call below is passed Ok.
                if (Enum.IsDefined(typeof(DialogsUserButton), Ok_button_content))
                    _ = Enum.TryParse(Ok_button_content, out Pressed_button);

                await Bounce_dialog_button_press(DialogsUserButton.Ok);
            }
        }

        private async void Cancel_button_pressed()
        {
            if (Cancel_button_visibility == Visibility.Visible)
            {
                if (Enum.IsDefined(typeof(DialogsUserButton), Cancel_button_content))
                    _ = Enum.TryParse(Cancel_button_content, out Pressed_button);

                // Passes Pressed_button itself, so when the caption is not a member name the value
                // left by an earlier press is reported.
                await Bounce_dialog_button_press(Pressed_button);
            }
        }

        private async void Skip_button_pressed()
        {
            if (Skip_button_visibility == Visibility.Visible)
            {
                if (Enum.IsDefined(typeof(DialogsUserButton), Skip_button_content))
                    _ = Enum.TryParse(Skip_button_content, out Pressed_button);

                // As with cancel, an unmatched caption reports whatever Pressed_button already
                // held.
                await Bounce_dialog_button_press(Pressed_button);
            }
        }
    }
}
