/*
 * Runs the static Manager's long-lived background worker. It waits until the client is up, then
 * does one-time startup work: it publishes the debug window settings, checks the network, loads
 * the language, checks for new files and versions, checks local files, prunes log folders and may
 * reset local SQL Express data. It then loops forever. Each pass picks the first enum state whose
 * criteria pass and does one unit of work for it, usually taking the head item off a shared static
 * queue. The Finish state resets the pause event, so later passes block until another caller sets
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Input;

using Google.Protobuf;
using log4net.Appender;
using Newtonsoft.Json;
using Prism.Events;

using Server.API;
using Server.Events;

using SW_Version_Programmer;
using System.Configuration;
using System.Media;
using System.Xml.Linq;
using CsvHelper;
using System.Data.OleDb;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Controls;
using System.Security.Cryptography;

namespace Server
{
    public static partial class Manager
    {        
        #region Background thread - Check for update's, Update test program's
             
        /// <summary>
        /// Because it is async void, callers get no task to await or observe. The method never
        /// returns normally, since the loop below has no exit.
        /// </summary>
        private static async void Background_tasks_handler()
        {
            try
            {
                // Blocks with no timeout until Client_up_pause_event is signaled, so none of the
                // startup steps run before the client reports it is up.
                Client_up_pause_event.WaitOne(Timeout.Infinite);
                Logger.Log.InfoFormat("Client Up, Project type - {0}", Client_type);

                Publish(new DebugWindowConfigurationEvent(Debug_show_params_window, Debug_show_raw_data_window, 
                    Debug_show_selection_window, Debug_show_graph_window, Enable_excel_file, Debug_auto_start_enable,
                    Robot_sleep_mode_enable), false);

                bool connection_state;

                // The awaited result is kept only to decide whether the version check below runs;
                // the file download check runs either way.
                connection_state = await Check_network_connection();

                Get_selected_language(GlobalVariables.Selected_language);
                Thread.Sleep(300);

                Check_for_new_files_to_download(Client_type);

                if (connection_state)
                    Check_for_new_version(Client_type);

                Check_for_local_files();

                Delete_old_log_file(Application_local_folder_path + @"Temp\", 1);
                Delete_old_log_file(GlobalVariables.ROBOTOOLS_LOCAL_FOLDER + @"Logs\", 7);

                // Reached only when every startup step above finished without throwing; after an
                // exception this retry limit is not set here.
                Backgrownd_thread_state_max_retry = 10;

            }
            catch (Exception ex)
            {
                // A startup failure is logged with its code, and execution still continues to the
                // SQL Express step and the main loop.
                Catch_exception(ex, "Background_tasks_handler", 3012, "");
            }

            // This step sits outside the try, and it runs only for Robotools clients using SQL
            // Express when Database_api is not already Express and a LocalDB path is found.
            // CreateLocalDBFiles runs only when Remove_SQLExpress_changed_tables returns false.
            if (Client_type == GlobalVariables.ClientType.Robotools && GlobalVariables.IsWorkingWithSQLExpress &&
                !Database_api.Is_sql_express && DirectoryHelper.GetSQLLocalDBPath() != null)
            {
                // Copy ALL sql file to express only if the sql password has changed
                if (!Remove_SQLExpress_changed_tables())
                    CreateLocalDBFiles();
            }

            // Start is both the current and the previous state, so if Start is the first state
            // chosen, no state change is logged for it.
            Background_thread_state = GlobalVariables.BackgroundThreadState.Start;          
            var previous_backgound_thread_state = GlobalVariables.BackgroundThreadState.Start;

            #region Loop start

            while (true)
            {
                try
                {                   
                    // Every pass blocks here while the pause event is unsignaled. The Finish case
                    // resets it, which parks the loop at this line.
                    Robot_background_thread_pause_event.WaitOne(Timeout.Infinite);

                    // Go through states in order and select the first state that has meet all of the criteria
                    foreach (GlobalVariables.BackgroundThreadState background_thread_state in Enum.GetValues(typeof(GlobalVariables.BackgroundThreadState)))
                    {
                        // Enum.GetValues returns the values sorted by their numeric value, so that
                        // order sets the priority. If no state is valid, Background_thread_state
                        // keeps its last value and that case runs again.
                        if (Backgrownd_thread_state_is_vaild(background_thread_state))
                        {
                            Background_thread_state = background_thread_state;
                            break; // Chane the state only on the first valid state found.
                        }
                    }

                    // Only log the state changes.
                    if (previous_backgound_thread_state != Background_thread_state)
                    {
                        Logger.Log.InfoFormat("Background Thread State - {0}", Background_thread_state.ToString());
                    }

                    previous_backgound_thread_state = Background_thread_state;

                    switch (Background_thread_state)
                    {
                        #region BackgroundThreadState.SearchRobotConfiguration
                        case GlobalVariables.BackgroundThreadState.Search_robot_configuration:

                            // The result is stored on Robot_info. Each failed search logs the
                            // robot type and mainboard version.
                            Robot_info.Robot_configuration_recived = Find_robot_configuration();

                            if (!Robot_info.Robot_configuration_recived)
                            {
                                Logger.Log.InfoFormat("Search Robot Configuration Robot_type - {0}, Mainboard version - {1}", Robot_info.Robot_type.ToString(), Robot_info.Mainboard_version);
                            }                          

                            break;
                        #endregion

                        #region BackgroundThreadState.Get_settings
                        case GlobalVariables.BackgroundThreadState.Get_settings:

                            Get_robot_settings(200, LONG_TIME_FOR_ROBOT_RESPONSE);

                            // The debug bitmap is published as an EEPROM parameter response. Its
                            // id is the index that Get_index_of_enum_value finds for that name in
                            // the EepromParameterId enum.
                            Publish(new EepromParameterResponseEvent((short)Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP"), (int)Get_debug_bitmap(), "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP"), false);

                            break;
                        #endregion
                                                                    
                        #region BackgroundThreadState.Renew_network_connection
                        case GlobalVariables.BackgroundThreadState.Renew_network_connection:

                            Logger.Log.InfoFormat("Renew Network Connection - network state - {0}, communication retry - {1}", Network_connection, Renew_communication_retry);
                            Check_network_connection();
                            // The retry counter goes up on every pass through this state, whatever
                            // the connection check finds, and the 3-second sleep spaces out the
                            // retries.
                            Renew_communication_retry++;
                            Thread.Sleep(3000);

                            break;
                        #endregion

                        #region BackgroundThreadState.Insert_new_traslations
                        case GlobalVariables.BackgroundThreadState.Insert_new_traslations:

                            // Only the head key is handled per pass: Is_update chooses between
                            // updating the translation database and inserting a new entry. If
                            // either call throws, the removal below is skipped and the same key
                            // stays at the head.
                            if (GlobalVariables.New_translation_keys.First().Is_update)
                                Update_traslation_data_base(GlobalVariables.New_translation_keys.First());
                            else
                                Insert_new_traslations(GlobalVariables.New_translation_keys.First());

                            GlobalVariables.New_translation_keys.Remove(GlobalVariables.New_translation_keys.First());

                            break;
                        #endregion

                        #region BackgroundThreadState.Download_files_from_ftp_server
                        case GlobalVariables.BackgroundThreadState.Download_files_from_ftp_server:

                            try
                            {
                                // Publishes progress with the count of files still queued,
                                // including the one about to download.
                                Publish(new ServerPropertiesEvent(GlobalVariables.Test_list, GlobalVariables.Software_version_table, null, null, Work_offline, true, Remote_server_files_to_download.Count, null, false, GlobalVariables.All_clients_test_list), false);

                                // Remove the file if it exists
                                if (File.Exists(Remote_server_files_to_download.First().Value))
                                {
                                    File.Delete(Remote_server_files_to_download.First().Value);
                                }
                                // The head entry's key is the download source and its value is the
                                // local destination path; any existing file there was deleted just
                                // above.
                                await File_download_http(Remote_server_files_to_download.First().Key, Remote_server_files_to_download.First().Value);
                                // The entry leaves the queue only after the download completes. If
                                // it throws, the entry stays queued and a failure event is
                                // published.
                                Remote_server_files_to_download.Remove(Remote_server_files_to_download.First().Key);
                            }
                            catch (Exception ex)
                            {
                                Publish(new ServerPropertiesEvent(GlobalVariables.Test_list, GlobalVariables.Software_version_table, "HTTP files download Failed", Network_connection, Work_offline, null, null, null, false, GlobalVariables.All_clients_test_list), false);

                                Catch_exception(ex, "Background_tasks_handler", 3115, "");
                            }

                            break;
                        #endregion

                        #region BackgroundThreadState.Update_remote_sql_data
                        case GlobalVariables.BackgroundThreadState.Update_remote_sql_data:

                            // Unsignals Close_app_auto_reset_event while database work is in
                            // progress; only the Finish case sets it again.
                            Close_app_auto_reset_event.Reset();

                            Server.API.DatabaseAPI local_express_db = null;

                            // Without both SQL Express mode and a remote SQL connection, this pass
                            // does nothing.
                            if (GlobalVariables.IsWorkingWithSQLExpress && Remote_sql_server_connection)
                            {
                                local_express_db = new SqlAPI(true)
                                {
                                    Database_initial_catalog = GlobalVariables.SQL_SERVER_EXPRESS_INITIAL
                                };
                                Get_local_tables_to_upload(local_express_db);
                                Upload_Local_Tables_To_Remote_DB();
                            }
                            
                            break;
                        #endregion    

                        #region BackgroundThreadState.Update_loacl_db
                        case GlobalVariables.BackgroundThreadState.Update_loacl_db:

                            Close_app_auto_reset_event.Reset();

                            if (GlobalVariables.IsWorkingWithSQLExpress)
                            {
                                // In SQL Express mode the whole backup is handed to
                                // Backup_To_SQL_Express, and the Access path below is skipped,
                                // leaving Remote_sql_server_tables_to_backup untouched here.
                                Backup_To_SQL_Express();

                                break;
                            }

                            // Otherwise only the head table of Remote_sql_server_tables_to_backup
                            // is handled, against the local Access database at
                            // LOCAL_ROBOTOOLS_SQL_SERVER_PATH.
                            Server.API.DatabaseAPI local_db = new AccessOleDbAPI()
                            {
                                Database_path = GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH,
                                Database_initial_catalog = Remote_sql_server_tables_to_backup.First().Database_initial_catalog,
                                Database_username = GlobalVariables.FTP_ROBOTOOLS_CLIENT_USERNAME,
                                Database_password = GlobalVariables.FTP_ROBOTOOLS_CLIENT_PASSWORD
                            };
                            
                            DateTime local_db_last_accessed = local_db.Get_last_updated_date_time(Remote_sql_server_tables_to_backup.First().Table_name, DataBaseItemType.NONE);
                                                 
                            // Copies only when the local table is older than the remote
                            // Last_modify. For example, local 10:00 and remote 11:00 copies, while
                            // equal times skip the copy.
                            if (local_db_last_accessed < Remote_sql_server_tables_to_backup.First().Last_modify)
                            {
                                Logger.Log.InfoFormat("Local Db Test, Table name - {0}, local db last update - {1}, remote db last update - {2}",
                                    Remote_sql_server_tables_to_backup.First().Table_name,
                                    local_db_last_accessed.ToString(),
                                    Remote_sql_server_tables_to_backup.First().Last_modify);

                                Publish(new ServerPropertiesEvent(GlobalVariables.Test_list, GlobalVariables.Software_version_table, null, null, Work_offline, true, Remote_sql_server_tables_to_backup.Count, null, true, GlobalVariables.All_clients_test_list), false);

                                DataTable data_table = Remote_sql_server_tables_to_backup.First().Table;

                                // Save last updated time as column of this table
                                if (!data_table.Columns.Contains("last update date"))
                                    data_table.Columns.Add("last update date");
                                // data_table is the same object as the head item's Table, so every
                                // row here already has the column added above. Each row gets the
                                // current local time in dd/MM/yyyy HH:mm:ss form.
                                foreach (DataRow row in Remote_sql_server_tables_to_backup.First().Table.Rows)
                                {
                                    row["last update date"] = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                                }

                                local_db.Backup_sql_table_to_local_db(data_table, Remote_sql_server_tables_to_backup.First().Table_name, true);
                            }

                            // The table is dequeued whether or not it was copied; only an
                            // exception above leaves it at the head for a later pass.
                            Remote_sql_server_tables_to_backup.Remove(Remote_sql_server_tables_to_backup.First());

                            break;
                        #endregion

                        #region BackgroundThreadState.Download_ixviro_files
                        case GlobalVariables.BackgroundThreadState.Download_ixviro_files:

                            try
                            {
                                // Waits LONG_TIME_FOR_ROBOT_RESPONSE before extracting the zip
                                // from the application folder into the fixed target folder.
                                Thread.Sleep(LONG_TIME_FOR_ROBOT_RESPONSE);

                                Extract_zip_file(Application_local_folder_path + "IXVIRO Software Programmer.zip", @"C:\RenbeLio\");

                                // The flag is set only after extraction succeeds; on failure it
                                // keeps its earlier value, and the error is logged.
                                Ixviro_files_exist = true;
                                Logger.Log.InfoFormat("Check For IXVIRO Files , State - {0}", Ixviro_files_exist);
                            }
                            catch (Exception ex)
                            {
                                Logger.Log.ErrorFormat("Error on Check For IXVIRO Files State - {0} problem - {1} ", Ixviro_files_exist, ex.Message);
                            }

                            break;
                        #endregion

                        #region BackgroundThreadState.Save_debug_param
                        case GlobalVariables.BackgroundThreadState.Save_debug_param:
                            // Appends the head debug selection row to the Excel file, then
                            // dequeues it; a throw leaves it queued for the next pass.
                            Add_debug_row_to_excel(Debug_selection_data_to_save.First());
                            Debug_selection_data_to_save.Remove(Debug_selection_data_to_save.First());

                            break;
                        #endregion    

                        #region BackgroundThreadState.Build_api_message
                        case GlobalVariables.BackgroundThreadState.Build_api_message:

                            // Get_api_messges builds the message list that is published to
                            // subscribers.
                            Publish(new ApiMessageTypeEvent(Get_api_messges()), false);

                            break;
                        #endregion  
                        
                        #region BackgroundThreadState.Finish
                        case GlobalVariables.BackgroundThreadState.Finish:
                            // Finish signals the close-app event, publishes an idle status with an
                            // empty message and a zero count, and then resets the pause event.
                            Close_app_auto_reset_event.Set(); // Open close app state

                            Publish(new ServerPropertiesEvent(GlobalVariables.Test_list, GlobalVariables.Software_version_table, string.Empty, Network_connection, Work_offline, false, 0, null, false, GlobalVariables.All_clients_test_list), false);

                            Robot_background_thread_pause_event.Reset();

                            break;
                        #endregion

                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Errors are caught per pass, so a failure in one state is logged and the loop
                    // keeps running instead of ending the background thread.
                    Catch_exception(ex, "Background_tasks_handler", 3227, "Background Thread");
                }
            }
            #endregion
        }
        #endregion
    }
}
