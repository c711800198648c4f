/*
 * Event argument classes, each deriving from BaseEventArgs, that carry the state of a running test
 * to their receivers. Every constructor only copies its arguments into same-named public fields.
 * It checks nothing, so nulls pass through unchanged, and the fields stay writable after
 * construction.
 */
using System.Collections.Generic;
using static Server.GlobalVariables;

namespace Server.Events
{
    // Events of a running test (Testing).

    /// <summary>
    /// A message of the test for the operator, with the buttons to answer it.
    /// </summary>
    public class TestResultEvent : BaseEventArgs
    {
        public Test Test;
        public string User_message, Image_path;
        /// <summary>
        /// The button fields hold DialogsUserButton values, not strings, despite their "_text"
        /// names.
        /// </summary>
        public DialogsUserButton Ok_button_text, Cancel_button_text;
        public bool Show_input_dialog, Show_progress_bar;
        public TestResultEvent(Test test, string user_message, string image_path, DialogsUserButton ok_button_text, DialogsUserButton cancel_button_text, bool show_input_dialog, bool show_progress_bar)
        {
            Test = test; User_message = user_message; Image_path = image_path; Ok_button_text = ok_button_text; Cancel_button_text = cancel_button_text;
            Show_input_dialog = show_input_dialog; Show_progress_bar = show_progress_bar;
        }
    }

    public class UpdateTestResultEvent : BaseEventArgs
    {
        public Test Test;
        public TestCommand Command;
        public TestCommandParam Param;
        public bool Is_subtest;
        /// <summary>
        /// Command and Param travel together as a pair and are stored exactly as given, without any
        /// check that they fit each other.
        /// </summary>
        public UpdateTestResultEvent(Test test, TestCommand command, TestCommandParam param, bool is_subtest) { Test = test; Command = command; Param = param; Is_subtest = is_subtest; }
    }

    public class UpdateTestTreeEvent : BaseEventArgs
    {
        public TestTreeType Test_tree_row;
        public int Loop_index;
        /// <summary>
        /// Four independent flags share one declaration, so when a flag is added or reordered the
        /// constructor's positional bool parameters must be kept in the same order.
        /// </summary>
        public bool Clear_tree, Show_in_tests, Show_in_calibrations, Command_end;
        public Test Current_test;
        public UpdateTestTreeEvent(TestTreeType test_tree_row, int loop_index, bool clear_tree, bool show_in_tests, bool show_in_calibrations, bool command_end, Test current_test)
        {
            Test_tree_row = test_tree_row; Loop_index = loop_index; Clear_tree = clear_tree; Show_in_tests = show_in_tests;
            Show_in_calibrations = show_in_calibrations; Command_end = command_end; Current_test = current_test;
        }
    }

    public class BitTestResultsEvent : BaseEventArgs
    {
        public BIT BIT;
        public BitTestResultsEvent(BIT bit) { BIT = bit; }
    }

    /// <summary>
    /// A production step that needs the client (parameters, operator input); the client fills
    /// Result or Production_robot_parameters and hands the event back via Manager.Production_procedure_end.
    /// </summary>
    public class ProductionProcedureTestEvent : BaseEventArgs
    {
        public ProductionProceduresType Production_procedures_type;
        public ProductionProcedureState Production_procedure_state;
        /// <summary>
        /// The dictionary is stored by reference, not copied. Entries the client adds or changes
        /// are therefore seen by every holder of the same dictionary, including the code that
        /// created the event.
        /// </summary>
        public Dictionary<ProductionRobotParameters, string> Production_robot_parameters;
        /// <summary>
        /// Result is a plain string, so whatever the client writes into it reaches the handler as
        /// text with no parsing or validation here.
        /// </summary>
        public string User_message, Result;
        public ProductionProcedureTestEvent(ProductionProceduresType production_procedures_type, ProductionProcedureState production_procedure_state, Dictionary<ProductionRobotParameters, string> production_robot_parameters, string user_message, string result)
        {
            Production_procedures_type = production_procedures_type; Production_procedure_state = production_procedure_state;
            Production_robot_parameters = production_robot_parameters; User_message = user_message; Result = result;
        }
    }
}
