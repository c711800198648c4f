/*
 * Parses two kinds of incoming robot packets on top of RobotAPI. A BIT packet fills the shared
 * Current_bit object with pass/fail, error and warning words and signed parameter values read at
 * fixed byte offsets, then passes it to Manager.Test_result_handler. An EEPROM string packet is
 * first parsed by the base class, after which three strings from Response_info entry 9 are copied
 * into Manager.Robot_info.
 */
using System;
using System.Windows;

namespace Server
{
	public partial class RcAPI : RobotAPI
	{
		// ========================================================================================
		//                                      Constants
		// ========================================================================================

		// Incoming API message (numeric) ID
		private const int API_MSG_TYPE_RC_TELEMETRY_SOFTWARE_VERSION_RELEASE_ID = 12;
		/// <summary>
		/// Besides naming message IDs, these values serve as byte offsets in the BIT parser: 12 and
		/// 14 locate the two halves of the error word.
		/// </summary>
		private const int API_MSG_TYPE_RC_TELEMETRY_HARDWARE_VERSION_ID = 14;
		/// <summary>
		/// Also the offset of the warnings word, and plus 4 the start of the parameter block at
		/// byte 20.
		/// </summary>
		private const int API_MSG_TYPE_RC_TELEMETRY_DRIVE_RIGHT_PWM = 16;

		// ========================================================================================
		//                                      Class methods
		// ========================================================================================

		// Analyze Incoming Packet BIT. Data is packetized into a BIT object and sent to Manager
		public override void Analyze_incoming_bit_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
		{
			// Without a loaded BIT table the packet is ignored and Current_bit is left as it was.
			if (GlobalVariables.BIT_table == null)
				return;

			// Analyze byte 1 Global pass/fail, full/smart
			int current_bit = incoming_packet[1] - 1;
			// Byte 1 holds the test number plus one: a stored 10 gives 9 and marks a smart test,
			// while any stored value of 9 or less is a single test.
			Current_bit.Is_smart_test = (current_bit > 8) ? true : false;
			// The test passes only when the ushort at byte 6 is zero.
			Current_bit.Test_pass = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6) == 0 ? true : false;

			// For single test, do pass/fail after receiving byte 1, no need to analyze second byte for input/output parameters
			if (Current_bit.Is_smart_test == false)
			{
				// Single test, analyze global pass/fail
				Manager.Test_result_handler(Current_bit);
				return;
			}

			// Smart tests, keep analyzing the message - get lengths and actual data
			int input_len = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8);
			int output_len = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 10);
			// For example, input_len 5 and output_len 2 give try_len 3.
			int try_len = input_len - output_len;

			// The ushort at byte 12 becomes the high 16 bits and the one at byte 14 the low 16
			// bits.
			Current_bit.Bit_error = ((GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, API_MSG_TYPE_RC_TELEMETRY_SOFTWARE_VERSION_RELEASE_ID) & 0xffff) << 16) | (GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, API_MSG_TYPE_RC_TELEMETRY_HARDWARE_VERSION_ID) & 0xffff);
			Current_bit.Bit_warnings = ((GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, API_MSG_TYPE_RC_TELEMETRY_DRIVE_RIGHT_PWM) & 0xffff) << 16) |
				(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, API_MSG_TYPE_RC_TELEMETRY_DRIVE_RIGHT_PWM + 2) & 0xffff);

			if (Current_bit.Output_parameters != null && Current_bit.Output_parameters.Count >= 4)
			{
				// The summary values go into the first four output slots; when try_len is
				// positive, the output loop below writes over slots from index 0 onward.
				Current_bit.Output_parameters[0].Value = try_len;
				Current_bit.Output_parameters[1].Value = output_len;
				Current_bit.Output_parameters[2].Value = Current_bit.Bit_error;
				Current_bit.Output_parameters[3].Value = Current_bit.Bit_warnings;
			}

			// Input parmaeters
			if (Current_bit.Input_parameters != null)
			{
				try
				{
					// Reads output_len signed 16-bit values from byte 20 on, two bytes each (i = 1
					// reads bytes 22 and 23). It stops early at the end of the list, and any
					// exception ends the loop while parsing carries on.
					for (int i = 0; i < output_len; ++i)
					{
						if (i == Current_bit.Input_parameters.Count)
							break;
						Current_bit.Input_parameters[i].Value = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, (API_MSG_TYPE_RC_TELEMETRY_DRIVE_RIGHT_PWM + 4) + i * 2));
					}
				}
				catch (Exception) { }
			}

			// Output parameters
			if (Current_bit.Output_parameters != null)
			{
				try
				{
					for (int i = 0; i < try_len; ++i)
					{
						if (i == Current_bit.Output_parameters.Count)
							break;
						// The output values follow the input block: with output_len 2, entry 0
						// starts at byte 24.
						Current_bit.Output_parameters[i].Value = GlobalFunctions.Convert_ushort_to_short(GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, (API_MSG_TYPE_RC_TELEMETRY_DRIVE_RIGHT_PWM + 4) + output_len * 2 + i * 2));
					}
				}
				catch (Exception) { }
			}
			// Reached only for smart tests; single tests were handed over at the early return.
			Manager.Test_result_handler(Current_bit);
		}

		// Analyze Incoming Packet - Get EEPROM string
		public override bool Analyze_incoming_eeprom_string_get_message(byte[] incoming_packet, int message_size, int packet_type, int message_id, int indication_byte_1, int indication_byte_2)
		{
		    // The base parser runs first, and its boolean result is returned unchanged after the
		    // strings are copied.
		    bool use_default_Analyze = base.Analyze_incoming_eeprom_string_get_message(incoming_packet, message_size, packet_type, message_id, indication_byte_1, indication_byte_2);
			Manager.Robot_info.Robot_serial_number = Response_info[9].api_parameters[1].parameter_string;
			Manager.Robot_info.Mainboard_serial_number = Response_info[9].api_parameters[2].parameter_string;
			Manager.Robot_info.Mainboard_version_name = Response_info[9].api_parameters[0].parameter_string;
			return use_default_Analyze;
		}
	}

}
