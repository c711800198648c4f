/*
 * Checks Manager's local testing file: each Save_local_testing_file call with a TestCommand adds
 * one row of its results, and the call that takes only a name writes them out as results.xlsx,
 * which is read back through ExcelAPI. The order matters: a new file is created, its folder set,
 * rows saved, and only then the workbook written.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Server;
using Xunit;
using static Server.GlobalVariables;

namespace Tests
{
    /// <summary>Server's local testing file, written by Manager through ExcelAPI as .xlsx and read back.</summary>
    [LeaveManagerQuiet]
    public class ServerDataTests
    {
        [Fact]
        public void Local_testing_file_keeps_one_column_per_result_and_one_row_per_command()
        {
            Manager.Create_new_local_testing_file();
            Manager.Local_testing_file_path = Run.NewFolder();
            var command = new TestCommand { Command_name = "Volt", Command_id = 7, Test_param_list = new List<TestCommandParam> {
                new TestCommandParam { Result_name = "Out", Result_index = 2, Result_string = "12.5" },
                new TestCommandParam { Result_name = "Ok", Result_index = 0, Result_string = "007" } } };
            // Two saves of the same command give two rows. Between them only the first result,
            // Out, changes.
            Manager.Save_local_testing_file(command, 0, "T1", "Main");
            command.Test_param_list[0].Result_string = "11";
            Manager.Save_local_testing_file(command, 0, "T1", "Main");
            Assert.True(Manager.Save_local_testing_file("results"));

            var excel = new ExcelAPI();
            // The workbook is read from the folder set above, under the name given to the final
            // save plus .xlsx.
            DataTable table = excel.Get_sheet_data_to_data_table(Path.Combine(Manager.Local_testing_file_path, "results.xlsx"), "sheet1");
            excel.Release_excel();
            // After the Time column, each column name joins the test name, group and command name
            // with the result name, then the command id and result index. For example, Out with
            // index 2 gives T1\Main\Volt_Out - 7 _ 2.
            Assert.Equal(new[] { "Time", @"T1\Main\Volt_Out - 7 _ 2", @"T1\Main\Volt_Ok - 7 _ 0" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Skip(1) drops the Time cell of each row. The values come back as strings, so 007
            // keeps its leading zeros, and the second row shows 11 in place of 12.5.
            Assert.Equal(new[] { "12.5", "007", "11", "007" }, table.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray.Skip(1).Cast<string>()));
        }
    }
}
