using System.IO;
using SoftwareVersionFileConverter;

namespace SrecordConverter
{
    /// <summary>
    /// Stand-in for the S-record to C data converter program that ConvertMotToTxtByExternalProcess
    /// writes out and runs: `Renesas_Convert_S_Record_File_To_C_Data.exe s_record_file output_file array_name`
    /// writes the file's data as a C array (first address, byte count, bytes), as ConvertMotToTxt does.
    /// A bad line ends it with the exception (exit code not 0) and no output.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            new ConvertSrecordFileToCdata().Convert(File.ReadAllLines(args[0]), args[2], args[1]);
        }
    }
}
