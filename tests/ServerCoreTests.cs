/*
 * Exercises Manager's static state directly: robot settings written to a file and loaded back,
 * parsing and re-serialising of brace-grouped complex strings, fixing of SD-card debug rows, and
 * creation of local database files. The tests share Manager and GlobalVariables statics, so each
 * one sets the fields it relies on, such as the folder path, serial number and settings list,
 * before calling Manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Server;
using Server.Events;
using Xunit;
using static Server.GlobalVariables;

namespace Tests
{
    /// <summary>Server core: robot settings files of Manager, the complex strings of test commands, SD-card debug rows and local database files.</summary>
    [LeaveManagerQuiet]
    public class ServerCoreTests
    {
        [Fact]
        public void Robot_settings_saved_to_a_file_are_listed_and_loaded_back()
        {
            // An RK robot on a serial port that is not there: nothing will acknowledge what Manager sends.
            Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, RobotType.RK_robot, "COM99");
            // Each run gets a fresh folder. The User Settings subfolder is created before the save
            // so that it already exists when the file is written.
            string folder = Run.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "User Settings"));
            Manager.Application_local_folder_path = folder + Path.DirectorySeparatorChar;
            Manager.Robot_info.Robot_serial_number = "RK0042";
            // Each UserSettingType is written as one comma-joined line, in list order. For
            // example, (12, "Mow height", 35) becomes "12,Mow height,35", as the assertion below
            // checks.
            User_settings_dictionary = new List<UserSettingType> { new UserSettingType(12, "Mow height", 35), new UserSettingType(40, "Rain delay", -1) };
            Assert.True(Manager.Save_robot_setting());

            // Exactly one saved file is listed. Its key is a timestamp in yyyy.MM.dd_HH.mm.ss form
            // and its value is the path that is read back.
            KeyValuePair<string, string> saved = Assert.Single(Manager.Get_robot_settings_List());
            Assert.True(DateTime.TryParseExact(saved.Key, "yyyy.MM.dd_HH.mm.ss", null, System.Globalization.DateTimeStyles.None, out _));
            Assert.Equal(new[] { "12,Mow height,35", "40,Rain delay,-1" }, File.ReadAllLines(saved.Value));

            // Only failed load results are collected. The BlockingCollection lets this thread wait
            // for an event raised on another thread.
            var failures = new System.Collections.Concurrent.BlockingCollection<LoadSettingsResultEvent>();
            EventHandler<BaseEventArgs> subscriber = (sender, e) => { if (e is LoadSettingsResultEvent r && !r.Success) failures.Add(r); };
            Publisher.Instance.Raise_custom_event += subscriber;
            try
            {
                // The newest file is loaded: its first parameter goes out three times, unanswered, and the load fails.
                var watch = System.Diagnostics.Stopwatch.StartNew();
                Manager.Load_robot_settings();
                // The test waits up to 10 s for the failure. The lower bound of 3000 ms shows the
                // failure came only after the repeated sends, not at once.
                Assert.True(failures.TryTake(out _, 10000));
                Assert.InRange(watch.ElapsedMilliseconds, 3000, 10000);
            }
            finally { Publisher.Instance.Raise_custom_event -= subscriber; }
        }

        [Fact]
        public void Complex_string_lists_ranges_and_doubled_minus_signs()
        {
            // Braces separate entries and a colon splits range1 from range2. In {1-3:4,5,--6}, the
            // range 1-3 expands to 1,2,3 and the doubled minus --6 is read as -6.
            List<DBComplexStringParse> list = GlobalFunctions.Convert_db_complex_string_to_list("{0:5}{3,7:20,21}{1-3:4,5,--6}");
            Assert.Equal(new[] { "0:5", "3,7:20,21", "1,2,3:4,5,-6" }, list.Select(p => string.Join(",", p.range1) + ":" + string.Join(",", p.range2)));
            // Converting back writes the expanded ranges, so the output is not the input string:
            // 1-3 comes back as 1,2,3 and --6 as -6.
            Assert.Equal("{0:5}{3,7:20,21}{1,2,3:4,5,-6}", GlobalFunctions.Convert_db_complex_list_to_string(list));
        }

        [Fact]
        public void An_sd_card_debug_row_that_cannot_be_stamped_is_moved_to_the_unfixed_rows()
        {
            var fixed_rows = new List<string> { "Fixed Rows", "b" };
            // The first log row carries a T* time marker. The second row, b, already appears among
            // the fixed rows.
            var log = new List<string> { "a T*10:00:00:00", "b" };
            var unfixed = new List<string> { "Unfixed Rows" };
            DateTime date = new DateTime(2024, 3, 5);
            // All four arguments are passed by ref. The expected outcome is that b is marked "=>
            // Removed." in the fixed rows and copied to the unfixed rows after their header.
            Manager.Fix_sd_card_debug(ref fixed_rows, ref log, ref date, ref unfixed);
            Assert.Equal(new[] { "Fixed Rows", "b => Removed." }, fixed_rows);
            Assert.Equal(new[] { "Unfixed Rows", "b" }, unfixed);
        }

        [Fact]
        public void Local_database_files_that_exist_are_kept()
        {
            Directory.CreateDirectory(LOCAL_ROBOTOOLS_SQL_SERVER_PATH);
            string file = Path.Combine(LOCAL_ROBOTOOLS_SQL_SERVER_PATH, "SW_TESTING.mdf");
            File.WriteAllText(file, "results waiting for upload");
            Manager.Local_Database_files_to_create = new List<string> { "SW_TESTING" };
            // CreateLocalDBFiles is private and static, so it is invoked by reflection with no
            // instance and no arguments. The test then checks that the existing .mdf content is
            // left unchanged.
            typeof(Manager).GetMethod("CreateLocalDBFiles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
            Assert.Equal("results waiting for upload", File.ReadAllText(file));
        }
    }
}
