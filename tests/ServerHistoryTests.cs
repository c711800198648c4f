/*
 * Builds a DataTable shaped like RK history rows and checks how RkDataHistoryAPI turns them into
 * operations and a report. Two rows carry the same values and differ only in the type of their
 * Operation Id, and only the Int64 row comes out as an operation. The report's durations and
 * temperatures are traced back to the Param columns. A last pass sets the charge day to -1 and
 * checks that no charge start is set. The static stop reason list is replaced first, so reason 4
 * resolves to a known message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Server;
using Server.Data_History;
using Xunit;
using static Server.GlobalVariables;

namespace Tests
{
    /// <summary>Server's RK operation history and firmware packages, on data the tests build.</summary>
    [LeaveManagerQuiet]
    public class ServerHistoryTests
    {
        [Fact]
        public void Rk_history_rows_decode_into_operations_and_a_report_and_a_bad_row_is_left_out()
        {
            Robot_stop_reasons = new List<RobotStopReason> { new RobotStopReason { Robot_type = RobotType.RK_robot, Stop_reason_id = 4, User_message = "Rain" } };
            var table = new DataTable();
            for (int i = 1; i <= 360; i++) table.Columns.Add("Param " + i, typeof(short));
            foreach (string name in new[] { "Email ID", "Software Version", "Charge Stage 1 Start Time", "Charge Stage 2 Start Time", "Charge Stage 3 Start Time", "Base Search Start Time" })
                table.Columns.Add(name, typeof(int));
            foreach (string name in new[] { "Email Retry Number", "Family Type", "Mainboard Version", "Operation Cycle Index" })
                table.Columns.Add(name, typeof(short));
            table.Columns.Add("Email Receive Date", typeof(DateTime));
            table.Columns.Add("Operation Date", typeof(DateTime));
            table.Columns.Add("Operation Id", typeof(object));
            table.Columns.Add("Time", typeof(long));
            table.Columns.Add("Robot Serial Number", typeof(string));

            foreach (object operation_id in new object[] { 1234L, 1235 })   // an int id cannot be read as Int64
            {
                DataRow row = table.NewRow();
                row["Email ID"] = 7;
                row["Email Receive Date"] = new DateTime(2024, 3, 5, 9, 30, 0);
                row["Operation Id"] = operation_id;
                row["Robot Serial Number"] = "RK123";
                row["Family Type"] = (short)RobotType.RK_robot;
                row["Param 285"] = (short)3;        // model
                row["Software Version"] = 5;
                row["Param 207"] = (short)600;      // test version 600: mowing time in Param 348, 4 s units
                row["Param 348"] = (short)900;
                row["Param 5"] = (short)4;          // go-to-base reason
                row["Param 219"] = (short)31;
                row["Param 9"] = (short)38;
                row["Param 250"] = (short)2500;
                row["Param 353"] = (short)25;
                row["Param 307"] = (short)12;       // charge suspended minutes
                row["Param 204"] = (short)8830;     // charge day; start and ready in minutes from Sunday
                row["Param 211"] = (short)1500;
                row["Param 97"] = (short)1620;
                row["Param 1"] = (short)8;          // bit 3: an automatic start
                row["Param 61"] = (short)0;         // not from the base
                table.Rows.Add(row);
            }

            List<RkDataHistoryAPI.OperationInfo> operations = new RkDataHistoryAPI("RK123").Get_history_raw_data(table);

            // The row whose id is an int is dropped, so the one operation left is the row with id
            // 1234.
            RkDataHistoryAPI.OperationInfo operation = Assert.Single(operations);
            Assert.Equal(1234, operation.General.Operation_id);
            Assert.Equal(RobotOperationStatus.Return_to_base, operation.General.Operation_status);
            // Param 1 = 8 sets only bit 3, the automatic start, and Param 61 = 0 places that start
            // on the lawn rather than at the base.
            Assert.Equal(RobotOperationStartMode.Auto_from_lawn, operation.Operation_start.Start_mode);
            var report = new RkDataHistoryAPI.OperationsReport(operation);
            Assert.Equal("RK123", report.Robot_serial_number);
            Assert.Equal(3, report.Robot_model);
            // Param 348 holds 900 units of 4 s: 900 × 4 = 3600 s, which is one hour.
            Assert.Equal(TimeSpan.FromHours(1), report.Operation_duration);
            // Go-to-base reason 4 from Param 5 is looked up in Robot_stop_reasons for the RK type,
            // which gives the message set at the top of the test.
            Assert.Equal("Rain", report.Go_to_base_reason.User_message);
            Assert.Equal(31, report.Go_to_base_battery_temp);
            Assert.Equal(38, report.Max_charging_battery_temp);
            Assert.Equal(25, report.Battery_temp_when_operation_started);
            // Charging runs from minute 1500 to minute 1620 counted from Sunday: 120 minutes, or
            // two hours.
            Assert.Equal(TimeSpan.FromHours(2), report.Charging_duration);
            Assert.Equal(TimeSpan.FromMinutes(12), report.Charge_suspended_duration);

            // A charge day of -1 (0xFFFF, not recorded) gives no charge start.
            foreach (DataRow row in table.Rows) row["Param 204"] = (short)-1;
            // A default DateTime means the charge start was never set from the row.
            Assert.Equal(new DateTime(), Assert.Single(new RkDataHistoryAPI("RK123").Get_history_raw_data(table)).Charge.Start_date_time);
        }
    }
}
