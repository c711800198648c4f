/*
 * Moves SQL Server data in two directions: it reads remote metadata for backup, and it loads test
 * configuration into the shared lists in GlobalVariables. The first three methods walk their
 * configured lists and point the one DatabaseAPI handler at each entry's database. Each then
 * records a LocalDatabaseBackupType with the remote modification time, plus the data or an empty
 * structure for tables. A fourth method collects non-empty local SQL Express tables for upload.
 * The Insert_ methods turn DataTables into objects and rely on running in order: client rules,
 * tests, devices, commands, then parameters, because each step looks up objects an earlier step
 * built. All but one of them report a failure, set Network_connection to false and log it, and the
 * lists keep whatever rows were read before the error.
 */
using Server.API;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    /// <summary>
    /// This class manage everything.
    /// It has everything it needs for the procedure.
    /// </summary>
    public static partial class Manager
    {
        #region SQL Functions

        /// <summary>
        /// Get all tables from Remote server.
        /// </summary>
        /// <param name="db_handler">Where we should search tables.</param>
        private static void Sql_server_get_tables(DatabaseAPI db_handler)
        {
            // The list is cleared first, so each call rebuilds it from scratch. A table whose read
            // fails is simply absent afterwards.
            Remote_sql_server_tables_to_backup.Clear();
            System.Data.DataTable data_table;

            //Get all tables.
            foreach (GlobalVariables.DbTablesType table in Db_tables_to_backup)
            {
                data_table = new System.Data.DataTable();
                // The try sits inside the loop, so a failing table is logged and skipped while the
                // remaining tables are still read.
                try
                {
                    //if database is SQL express and is a local SQL express rep, Then i don't need to give an initial catalog
                    //I them the path to the mdf file
                    if (GlobalVariables.IsWorkingWithSQLExpress && (db_handler.Is_sql_express))
                    {
                        // The handler is shared state: setting Database_path here, or
                        // Database_initial_catalog below, retargets every later call on it, so
                        // this must come before any read for the entry. Both SQL Express flags
                        // must be true. For example, a Db_name of "Tests" becomes "Tests.mdf"
                        // under LOCAL_ROBOTOOLS_SQL_SERVER_PATH.
                        db_handler.Database_path = System.IO.Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, (table.Db_name) + ".mdf");
                    }
                    else
                    {
                        // When either flag is false, the database is chosen by catalog name on the
                        // same handler instead of by file path.
                        db_handler.Database_initial_catalog = table.Db_name;
                    }

                    //If this is table to update, we want to download the data as well. Otherwise only the structure.
                    if (table.Update)
                    {
                        // Tables marked Update are fetched with all their rows, ordered by
                        // Column_name_for_sorting.
                        data_table = db_handler.Get_table(table.Table_name, table.Column_name_for_sorting);
                    }
                    else
                    {
                        // Asking for the top "0" rows returns the columns with no rows, so the
                        // copy keeps only the schema. Null is passed as the third argument.
                        data_table = db_handler.Get_table_top_values(table.Table_name, "0", null);
                    }

                    //Call the function which responsible for saving the table locally 
                    table.Save_table_function(data_table);

                    //Save the data table with the struct
                    var db_backup = new GlobalVariables.LocalDatabaseBackupType(table.Db_name, table.Table_name, data_table, db_handler.Get_last_updated_date_time(table.Table_name, DataBaseItemType.TABLE), table.Update)
                    {
                        Last_modify_structure = db_handler.Get_last_updated_structure_date_time(table.Table_name),
                    };

                    // The entry is added only after Save_table_function and both time queries have
                    // succeeded. A throw from any of them jumps to the catch and leaves this table
                    // out of the list.
                    Remote_sql_server_tables_to_backup.Add(db_backup);
                }
                catch (Exception exception)
                {
                    // The table name is passed to the logger so the failed entry can be
                    // identified. The loop then goes on to the next table.
                    Catch_exception(exception, "Sql_server_get_tables", 7980, table.Table_name);
                }
            }
        }

        /// <summary>
        /// Get from remote sql server the user defined tables
        /// </summary>
        private static void Sql_server_get_user_defined_tables(DatabaseAPI db_handler)
        {
            // Rebuilt on every call, in the same way as the table list.
            Remote_sql_server_user_defined_tables_to_backup.Clear();
            System.Data.DataTable data_table;

            //Get all tables.
            foreach (GlobalVariables.DbTablesType table in Db_user_defined_tables_to_backup)
            {
                // This DataTable stays empty. For user defined types no rows or structure are
                // read, only the remote modification time.
                data_table = new System.Data.DataTable();
                try
                {
                    // The database is chosen exactly as for tables: an .mdf path under SQL
                    // Express, or the catalog name otherwise.
                    if (GlobalVariables.IsWorkingWithSQLExpress && (db_handler.Is_sql_express))
                    {
                        db_handler.Database_path = System.IO.Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, (table.Db_name) + ".mdf");
                    }
                    else
                    {
                        db_handler.Database_initial_catalog = table.Db_name;
                    }

                    //Every user defined type is an update table
                    
                    //Save the data table with the struct
                    var db_backup = new GlobalVariables.LocalDatabaseBackupType(table.Db_name, table.Table_name, data_table, db_handler.Get_last_updated_date_time(table.Table_name, DataBaseItemType.USER_DEFINED_TYPE), table.Update);
                    // Only entries whose time query succeeded are added. A failure goes to the
                    // catch and the loop continues.
                    Remote_sql_server_user_defined_tables_to_backup.Add(db_backup);
                }
                catch (Exception exception)
                {
                    Catch_exception(exception, "Sql_server_get_user_defined_tables", 8492, table.Table_name);
                }
            }
        }

        /// <summary>
        /// Get from remote sql server the store procedures
        /// </summary>
        private static void Sql_server_get_stored_procedures(DatabaseAPI db_handler)
        {
            // Rebuilt on every call.
            Remote_sql_server_stored_procedures_to_backup.Clear();
            System.Data.DataTable data_table;

            //Get all tables.
            foreach (GlobalVariables.DbTablesType table in Db_store_procedures_to_backup)
            {
                // As with user defined types, the DataTable is left empty. The entry carries only
                // the names, the procedure's remote modification time and the Update flag.
                data_table = new System.Data.DataTable();
                try
                {
                    if (GlobalVariables.IsWorkingWithSQLExpress && (db_handler.Is_sql_express))
                    {
                        db_handler.Database_path = System.IO.Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, (table.Db_name) + ".mdf");
                    }
                    else
                    {
                        db_handler.Database_initial_catalog = table.Db_name;
                    }

                    //Save the data table with the struct
                    var db_backup = new GlobalVariables.LocalDatabaseBackupType(table.Db_name, table.Table_name, data_table, db_handler.Get_last_updated_date_time(table.Table_name, DataBaseItemType.STORED_PROCEDURE), table.Update);
                    // A procedure whose time query throws is logged below and left out of the
                    // list.
                    Remote_sql_server_stored_procedures_to_backup.Add(db_backup);
                }
                catch (Exception exception)
                {
                    Catch_exception(exception, "Sql_server_get_stored_procedures", 8521, table.Table_name);
                }
            }
        }       

        /// <summary>
        /// Get local tables
        /// </summary>
        private static void Get_local_tables_to_upload(DatabaseAPI db_handler)
        {
            //Get all tables.
            System.Data.DataTable data_table;
            // Unlike the three readers above, this method does not clear its output list. Entries
            // are appended to whatever Local_sql_server_tables_to_upload already holds.
            foreach (GlobalVariables.DbTablesType table in Db_local_db_tables_to_upload)
            {
                data_table = new System.Data.DataTable();
                try
                {
                    // Only the SQL Express case reads anything. When either flag is false, every
                    // entry is passed over without error.
                    if (GlobalVariables.IsWorkingWithSQLExpress && (db_handler.Is_sql_express))
                    {
                        db_handler.Database_path = System.IO.Path.Combine(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, (table.Db_name) + ".mdf");
                        // Tables that do not exist in the local database are skipped.
                        if (db_handler.IsTableExists(table.Table_name))
                        {
                            // The whole table is read, with no sort column.
                            data_table = db_handler.Get_table(table.Table_name, null);
                            // Empty tables are not queued, so only tables holding at least one row
                            // are uploaded.
                            if ((data_table.Rows.Count > 0))
                            {
                                var db_backup = new GlobalVariables.LocalDatabaseBackupType(table.Db_name, table.Table_name, data_table, db_handler.Get_last_updated_date_time(table.Table_name, DataBaseItemType.TABLE), table.Update);
                                Local_sql_server_tables_to_upload.Add(db_backup);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // An empty string is passed where the other readers pass the table name.
                    Catch_exception(exception, "Get_local_tables_to_upload", 8551, "");
                }
            }
        }

        /// <summary>
        /// After getting the test_type table from DB, I put all the tests in the test_list for later use.
        /// </summary>
        /// <param name="data_table"></param>
        public static void Insert_tests_type_table_to_list(System.Data.DataTable data_table)
        {
            //Initialize lists
            GlobalVariables.Test_list = new List<GlobalVariables.Test>();
            // Both lists are replaced before the try. Even after a failure, callers see fresh
            // lists that hold only the rows read before the error.
            GlobalVariables.All_clients_test_list = new List<GlobalVariables.Test>();
            try
            {
                // Each row becomes one Test. Every column is optional: a missing column or a
                // DBNull cell leaves that field at its default.
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    var test_type = new GlobalVariables.Test();
                    
                    //Retrieve values from table
                    if (data_table.Columns.Contains("TestID") && !(row["TestID"] == System.DBNull.Value))
                         test_type.Test_id = (int)row["TestID"];
                    if (data_table.Columns.Contains("TestName") && !(row["TestName"] == System.DBNull.Value))
                        test_type.Test_name = row["TestName"].ToString();
                    // The (int) cast unboxes the cell as an int before converting it to the enum.
                    // A cell of any other numeric type throws InvalidCastException and ends the
                    // load through the catch.
                    if (data_table.Columns.Contains("RobotType") && !(row["RobotType"] == System.DBNull.Value))
                        test_type.Robot_type = (GlobalVariables.RobotType)(int)row["RobotType"];
                    if (data_table.Columns.Contains("RobotConfiguration") && !(row["RobotConfiguration"] == System.DBNull.Value))
                        test_type.Robot_configuration = GlobalFunctions.Convert_db_string_format_to_List_int(row["RobotConfiguration"].ToString());
                    if (data_table.Columns.Contains("RequiredLoops") && !(row["RequiredLoops"] == System.DBNull.Value))
                        test_type.Required_loops = (int)row["RequiredLoops"];
                    // The cell must come back as a TimeSpan, which is how ADO.NET returns a SQL
                    // time column.
                    if (data_table.Columns.Contains("RequiredTime") && !(row["RequiredTime"] == System.DBNull.Value))
                        test_type.Required_time = (TimeSpan)row["RequiredTime"];
                    if (data_table.Columns.Contains("ButtonText") && !(row["ButtonText"] == System.DBNull.Value))
                        test_type.Button_text = row["ButtonText"].ToString();
                    if (data_table.Columns.Contains("ButtonImagePath") && !(row["ButtonImagePath"] == System.DBNull.Value))
                        test_type.Button_image_path = row["ButtonImagePath"].ToString();
                    if (data_table.Columns.Contains("TestMessage") && !(row["TestMessage"] == System.DBNull.Value))
                        test_type.Test_message = row["TestMessage"].ToString();
                    if (data_table.Columns.Contains("TestImagePath") && !(row["TestImagePath"] == System.DBNull.Value))
                        test_type.Test_image_path = row["TestImagePath"].ToString();
                    if (data_table.Columns.Contains("IsTest") && !(row["IsTest"] == System.DBNull.Value))
                        test_type.Show_in_tests = (bool)row["IsTest"];
                    if (data_table.Columns.Contains("IsCalibration") && !(row["IsCalibration"] == System.DBNull.Value))
                        test_type.Show_in_calibrations = (bool)row["IsCalibration"];
                    if (data_table.Columns.Contains("IsBITTests") && !(row["IsBITTests"] == System.DBNull.Value))
                        test_type.Show_in_bit_test = (bool)row["IsBITTests"];
                    if (data_table.Columns.Contains("IsBITCalibration") && !(row["IsBITCalibration"] == System.DBNull.Value))
                        test_type.Show_in_bit_calibration = (bool)row["IsBITCalibration"];
                    if (data_table.Columns.Contains("IndicationID") && !(row["IndicationID"] == System.DBNull.Value))
                        test_type.Indication_id = (int)row["IndicationID"];
                    if (data_table.Columns.Contains("TestDescription") && !(row["TestDescription"] == System.DBNull.Value))
                        test_type.Test_description = row["TestDescription"].ToString();
                    if (data_table.Columns.Contains("WhenToRun") && !(row["WhenToRun"] == System.DBNull.Value))
                        test_type.When_to_run = row["WhenToRun"].ToString();
                    if (data_table.Columns.Contains("SoftwareReleaseID") && !(row["SoftwareReleaseID"] == System.DBNull.Value))
                        test_type.Robot_info.Software_release_id = (int)row["SoftwareReleaseID"];
                    // SoftwareTestID goes through its text and int.Parse, so any column type whose
                    // text is a whole number is accepted, unlike the direct casts around it.
                    // Non-numeric text throws FormatException.
                    if (data_table.Columns.Contains("SoftwareTestID") && !(row["SoftwareTestID"] == System.DBNull.Value))
                        test_type.Robot_info.Software_test_id = int.Parse(row["SoftwareTestID"].ToString());
                    if (data_table.Columns.Contains("MainboardID") && !(row["MainboardID"] == System.DBNull.Value))
                        test_type.Robot_info.Mainboard_version = (int)row["MainboardID"];
                    if (data_table.Columns.Contains("APIVersionID") && !(row["APIVersionID"] == System.DBNull.Value))
                        test_type.Robot_info.Api_version = (int)row["APIVersionID"];
                    if (data_table.Columns.Contains("UpdateERPResults") && !(row["UpdateERPResults"] == System.DBNull.Value))
                        test_type.Update_ERP = (bool)row["UpdateERPResults"];
                    if (data_table.Columns.Contains("SaveToDB") && !(row["SaveToDB"] == System.DBNull.Value))
                        test_type.Save_to_db = (bool)row["SaveToDB"];
                    if (data_table.Columns.Contains("SaveToFile") && !(row["SaveToFile"] == System.DBNull.Value))
                        test_type.Save_to_file = (bool)row["SaveToFile"];

                    // Client_test_type_table must already be filled by
                    // Insert_client_test_type_table_to_list. The filter keeps only rules for this
                    // program's own Client_type and this test, so every rule in client_test has
                    // the same Client_id.
                    var client_test = GlobalVariables.Client_test_type_table.FindAll(client => client.Client_id == Client_type && test_type.Test_id == client.Test_id);
                    
                    // Every test goes into All_clients_test_list whatever its rules say. The same
                    // Test object may also go into Test_list, so a change made through either list
                    // is visible through both.
                    GlobalVariables.All_clients_test_list.Add(test_type);
                    
                    //If the test is in the table.
                    if (client_test.Count > 0)
                    {                       
                        // A test with no matching rule skips this block and stays only in
                        // All_clients_test_list. to_remove_test ends up describing the last rule
                        // seen. project_matched records whether any Robotests rule named the
                        // current Project_id.
                        bool to_remove_test = false;
                        bool project_matched = false;
                        //Update the visibility of the test for different projects.
                        foreach (var client in client_test)
                        {
                            // The flag is reset for each rule; a rule for the current project
                            // keeps the test whatever the row order.
                            to_remove_test = false;
                            // For Robotools, every rule keeps the test. Is_visible takes the Show
                            // value of the last rule. Project_id 1 to 4 turn on the release, beta,
                            // dev or debug flag respectively, so rules for projects 1 and 3 show
                            // the test on release and dev. Any other project id sets no flag.
                            if (client.Client_id == GlobalVariables.ClientType.Robotools)
                            {
                                test_type.Is_visible = client.Show;
                                switch (client.Project_id)
                                {
                                    case 1:
                                        test_type.Show_on_release_version = true;
                                        break;
                                    case 2:
                                        test_type.Show_on_beta_version = true;
                                        break;
                                    case 3:
                                        test_type.Show_on_dev_version = true;
                                        break;
                                    case 4:
                                        test_type.Show_on_debug_mode = true;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else if (client.Client_id == GlobalVariables.ClientType.Robotests)
                            {
                                test_type.Is_visible = client.Show;
                                // A mismatch marks the test for removal and a match marks it as
                                // matched. Is_visible again follows the last rule's Show value.
                                if (client.Project_id != Project_id)
                                    to_remove_test = true;
                                else
                                    project_matched = true;
                            }
                        }

                        // The test is kept when any Robotests rule matches. With Project_id 7,
                        // rules for projects 5 then 7 end with to_remove_test false and
                        // project_matched true, so the test is added. Rules for 5 then 9 leave
                        // to_remove_test true and project_matched false, so it is not. For a
                        // client type that is neither Robotools nor Robotests, no branch runs and
                        // the test is added.
                        if(!to_remove_test || project_matched)
                            GlobalVariables.Test_list.Add(test_type);
                    }
                }
            }
            catch (Exception e)
            {
                // One bad cell ends the whole load: the user is notified, Network_connection is
                // set to false and the error is logged. Rows already read stay in both lists.
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(e, "Insert_tests_type_table_to_list", 8706, "Insert Test type table");
            }
        }

        /// <summary>
        /// After getting the test_devices table from DB, I put all the devices in the test_list for later use.
        /// </summary>
        /// <param name="data_table"></param>
        public static void Insert_test_devices_table_to_list(System.Data.DataTable data_table)
        {
            try
            {
                //Get each device and add it to the test.
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    // Unlike the test reader, these columns are not checked for presence. A
                    // missing column throws and ends the load through the catch, while a DBNull
                    // cell just leaves the default.
                    var device = new GlobalVariables.TestDeviceType();
                    //Retrieve values from table
                    if (!(row["TestDeviceID"] == System.DBNull.Value))
                        device.Test_device_id = (int)row["TestDeviceID"];
                    if (!(row["TestID"] == System.DBNull.Value))
                        device.Test_id = (int)row["TestID"];
                    // A boxed cell can be cast straight to an enum only when its boxed type
                    // matches the enum's underlying type. Otherwise InvalidCastException is thrown
                    // and caught below.
                    if (!(row["ConnectionTypeID"] == System.DBNull.Value))
                        device.Connection_type = (GlobalVariables.ConnectionType)row["ConnectionTypeID"];
                    if (!(row["DeviceType"] == System.DBNull.Value))
                        device.Device_type = (GlobalVariables.DeviceType)row["DeviceType"];
                    if (!(row["RobotType"] == System.DBNull.Value))
                        device.Robot_type = (GlobalVariables.RobotType)row["RobotType"];
                    if (!(row["DeviceName"] == System.DBNull.Value))
                        device.Device_name = row["DeviceName"].ToString();
                    // Spaces are removed, so "COM 3" is stored as "COM3".
                    if (!(row["DefaultCOM"] == System.DBNull.Value))
                        device.Default_com = row["DefaultCOM"].ToString().Replace(" ", "");

                    // Tests must already be loaded. The device is attached to the first test in
                    // Test_list whose Test_id equals its TestID.
                    var test = GlobalVariables.Test_list.Find(item => item.Test_id == device.Test_id);

                    //If the client is Robotests, but the test does not exist, I want to find the test in the list of all the tests.
                    if (test == null && Client_type == GlobalVariables.ClientType.Robotests)
                    {
                        // A Robotests client also accepts tests it filtered out of Test_list.
                        // Because both lists share the Test objects, the device lands on the same
                        // instance either way.
                        test = GlobalVariables.All_clients_test_list.Find(item => item.Test_id == device.Test_id);
                    }

                    // A device whose test is found in neither list is not attached anywhere and is
                    // dropped.
                    if (test != null)
                        test.Devices.Add(device);
                }
            }
            catch (Exception e)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(e, "Insert_test_devices_table_to_list", 8755, "Insert Test devices table");
            }
        }

        /// <summary>
        /// After getting the Test_commands table from DB, I put all the commands in the Test_list for later use.
        /// </summary>
        /// <param name="data_table"></param>
        public static void Insert_test_commands_table_to_list(System.Data.DataTable data_table)
        {
            try
            {
                //This is for the dictionary user message to spread a "KeyValuePair" not as a dictionary string
                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                // One settings object, with no indentation and the DictionaryAsArrayResolver
                // contract resolver, is built once and reused for the InternalBitCommand JSON of
                // every row.
                settings.Formatting = Newtonsoft.Json.Formatting.None;
                settings.ContractResolver = new GlobalVariables.DictionaryAsArrayResolver();
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    var command = new GlobalVariables.TestCommand();
                    //Retrieve values from table
                    if (data_table.Columns.Contains("TestID") && !(row["TestID"] == System.DBNull.Value))
                        command.Test_id = (int)row["TestID"];

                    // The test is looked up before the other columns are read, so rows for unknown
                    // tests are skipped by the continue below. Tests and their devices must
                    // already be loaded.
                    var test = GlobalVariables.Test_list.Find(item => item.Test_id == command.Test_id);
                    //If the client is Robotests, but the test does not exist, I want to find the test in the list of all the tests.
                    if (test == null && Client_type == GlobalVariables.ClientType.Robotests)
                    {
                        test = GlobalVariables.All_clients_test_list.Find(item => item.Test_id == command.Test_id);
                    }

                    if (test == null)
                    {
                        continue;
                    }


                    // (int)(long) first unboxes the cell as a 64-bit value and then narrows it.
                    // The cell must be a long, as from a bigint column; an int cell throws
                    // InvalidCastException.
                    if (data_table.Columns.Contains("TestCommandID") && !(row["TestCommandID"] == System.DBNull.Value))
                        command.Test_command_id = (int)(long)row["TestCommandID"];
                    if (data_table.Columns.Contains("CommandID") && !(row["CommandID"] == System.DBNull.Value))
                        command.Command_id = (int)row["CommandID"];
                    if (data_table.Columns.Contains("LoopID") && !(row["LoopID"] == System.DBNull.Value))
                        command.Loop_id = (int)row["LoopID"];
                    if (data_table.Columns.Contains("CommandFunctionID") && !(row["CommandFunctionID"] == System.DBNull.Value))
                        command.Command_function = (GlobalVariables.CommandFunctions)row["CommandFunctionID"];
                    if (data_table.Columns.Contains("CommandName") && !(row["CommandName"] == System.DBNull.Value))
                        command.Command_name = row["CommandName"].ToString();
                    if (data_table.Columns.Contains("APIMessageID") && !(row["APIMessageID"] == System.DBNull.Value))
                        command.Api_message_id = (int)row["APIMessageID"];
                    if (data_table.Columns.Contains("APIMessageType") && !(row["APIMessageType"] == System.DBNull.Value))
                        command.Api_message_type = (int)row["APIMessageType"];
                    // TryParse sets 0 and does not throw when the text is not a number from 0 to
                    // 255. For example, "300" gives 0.
                    if (data_table.Columns.Contains("SubAPIMessageType") && !(row["SubAPIMessageType"] == System.DBNull.Value))
                        byte.TryParse(row["SubAPIMessageType"].ToString(), out command.Sub_api_message_type);
                    if (data_table.Columns.Contains("WaitForResult") && !(row["WaitForResult"] == System.DBNull.Value))
                        command.Wait_for_result = (bool)row["WaitForResult"];
                    if (data_table.Columns.Contains("CommandParameters") && !(row["CommandParameters"] == System.DBNull.Value))
                        command.Parameters = row["CommandParameters"].ToString();
                    if (data_table.Columns.Contains("UserMessage") && !(row["UserMessage"] == System.DBNull.Value))
                        command.User_message = row["UserMessage"].ToString();
                    if (data_table.Columns.Contains("ImagePath") && !(row["ImagePath"] == System.DBNull.Value))
                        command.Image_path = row["ImagePath"].ToString();
                    if (data_table.Columns.Contains("PassNextCommand") && !(row["PassNextCommand"] == System.DBNull.Value))
                        command.Pass_next_command = (int)row["PassNextCommand"];
                    // PassNextCommand is read as an int, but FailNextCommand is kept as text.
                    if (data_table.Columns.Contains("FailNextCommand") && !(row["FailNextCommand"] == System.DBNull.Value))
                        command.Fail_next_command = row["FailNextCommand"].ToString();
                    if (data_table.Columns.Contains("PassUserMessage") && !(row["PassUserMessage"] == System.DBNull.Value))
                        command.Pass_user_message = row["PassUserMessage"].ToString();
                    if (data_table.Columns.Contains("PassImagePath") && !(row["PassImagePath"] == System.DBNull.Value))
                        command.Pass_Image_Path = row["PassImagePath"].ToString();
                    if (data_table.Columns.Contains("FailUserMessage") && !(row["FailUserMessage"] == System.DBNull.Value))
                        command.Fail_user_message = row["FailUserMessage"].ToString();
                    if (data_table.Columns.Contains("FailImagePath") && !(row["FailImagePath"] == System.DBNull.Value))
                        command.Fail_Image_Path = row["FailImagePath"].ToString();
                    // Enum.TryParse matches the cell text against the enum names or numeric values
                    // of the target field. On failure it sets the enum's default and does not
                    // throw.
                    if (data_table.Columns.Contains("OkButtonText") && !(row["OkButtonText"] == System.DBNull.Value))
                        Enum.TryParse(row["OkButtonText"].ToString(), out command.Ok_button_text);
                    if (data_table.Columns.Contains("CancelButtonText") && !(row["CancelButtonText"] == System.DBNull.Value))
                        Enum.TryParse(row["CancelButtonText"].ToString(), out command.Cancel_button_text);
                    if (data_table.Columns.Contains("InternalCommandID") && !(row["InternalCommandID"] == System.DBNull.Value))
                        command.Internal_command_id = (int)row["InternalCommandID"];
                    if (data_table.Columns.Contains("InternalTestID") && !(row["InternalTestID"] == System.DBNull.Value))
                        command.Internal_test_id = (int)row["InternalTestID"];
                    if (data_table.Columns.Contains("MaxCommunicationRetry") && !(row["MaxCommunicationRetry"] == System.DBNull.Value))
                        command.Max_communication_retry = (int)row["MaxCommunicationRetry"];
                    if (data_table.Columns.Contains("CommandDelay") && !(row["CommandDelay"] == System.DBNull.Value))
                        command.Delay = (int)row["CommandDelay"];
                    if (data_table.Columns.Contains("IsCancelButtonStopTest") && !(row["IsCancelButtonStopTest"] == System.DBNull.Value))
                        command.Is_cancel_button_stop_test = (bool)row["IsCancelButtonStopTest"];
                    if (data_table.Columns.Contains("InternalBitCommand") && !(row["InternalBitCommand"] == System.DBNull.Value))
                    {
                        // The column holds a JSON array of BITUserMessage objects, read with the
                        // shared settings. Malformed JSON throws and ends the whole load.
                        command.internal_bit_command = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GlobalVariables.BITUserMessage>>(row["InternalBitCommand"].ToString(), settings);
                    }

                    //Add device to the command
                    if (data_table.Columns.Contains("TestDeviceID") && !(row["TestDeviceID"] == System.DBNull.Value))
                    {
                        // The device is linked only when the test has devices, so devices must be
                        // loaded before commands. Otherwise Device_id, Device_type and Device_name
                        // keep their defaults.
                        if (test.Devices != null && test.Devices.Count != 0)
                        {
                            command.Device_id = (int)row["TestDeviceID"];
                            // Device_type holds the whole device found by id. If the test has
                            // devices but none with this TestDeviceID, Find returns null. Reading
                            // Device_name on the next line then throws and ends the load through
                            // the catch.
                            command.Device_type = test.Devices.Find(device => device.Test_device_id == command.Device_id);
                            command.Device_name = command.Device_type.Device_name;
                        }
                    }
                    // Commands are appended in row order, so the order of the rows becomes the
                    // order of Test_commands.
                    test.Test_commands.Add(command);
                }
            }
            catch (Exception e)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(e, "Insert_test_commands_table_to_list", 8891, "Insert Test commands table");
            }
        }

        /// <summary>
        /// After getting the test_command_param table from DB, I put all the params in the Test_list for later use.
        /// </summary>
        /// <param name="data_table"></param>
        public static void Insert_test_command_param_table_to_list(System.Data.DataTable data_table)
        {
            try
            {
                // Replaced on each call. Every row read is added to this global list, including
                // rows whose test is not found.
                GlobalVariables.Test_command_param_list = new List<GlobalVariables.TestCommandParam>();
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    var test_command_param = new GlobalVariables.TestCommandParam();
                    //Retrieve values from table
                    if (!(row["TestCommandParamsID"] == System.DBNull.Value))
                        test_command_param.TestCommandParamID = (int)(long)row["TestCommandParamsID"];
                    if (!(row["TestID"] == System.DBNull.Value))
                        test_command_param.Test_id = (int)row["TestID"];
                    if (!(row["CommandID"] == System.DBNull.Value))
                        test_command_param.Command_id = (int)row["CommandID"];
                    var test = GlobalVariables.Test_list.Find(item => item.Test_id == test_command_param.Test_id);
                    // The param is added before the test check. Rows for unknown tests therefore
                    // stay in the list holding only their ids. For known tests, the fields set
                    // below land in the same object already in the list.
                    GlobalVariables.Test_command_param_list.Add(test_command_param);

                    //If the client is Robotests, but the test does not exist, I want to find the test in the list of all the tests.
                    if (test == null && Client_type == GlobalVariables.ClientType.Robotests)
                    {
                        test = GlobalVariables.All_clients_test_list.Find(item => item.Test_id == test_command_param.Test_id);
                    }

                    if (test == null)
                    {
                        continue;
                    }

                    // Every column read here must exist, except InputMask and MaxRetry, which are
                    // checked with Columns.Contains. A missing column throws and ends the load.
                    if (!(row["LoopID"] == System.DBNull.Value))
                        test_command_param.Loop_id = (int)row["LoopID"];
                    if (!(row["ParamIndex"] == System.DBNull.Value))
                        test_command_param.Result_index = (int)row["ParamIndex"];
                    if (!(row["ParamName"] == System.DBNull.Value))
                        test_command_param.Result_name = row["ParamName"].ToString();
                    if (!(row["MinExpectedValue"] == System.DBNull.Value))
                        test_command_param.Min_expected_value = (int)row["MinExpectedValue"];
                    if (!(row["MaxExpectedValue"] == System.DBNull.Value))
                        test_command_param.Max_expected_value = (int)row["MaxExpectedValue"];
                    if (!(row["AnalizeFunction"] == System.DBNull.Value))
                        test_command_param.Analize_function = (GlobalVariables.ResultAnalizeFunction)row["AnalizeFunction"];
                    if (!(row["SamplingTime"] == System.DBNull.Value))
                        test_command_param.Sampling_time = (int)row["SamplingTime"];
                    if (!(row["SamplingNumber"] == System.DBNull.Value))
                        test_command_param.Sampling_number = (int)row["SamplingNumber"];
                    if (!(row["SamplingDelay"] == System.DBNull.Value))
                        test_command_param.Sampling_delay = (int)row["SamplingDelay"];
                    if (!(row["SamplingTimeout"] == System.DBNull.Value))
                        test_command_param.Sampling_timeout = (int)row["SamplingTimeout"];
                    if (!(row["RequiredValueMin"] == System.DBNull.Value))
                        test_command_param.Required_value_min = (int)row["RequiredValueMin"];
                    if (!(row["RequiredValueMax"] == System.DBNull.Value))
                        test_command_param.Required_value_max = (int)row["RequiredValueMax"];
                    // A present ExpectedValues cell is parsed into a list of ints and switches the
                    // param to Equal_to_value checking. Otherwise Result_function keeps its
                    // default.
                    if (row["ExpectedValues"] != System.DBNull.Value && !(row["ExpectedValues"] == string.Empty))
                    {
                        test_command_param.Expected_values = GlobalFunctions.Convert_db_string_format_to_List_int(row["ExpectedValues"].ToString());
                        test_command_param.Result_function = GlobalVariables.TestResultFunctions.Equal_to_value;
                    }
                    if (data_table.Columns.Contains("InputMask") && !(row["InputMask"] == System.DBNull.Value))
                        test_command_param.Input_mask = row["InputMask"].ToString();
                    if (data_table.Columns.Contains("MaxRetry") && !(row["MaxRetry"] == System.DBNull.Value))
                        test_command_param.Max_retry = (int)row["MaxRetry"];

                    //Find the specific command from list and add the params to it.
                    test.Test_commands.Find(command => command.Command_id == test_command_param.Command_id && command.Loop_id == test_command_param.Loop_id).Test_param_list.Add(test_command_param);
                }
            }
            catch (Exception e)
            {
                // Besides bad cells, a param whose CommandID and LoopID match no command of its
                // test also ends up here, because Find returns null and Test_param_list throws.
                // Commands must be loaded first. For example, a param for command 12 in loop 2
                // attaches only to the command with Command_id 12 and Loop_id 2, not to command 12
                // in loop 1.
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(e, "Insert_test_command_param_table_to_list", 8987, "Insert Test results table");
            }
        }

        /// <summary>
        /// After getting the tool_id from DB, I put the bit in the BIT_table for later use.
        /// </summary>
        /// <param name="data_table"></param>
        public static void Insert_bit_table_to_list(System.Data.DataTable data_table)
        {
            try
            {
                // Replaced on each call. Rows are not matched to tests; each row simply becomes
                // one BIT entry.
                GlobalVariables.BIT_table = new List<GlobalVariables.BIT>();                

                //This is for the dictionary user message to spread a "KeyValuePair" not as a dictionary string
                Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
                settings.Formatting = Newtonsoft.Json.Formatting.None;
                // The same compact settings and DictionaryAsArrayResolver are used for every JSON
                // column of every row.
                settings.ContractResolver = new GlobalVariables.DictionaryAsArrayResolver();
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    // BITID must be a 64-bit cell, since it is unboxed as long before being
                    // narrowed to int. None of these columns is checked with Columns.Contains, so
                    // every one must exist.
                    var bit = new GlobalVariables.BIT();
                    //Retrieve values from table
                    if (!(row["BITID"] == System.DBNull.Value))
                        bit.Bit_id = (int)(long)row["BITID"];
                    if (!(row["RobotType"] == System.DBNull.Value))
                        bit.Robot_type = (GlobalVariables.RobotType)row["RobotType"];
                    if (!(row["RobotConfiguration"] == System.DBNull.Value))
                        bit.Robot_configuration = GlobalFunctions.Convert_db_string_format_to_List_int(row["RobotConfiguration"].ToString());
                    if (!(row["BITNumber"] == System.DBNull.Value))
                        bit.Bit_number = (int)row["BITNumber"];
                    if (!(row["BITType"] == System.DBNull.Value))
                        bit.Bit_type = (GlobalVariables.BITType)row["BITType"];
                    if (!(row["TestName"] == System.DBNull.Value))
                        bit.Bit_name = row["TestName"].ToString();
                    if (!(row["InputParameters"] == System.DBNull.Value))
                    {
                        bit.Input_parameters = Newtonsoft.Json.JsonConvert.DeserializeObject < List<GlobalVariables.NameValue>>(row["InputParameters"].ToString(), settings);
                        // Both fields refer to the same list object, not a copy. Adding, removing
                        // or replacing items through one is seen through the other until either
                        // field is reassigned.
                        bit.Actual_input_parameters = bit.Input_parameters;
                    }
                    if (!(row["OutputParameters"] == System.DBNull.Value))
                    {
                        var results = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(row["OutputParameters"].ToString(), settings);
                        // OutputParameters is a JSON array of names, and each name becomes a
                        // NameValue with value 0. For example, ["Speed","Load"] gives two entries,
                        // both at 0.
                        bit.Output_parameters = results.Select(name => new GlobalVariables.NameValue(name, 0)).ToList();
                    }
                    if (!(row["ErrorMessages"] == System.DBNull.Value))
                        bit.Error_messages = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GlobalVariables.IDMessage>>(row["ErrorMessages"].ToString(), settings);
                    if (!(row["UserMessages"] == System.DBNull.Value))
                        bit.User_messages = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GlobalVariables.BITUserMessage>>(row["UserMessages"].ToString(), settings);
                    if (!(row["SoftwareReleaseID"] == System.DBNull.Value))
                        bit.Software_release_id = (int)row["SoftwareReleaseID"];
                    if (!(row["SoftwareTestID"] == System.DBNull.Value))
                        bit.Software_test_id = (int)row["SoftwareTestID"];
                    if (!(row["MainboardID"] == System.DBNull.Value))
                        bit.Mainboard_id = (int)row["MainboardID"];
                    if (!(row["APIVersionID"] == System.DBNull.Value))
                        bit.Api_version_id = (int)row["APIVersionID"];
                    // This cell is cast with (string), so the column must hold text. The other
                    // JSON columns go through ToString() instead.
                    if (!(row["BITResultsDefinition"] == System.DBNull.Value))
                        bit.BIT_results_definition = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GlobalVariables.BITResultsDefinition>>((string)row["BITResultsDefinition"], settings);

                    // Entries are added in row order, including those whose JSON columns were
                    // DBNull and left empty.
                    GlobalVariables.BIT_table.Add(bit);

                }
            }
            catch (Exception e)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(e, "Insert_bit_table_to_list", 9065, "Insert Bit table");
            }
        }

        /// <summary>
        /// After getting the client_test_type table from DB, I put it in the Client_test_type_table for later use.
        /// </summary>
        /// <param name="data_table"></param>
        public static void Insert_client_test_type_table_to_list(System.Data.DataTable data_table)
        {
            // Replaced before the try. Insert_tests_type_table_to_list filters this list, so this
            // method must run first.
            GlobalVariables.Client_test_type_table = new List<GlobalVariables.ClientTestType>();
            try
            {
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    var test_type = new GlobalVariables.ClientTestType();

                    //Retrieve values from table
                    if (data_table.Columns.Contains("ClientID") && !(row["ClientID"] == System.DBNull.Value))
                        test_type.Client_id = (GlobalVariables.ClientType)(int)row["ClientID"];
                    if (data_table.Columns.Contains("ProjectID") && !(row["ProjectID"] == System.DBNull.Value))
                        test_type.Project_id = (int)row["ProjectID"];
                    if (data_table.Columns.Contains("TestID") && !(row["TestID"] == System.DBNull.Value))
                        test_type.Test_id = (int)row["TestID"];
                    if (data_table.Columns.Contains("Show") && !(row["Show"] == System.DBNull.Value))
                        test_type.Show = (bool)row["Show"];
                    // Failures are swallowed by the empty catch below: no notice, no log, and
                    // Network_connection is left untouched. The list keeps the rows read before
                    // the error.
                    GlobalVariables.Client_test_type_table.Add(test_type);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// After getting the model_table table from DB, I put it in the Robot_models_table for later use.
        /// </summary>
        /// <param name="data_table"></param>
        public static void Insert_model_table_to_list(System.Data.DataTable data_table)
        {
            // Replaced before the try. These column names contain spaces, and every one must exist
            // because none is checked with Columns.Contains.
            GlobalVariables.Robot_models_table = new List<GlobalVariables.RobotModel>();
            try
            {
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    var model = new GlobalVariables.RobotModel();
                    if (!(row["product family id"] == System.DBNull.Value))
                        model.robot_type = (int)row["product family id"];
                    if (!(row["model id"] == System.DBNull.Value))
                        model.model_id = (int)row["model id"];
                    if (!(row["model name"] == System.DBNull.Value))
                        model.model_name = row["model name"].ToString();
                    if (!(row["product line name"] == System.DBNull.Value))
                        model.product_line_name = row["product line name"].ToString();

                    // Models are added in row order. Each field left at its default was DBNull in
                    // the row.
                    GlobalVariables.Robot_models_table.Add(model);
                }
            }
            catch (Exception e)
            {
                // This reader reports through Show_user_message instead of Send_notifications,
                // then clears Network_connection and logs the error like the others.
                Show_user_message("SQL DATA", "There is a problem with SQL data.", null);
                Network_connection = false;
                Catch_exception(e, "Insert_model_table_to_list", 9130, "Insert model table");
            }
        }

        #endregion SQL Functions
    }
}
