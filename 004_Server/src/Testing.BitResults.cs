/*
 * Processes BIT results for the current test command. The normal handler resets the shared error
 * lists and records the result. For smart BITs of normal type, it also maps the raw error code to
 * error IDs and publishes a results event. The diagnostic handler sets the shared error messages
 * and the pass flag, copies the output values into the current command result, and then clears
 * Manager.Wait_for_bit_result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CsvHelper;
using CsvHelper.Configuration;
using BLELib;

using System.Windows.Forms;
using Server.Events;
using Prism.Events;
using System.Windows;
using System.Net.Http;
using Newtonsoft.Json;
using EvnoVex;

namespace Server
{
    public static partial class Testing
    {
        public static void Bit_result_handler(GlobalVariables.BIT bit)
        {
            // Fresh lists are created here so the previous BIT's errors do not carry over. The
            // diagnostic handler does not do this, so on its timeout and non-smart paths it
            // appends to whatever lists are already present.
            GlobalVariables.Bit_errors_messages = new List<string>();
            GlobalVariables.Bit_test_errors_bit = new List<int>();

            bit.Bit_recived_errors = new List<GlobalVariables.IDMessage>();

            Current_test.Current_command.Bit_results = bit;

            Current_bit_test_id = bit.Bit_number;
            Bit_test_pass = bit.Test_pass;
            if (bit.Is_smart_test == true && bit.Bit_type == GlobalVariables.BITType.Normal)
            {
                if (bit.Test_pass == false)
                {
                    bit.Bit_recived_errors = Manager.Get_bit_error_ids(bit, bit.Bit_error);

                    GlobalVariables.Bit_test_errors_bit = bit.Bit_recived_errors.Select(err => err.ID).ToList();

                    // Bit_test_errors_bit was filled before this fallback. When no ID matches, it
                    // stays empty, while the event still carries an ID 0 entry with the raw code.
                    if (bit.Bit_recived_errors.Count() == 0)
                        bit.Bit_recived_errors.Add(new GlobalVariables.IDMessage(0, "Unknown error - (" + bit.Bit_error.ToString() + ")"));
                }
                Manager.Publish(new BitTestResultsEvent(bit), false);
            }
        }

        public static void Diagnostic_bit_result_handler(GlobalVariables.BIT bit)
        {
            Bit_test_pass = false;
            Current_test.Current_command.Bit_results = bit;
            if (bit.Is_smart_test == true)
            {
                if (Current_command_result == null)
                    return;
                Current_command_result.BIT_output_values = bit.Output_parameters.Select(outp => outp.Value).ToList();
                // A timeout takes precedence over the reported outcome, and the raw error code is
                // not looked up.
                if (Manager.Bit_time_out_reached == true)
                {
                    GlobalVariables.Bit_errors_messages.Add("Timeout reached");
                    Bit_test_pass = false;
                }
                else if (bit.Test_pass == false)
                {
                    List<GlobalVariables.IDMessage> ids = Manager.Get_bit_error_ids(bit, bit.Bit_error);

                    GlobalVariables.Bit_test_errors_bit = ids.Select(err => err.ID).ToList();
                    GlobalVariables.Bit_errors_messages = ids.Select(err => err.Message).ToList();

                    if (GlobalVariables.Bit_errors_messages.Count() == 0)
                        GlobalVariables.Bit_errors_messages.Add("error number: " + bit.Bit_error.ToString());
                }
                else
                {
                    Bit_test_pass = true;
                }
            }
            else
            {
                GlobalVariables.Bit_errors_messages.Add("error number: " + bit.Bit_error.ToString());
                // For example, Test_pass true with Bit_error 3 still fails.
                Bit_test_pass = bit.Test_pass && bit.Bit_error == 0;
            }
            Manager.Wait_for_bit_result = false;
        }
    }
}
