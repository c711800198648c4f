namespace RoboTests
{
    public static class GuiVariables
    {
        /// <summary>The kinds of operator dialog that ViewModelBase.Open_message_dialog shows.</summary>
        public enum DialogType
        {
            Custom,
            Ok,
            Yes_no,
            Ok_cancel,
            Process,
            Input,
            Selection,
        }
    }
}
