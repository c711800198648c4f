/*
 * Every setter stores its value and raises PropertyChanged with the property's own name, so a
 * bound grid cell refreshes. Setting Command_param raises four notices: its own, then one each for
 * the status, values and response time it copies out.
 */
using System.ComponentModel;
using static Server.GlobalVariables;

namespace RoboTests.Models
{
    /// <summary>
    /// One row of the results grid: a result of a test command. Setting Command_param takes the
    /// row's status, values and response time from it.
    /// </summary>
    public class TestResultModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private TestCommand command;
        private TestCommandParam command_param;
        private string result_status;
        private object result_values;
        private string response_time;

        /// <summary>
        /// With no subscriber, the null-conditional invoke raises nothing.
        /// </summary>
        private void Changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public Test Test { get; set; }
        /// <summary>
        /// Test_id and Test_name read through Test, so Test must be set before either is read.
        /// </summary>
        public int Test_id => Test.Test_id;
        public string Test_name => Test.Test_name;
        public int Result_index { get; set; }
        public string Loop_number { get; set; }
        public string Loop_group_name { get; set; }

        public TestCommand Command
        {
            get => command;
            set { command = value; Changed(nameof(Command)); }
        }

        public TestCommandParam Command_param
        {
            get => command_param;
            set
            {
                command_param = value;
                Changed(nameof(Command_param));
                // value must not be null, since its members are read at once; the three copies
                // change only when Command_param is set again or they are set themselves.
                Result_status = value.Result_state.ToString();
                Result_values = value.Result_values;
                Response_time = value.Response_time;
            }
        }

        public string Result_status
        {
            get => result_status;
            set { result_status = value; Changed(nameof(Result_status)); }
        }

        public object Result_values
        {
            get => result_values;
            set { result_values = value; Changed(nameof(Result_values)); }
        }

        public string Response_time
        {
            get => response_time;
            set { response_time = value; Changed(nameof(Response_time)); }
        }
    }
}
