using Newtonsoft.Json;
using static Server.GlobalVariables;

namespace RoboTests
{
    /// <summary>
    /// Parameter input with name and value.
    /// </summary>
    public class ParametersInput : ViewModelBase
    {
        #region Class members

        /// <summary>
        /// Backing field for Input_name; writes go through the property so the view is notified.
        /// </summary>
        private string input_name;

        private string input_value;
        #endregion

        /// <summary>
        /// Assigns through the properties, so a change notification is raised for each value on
        /// construction.
        /// </summary>
        public ParametersInput(string name, string value)
        {
            Input_name = name;

            Input_value = value;
        }


        /////////////////////////////////////////////////////////////////////////////////////////////////////////////
        /// 
        /// Getters and setters
        /// 
        /// 
        /////////////////////////////////////////////////////////////////
        public string Input_name
        {
            get => input_name;
            set
            {
                input_name = value;

                // To notify the property changment to the Presentetion layer
                On_property_changed("Input_name");
            }
        }

        /// <summary>
        /// Value shown next to Input_name; the setter always notifies, even when the new value
        /// equals the old one.
        /// </summary>
        public string Input_value
        {
            get => input_value;
            set
            {
                input_value = value;

                // To notify the property changment to the Presentetion layer
                On_property_changed("Input_value");
            }
        }
    }
}
