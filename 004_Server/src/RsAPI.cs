/*
 * Decodes two kinds of robot reply. Built-in test replies are unpacked into Current_bit and then
 * handed to Manager.Test_result_handler. For eeprom string replies, the base class parses the
 * packet first, and three of the resulting strings are then copied into Manager.Robot_info.
 */
using System;

namespace Server

{
    public partial class RsAPI : RobotAPI
    {
        public override void Analyze_incoming_bit_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            if (GlobalVariables.BIT_table == null)
                return;
            // Byte 1, minus one, is treated as the payload length, and any length above 8 marks a
            // smart test. For example, a byte of 10 gives 9, which counts as smart.
            int data_offset = incoming_packet[1] - 1;
            Current_bit.Is_smart_test = data_offset > 8 ? true : false;

            // The test passes only when the ushort read at offset 6 is zero.
            Current_bit.Test_pass = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6) == 0;

            // Non-smart tests carry only a pass or fail, so the result is reported without reading
            // any parameters.
            if (!Current_bit.Is_smart_test)
            {
                
                Manager.Test_result_handler(Current_bit);

                return;
            }

            int input_parameters_count_received = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8);
            int input_parameters_count_sent = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 10);
            // The received count includes the inputs that were sent, so the remainder is the
            // number of outputs. For example, 5 received and 2 sent gives 3 outputs.
            int output_parameters_count = input_parameters_count_received - input_parameters_count_sent;

            // The two ushorts are joined with the first as the high word. For example, 0x0001 and
            // 0x0002 give 0x00010002.
            Current_bit.Bit_error = (((GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 12)) & 0xffff) << 16) |
                (GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 14) & 0xffff);
            Current_bit.Bit_warnings = (((GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 16)) & 0xffff) << 16) |
        (GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 18) & 0xffff);

            // These summary values can be replaced by the output loop below when the packet
            // carries output values.
            if (Current_bit.Output_parameters != null && Current_bit.Output_parameters.Count >= 4)
            {
                Current_bit.Output_parameters[0].Value = output_parameters_count;
                Current_bit.Output_parameters[1].Value = input_parameters_count_sent;
                Current_bit.Output_parameters[2].Value = Current_bit.Bit_error;
                Current_bit.Output_parameters[3].Value = Current_bit.Bit_warnings;
            }

            if (Current_bit.Input_parameters != null)
            {
                try
                {
                    // Input values begin at byte 20, two bytes each, and are reinterpreted as
                    // signed.
                    for (int i = 0; i < input_parameters_count_sent; i++)
                    {
                        // Stops at the list length when the packet claims more values than the
                        // list holds.
                        if (i == Current_bit.Input_parameters.Count)
                        {
                            break;
                        }
                        Current_bit.Input_parameters[i].Value = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 20 + i * 2));
                    }
                }
                catch (Exception ex) { }

            }

            if (Current_bit.Output_parameters != null)
            {
                try
                {
                    for (int i = 0; i < output_parameters_count; i++)
                    {
                        if (i == Current_bit.Output_parameters.Count)
                        {
                            break;
                        }
                        // Output values follow the inputs. With 2 sent inputs, output 0 is read
                        // from byte 24.
                        Current_bit.Output_parameters[i].Value = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 20 + input_parameters_count_sent * 2 + i * 2));
                    }
                }
                catch (Exception ex) { }
            }
            Manager.Test_result_handler(Current_bit);
        }
        public override bool Analyze_incoming_eeprom_string_get_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
        {
            var flag = base.Analyze_incoming_eeprom_string_get_message(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2);
            // Response_info[9] is read only after the base call has filled it. Index 0 holds the
            // version name, 1 the robot serial and 2 the mainboard serial.
            Manager.Robot_info.Robot_serial_number = Response_info[9].api_parameters[1].parameter_string;
            Manager.Robot_info.Mainboard_serial_number = Response_info[9].api_parameters[2].parameter_string;
            Manager.Robot_info.Mainboard_version_name = Response_info[9].api_parameters[0].parameter_string;
            return flag;
        }
    }
}
