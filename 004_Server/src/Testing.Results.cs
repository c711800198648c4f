using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Server.GlobalVariables;

namespace Server
{
    public static partial class Testing
    {
        /// <summary>
        /// Collects the results of the command just performed into its params. Each param in turn
        /// becomes the command's Current_param and Current_command_result and gets Result_values,
        /// Result_string and, in Response_time, how long its collection took. A BIT command first
        /// waits for the BIT result (the first param's Sampling_timeout, none when null).
        /// </summary>
        private static async Task Get_command_results(TestCommand command)
        {
            if (Manager.Wait_for_bit_result)
            {
                Current_command_result = command.Test_param_list.FirstOrDefault() ?? command.Current_param;
                await Waiting_for_bit_result(Current_command_result.Sampling_timeout);
            }

            foreach (TestCommandParam param in command.Test_param_list)
            {
                Cancellation_token.ThrowIfCancellationRequested();
                command.Current_param = param;
                Current_command_result = param;
                Param_sampling_time_stopwatch.Restart();
                try
                {
                    param.Result_values = await Get_param_result(command, param);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    // A result the device never sent (no such parameter) is left empty.
                    param.Result_values = null;
                }
                Param_sampling_time_stopwatch.Stop();
                param.Response_time = Param_sampling_time_stopwatch.Elapsed.ToString(@"hh\:mm\:ss\.fff");
                param.Result_string = param.Result_values?.ToString() ?? "";
            }
        }

        /// <summary>
        /// The value Analyze_command_results judges for this param: a device reading through the
        /// Manager.Get_*_result helpers, or what the command function produced.
        /// </summary>
        private static async Task<dynamic> Get_param_result(TestCommand command, TestCommandParam param)
        {
            TestDeviceType device = command.Device_type;
            switch (device.Device_type)
            {
                case DeviceType.Mulitimeter:
                    return await Sample_param(command, param, () => Manager.Multimeter_api.Ampere);
                case DeviceType.Ate:
                case DeviceType.Docking_station:
                case DeviceType.Gsm:
                    return Get_response;
            }

            switch (command.Command_function)
            {
                case CommandFunctions.Sub_test:
                    return command.Internal_test_result;
                case CommandFunctions.User_message:
                case CommandFunctions.User_question:
                    return User_selected_button;
                case CommandFunctions.Save_configuration_parameter:
                    // -1 marks a parameter whose value could not be saved.
                    return Configuration_parameters.TryGetValue(command.Parameters, out object value) ? value : -1;
                case CommandFunctions.Production_procedures:
                    ProductionProceduresType procedure = Production_procedure_test_event.Production_procedures_type;
                    if (procedure == ProductionProceduresType.Input || procedure == ProductionProceduresType.Pause)
                        return Production_procedure_test_event.Result;
                    return Get_response;
                case CommandFunctions.Api:
                    break;
                default:
                    return Get_response;
            }

            int index = param.Result_index;
            string api_message = Manager.Get_api_message_id(command.Api_message_id, device.Device_type) ?? "";
            if (Result_readers.TryGetValue(api_message, out Func<TestDeviceType, int, long> reader))
                return await Sample_param(command, param, () => reader(device, index));
            switch (api_message)
            {
                case "Bit":
                    return Bit_test_pass;
                case "Eeprom_string_get":
                    return Manager.Eeprom_string_get(device, index);
                default:
                    // Messages answered by an acknowledge only; no answer leaves no result.
                    return Get_response ? Manager.Get_ack_result(device, index) : (long?)null;
            }
        }

        /// <summary>
        /// The API messages whose answer holds numeric results, read by the param's Result_index.
        /// </summary>
        private static readonly Dictionary<string, Func<TestDeviceType, int, long>> Result_readers = new Dictionary<string, Func<TestDeviceType, int, long>>
        {
            { "Telemetry", Manager.Get_telemetry_result },
            { "Robot_configuration", Manager.Get_robot_configuration_result },
            { "Miscellaneous", Manager.Get_miscellaneous_result },
            { "Automatic_operation", Manager.Get_automatic_operation_result },
            { "A2d", Manager.Get_A2d_result },
            { "Eeprom_param_get", Manager.Get_eeprom_param_result },
            { "Eeprom_param_get_default", Manager.Get_default_eeprom_param_result }
        };

        /// <summary>
        /// Reads the value after each sending of the command: Sampling_number readings (at least
        /// one), for at least Sampling_time ms, Sampling_delay ms apart, reduced by
        /// Analize_function. Wait_for_value instead reads until a value lies between the expected
        /// limits (null is no limit) and gives null when Sampling_timeout ms pass first. A sending
        /// that got no answer adds no reading; no reading at all gives null.
        /// </summary>
        private static async Task<dynamic> Sample_param(TestCommand command, TestCommandParam param, Func<double> read)
        {
            List<double> samples = new List<double>();
            for (int sending = 1; ; sending++)
            {
                if (Get_response)
                    samples.Add(read());
                long elapsed = Param_sampling_time_stopwatch.ElapsedMilliseconds;
                if (param.Result_function == TestResultFunctions.Wait_for_value)
                {
                    if (samples.Count > 0 && !(samples.Last() < param.Min_expected_value) && !(samples.Last() > param.Max_expected_value))
                        return samples.Last();
                    if (elapsed >= (param.Sampling_timeout ?? 0))
                        return null;
                }
                else if (sending >= param.Sampling_number && elapsed >= param.Sampling_time)
                    break;
                if (Test_canceled)
                    break;
                await Task.Delay(param.Sampling_delay, Cancellation_token);
                await Test_command_performe(command, false);
            }

            if (samples.Count == 0)
                return null;
            switch (param.Analize_function)
            {
                case ResultAnalizeFunction.Min_value: return samples.Min();
                case ResultAnalizeFunction.Max_value: return samples.Max();
                case ResultAnalizeFunction.Avg_value: return samples.Average();
                case ResultAnalizeFunction.Delta: return samples.Max() - samples.Min();
                case ResultAnalizeFunction.Added_value: return samples.Sum();
                default: return samples.Last();
            }
        }
    }
}
