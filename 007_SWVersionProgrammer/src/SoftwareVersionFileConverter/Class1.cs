using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Globalization;
using System.Media;

using System.IO;			// File read and write

namespace SoftwareVersionFileConverter
{
	/// <summary>
	/// Parses S-record lines into an address-keyed map of data bytes and writes them as a C-style
	/// array of hex bytes, starting with the first address and the byte count.
	/// </summary>
	class ConvertSrecordFileToCdata
	{
		// Constants.
		private const int S_RECORD_PARAMETER_INDEX_RECORD = 0;
		private const int S_RECORD_PARAMETER_INDEX_BYTE_COUNT = 2;
		private const int S_RECORD_PARAMETER_INDEX_ADDRESS = 4;

		private const int S_RECORD_PARAMETER_SIZE_RECORD = 2;
		private const int S_RECORD_PARAMETER_SIZE_BYTE_COUNT = 2;

		/// <summary>
		/// Each line must hold at least the record type, byte count and checksum, or Substring
		/// throws. An empty or all-skipped input throws when the first address is read.
		/// </summary>
		public string Convert(string[] s_record, string struct_name, string output_file = "")
		{
			StringBuilder c_data = new StringBuilder();
			Dictionary<string, string> array = new Dictionary<string, string>();
			List<string> address_keys = new List<string>();

			foreach (var line in s_record)
			{
				string record = string.Empty;
				int byte_count = 0;
				record = line.Substring(0, 2);

				int sum = 0;
				int check_sum_result = 0;

				// Sums every byte pair after the type field except the last pair, which is the
				// checksum. The byte count and address bytes are included.
				for (int index = 2; index < line.Length - 2; index += 2)
				{
					int temp;
					if (!int.TryParse(line.Substring(index, 2).ToLower(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out temp))
					{
						Exception e = new Exception("Unable to parse byte during check sum calculation");
						throw e;
					}
					else
						sum += temp;
				}

				if (!int.TryParse(line.Substring(line.Length - 2, 2).ToLower(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out check_sum_result))
				{
					Exception e = new Exception("Unable to parse check sum during check sum calculation");
					throw e;
				}

				// Keeps only the low byte of the sum. For example, a sum of 0x1A3 gives
				// "000001a3", and its last two characters give 0xA3.
				if (!int.TryParse(sum.ToString("x8").Substring(6, 2).ToLower(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out sum))
				{
					Exception e = new Exception("Unable to parse check sum during check sum calculation");
					throw e;
				}
				// A line is valid when the inverted checksum equals the low byte of the sum. A
				// checksum of 0x5C passes against a sum byte of 0xA3.
				if (((byte)~check_sum_result) != ((byte)sum))
				{
					Exception e = new Exception("CheckSum Failure");
					throw e;
				}

				string temp_string = string.Empty;
				bool parse_result = false;
				temp_string = line.Substring(S_RECORD_PARAMETER_INDEX_BYTE_COUNT, S_RECORD_PARAMETER_SIZE_BYTE_COUNT).ToLower();
				parse_result = int.TryParse(temp_string, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte_count);

				if (!parse_result)
				{
					Exception e = new Exception("Unable to parse byte count");
					throw e;
				}

				string temp_address = string.Empty;
				int address_size = 0; // will be filled by the next switch
				// Header, count and start-address records carry no data and are skipped before any
				// address is stored. S1, S2 and S3 carry 16, 24 and 32 bit addresses.
				switch (record)
				{
					case "S0":
					case "S5":
					case "S7":
					case "S8":
					case "S9":
						continue;
					case "S1":
						address_size = 4;
						break;
					case "S2":
						address_size = 6;
						break;
					case "S3":
						address_size = 8;
						break;
					default:
						Exception e = new Exception("Unable to parse record type");
						throw e;
				}

				temp_address = line.Substring(S_RECORD_PARAMETER_INDEX_ADDRESS, address_size);
				// Pads addresses to 8 digits so they match the "X8" keys built in the loop below.
				// A repeated address makes Add throw.
				temp_address = temp_address.PadLeft(8, '0');
				// The stored value still ends with the checksum pair. Later loops stop two
				// characters early to leave it out.
				array.Add(temp_address, line.Substring(S_RECORD_PARAMETER_INDEX_ADDRESS + address_size));
				address_keys.Add(temp_address);
			}

			string first_address = string.Empty;
			string last_address = string.Empty;
			bool hex_parse_result = false;
			int first_add = 0;
			int last_add = 0;
			StringBuilder line_dump = new StringBuilder();
			int counter = 0;
			int last_bytes = 0;
			string dump = string.Empty;
			int dump_size = 0;


			// The first and last records in file order are taken as the range ends, so the records
			// are expected in ascending address order.
			first_address = address_keys[0];
			last_address = address_keys[address_keys.Count - 1];

			hex_parse_result = int.TryParse(first_address, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out first_add);
			hex_parse_result &= int.TryParse(last_address, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out last_add);
			if (!hex_parse_result)
			{
				Exception e = new Exception("Unable to parse addresses");
				throw e;
			}

			// Calculate for the last address the bytes to remove at the end
			if (array.TryGetValue(last_address, out dump))
				last_bytes = ((dump.Length / 2) - 1);

			// Walks every address in the range. Each record's bytes are copied, and any address
			// that no record starts at becomes 0xff. A record whose key is not hit exactly is
			// never used.
			for (int i = first_add; i < (last_add + last_bytes); )
			{
				string address = "";
				address = i.ToString("X8");

				if (array.TryGetValue(address, out dump))
				{
					for (int j = 0; j < (dump.Length - 2); j += 2)
					{
						i++;
						dump_size++;
						counter++;
						line_dump.Append("0x").Append(dump.Substring(j, 2).ToLower()).Append(", ");
						// Starts a new line after every 10 bytes.
						if (counter >= 10)
						{
							line_dump.Append("\r\n\t");
							counter = 0;
						}
					}
				}
				else
				{
					i++;
					dump_size++;
					counter++;
					line_dump.Append("0xff, ");
					if (counter >= 10)
					{
						line_dump.Append("\r\n\t");
						counter = 0;
					}
				}
			}

			// Remove last comma and carriage return.
			line_dump = line_dump.Replace(", ", Environment.NewLine, line_dump.Length - 5, 5);

			// return value.
			c_data.Append(struct_name).Append(" = {\r\n\t");
			// The array header holds the start address and the number of bytes written, in that
			// order.
			c_data.Append("0x").Append(first_address.ToLower()).Append(", \r\n\t");
			c_data.Append("0x").Append(dump_size.ToString("x8")).Append(", \r\n\t");
			c_data.Append(line_dump.ToString()).Append("};\r\n");
			try
			{
				// Writing the file is optional. Write errors are ignored, and the text is still
				// returned.
				if (!output_file.Equals(string.Empty))
					System.IO.File.WriteAllText(output_file, c_data.ToString());
			}
			catch (Exception e)
			{ }
			return c_data.ToString();
		}
	}

	class SoftwareVersionFileConverter
	{
		public SoftwareVersionFileConverter()
		{ }

		/// <summary>
		/// Converts the file in-process, then strips the C text down to one hex byte token per
		/// line.
		/// </summary>
		public void ConvertMotToTxt(string mot_path, string tellera_path)
		{
			try
			{
				// Open the .mot file and convert it to txt
				string output_path = Environment.CurrentDirectory + "\\" + "C_Data.txt";

				// Structure name used as the array name on the txt c file
				string structure_name = "Tellera";
				ConvertSrecordFileToCdata convert_to_cdata = new ConvertSrecordFileToCdata();
				convert_to_cdata.Convert(File.ReadAllLines(mot_path), structure_name, output_path);
				string new_software_version_array = string.Empty;

				// Open the converted file
				new_software_version_array = File.ReadAllText(output_path);
				// Only the array text from the structure name onward is kept, and the name is
				// replaced by "1". The cleaned output therefore starts with "1", then the address,
				// the length and the data bytes.
				int index_next = new_software_version_array.IndexOf(structure_name + " = {");
				if (index_next != -1)
				{
					// Change the array name for a matching software version
					string software_name = "1";
					new_software_version_array = software_name + " " + new_software_version_array.Substring(index_next);

					// Clean the clib file in order to have just the software version array
					string[] string_seperators = new string[] { structure_name, ",", "\r\n", "\t", " ", "=", "{", "}", ";", "0x" };

					// Remove the tokens in the string and clean the empty space
					var tellera_file_cleaned = new_software_version_array.Split(string_seperators, StringSplitOptions.RemoveEmptyEntries);

					// Save the clean c file
					File.WriteAllLines(tellera_path.Replace(".mot", ".tellera"), tellera_file_cleaned);
				}

			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				throw;
			}
		}

		/// <summary>
		/// Does the same job as ConvertMotToTxt, but the conversion is done by a helper executable
		/// that is extracted from the resources, run, and then deleted.
		/// </summary>
		public void ConvertMotToTxtByExternalProcess(string mot_path, string namespace_name, bool ui_enable = true)
		{
			try
			{
				// Generate the the aplication cconvert the s record to C_Data format
				string path = Environment.CurrentDirectory + "\\" + "Renesas_Convert_S_Record_File_To_C_Data.exe";

				// Open the .mot file and convert it to txt
				string path_output = Environment.CurrentDirectory + "\\" + "C_Data.txt";
				string new_software_version_array = string.Empty;
				string tellera_path = mot_path.Replace(".mot", ".tellera");

				// Structure name used as the array name on the txt c file
				string structure_name = "Tellera";

				// The resource name is the namespace plus the file name, so namespace_name must
				// match the assembly's default namespace or no stream is found.
				string resource_name = namespace_name + ".Renesas_Convert_S_Record_File_To_C_Data.exe";
				byte[] exe_file = Generate_exe_file_from_resource(resource_name);
				File.WriteAllBytes(path, exe_file);
				
				System.Diagnostics.Process process = new System.Diagnostics.Process();
				if (!ui_enable)
				{
					process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
				}
				process.StartInfo.FileName = path;
				process.StartInfo.Arguments = "\"" + mot_path + "\" \"" + path_output + "\" " + structure_name;
				process.Start();
				// Waits for the helper to exit so that the output file is complete before it is
				// read and the executable is deleted.
				process.WaitForExit();

				File.Delete(path);

				// Open the txt file
				new_software_version_array = File.ReadAllText(path_output);
				int index_next = new_software_version_array.IndexOf(structure_name + " = {");
				if (index_next != -1)
				{
					// Change softwareversion array name for a matching software version
					string software_name = "1";
					new_software_version_array = software_name + " " + new_software_version_array.Substring(index_next);

					// Clean the clib file in order to have just the software version array
					string[] string_seperators = new string[] { structure_name, ",", "\r\n", "\t", " ", "=", "{", "}", ";", "0x" };

					// Remove the tokens in the string and clean the empty space
					var tellera_file_cleaned = new_software_version_array.Split(string_seperators, StringSplitOptions.RemoveEmptyEntries);

					// Save the clean c file
					File.WriteAllLines(tellera_path, tellera_file_cleaned);
				}

			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				throw;
			}
		}

		private byte[] Generate_exe_file_from_resource(string manifest_resource_name)
		{
			// Try to open and execute the embbeded file
			string exe_path = System.IO.Path.Combine(Application.StartupPath, manifest_resource_name.Replace("EmbeddedReferenceApplication.", ""));
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
			System.IO.Stream file = assembly.GetManifestResourceStream(manifest_resource_name);

			// Write file to file system
			byte[] file_data = new byte[file.Length];
			// A single Read may return fewer bytes than requested, and the return value is not
			// checked.
			file.Read(file_data, 0, file_data.Length);
			return file_data;
		}
	}
}
