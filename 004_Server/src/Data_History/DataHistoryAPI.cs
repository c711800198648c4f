using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Server.GlobalVariables;

namespace Server.Data_History
{
    /// <summary>
    /// Operation history of one unit (RS and RC robots). The reason and zone tables come from
    /// SW_DATA_GENERAL through the Manager's list loaders; the operations are the unit's rows of
    /// Operation_data_final_table_name, newest first, each kept as column name to value.
    /// </summary>
    public class DataHistoryAPI
    {
        public string Operation_data_final_table_name;
        public RobotType Robot_type;
        public string Robot_serial_number;
        public bool Timeout_expired;
        public List<NoDepartReason> Departure_disable_reasons = new List<NoDepartReason>();
        public List<EdgeNearWireEndReason> Near_wire_end_reasons = new List<EdgeNearWireEndReason>();
        public List<ZonesAreaType> Zones_area = new List<ZonesAreaType>();
        public List<Dictionary<string, object>> History_parameters = new List<Dictionary<string, object>>();

        private const int QUERY_TIMEOUT = 30;

        public DataHistoryAPI(string robot_serial_number) : this(robot_serial_number, RobotType.None, null) { }

        protected DataHistoryAPI(string robot_serial_number, RobotType robot_type, string operation_data_final_table_name)
        {
            Robot_serial_number = robot_serial_number;
            Robot_type = robot_type;
            Operation_data_final_table_name = operation_data_final_table_name;
        }

        /// <summary>
        /// Runs the query; a null table (the query timed out) sets Timeout_expired.
        /// </summary>
        private DataTable Get_table(string query, params object[] values)
        {
            DataTable data_table = Manager.Database_api.Send_query(query, QUERY_TIMEOUT, values);
            Timeout_expired |= data_table == null;
            return data_table;
        }

        /// <summary>
        /// Reasons of this robot type only.
        /// </summary>
        public void Get_departure_disable_reasons()
        {
            DataTable data_table = Get_table("SELECT * FROM [SW_DATA_GENERAL].[dbo].[Departure Disable Reasons]");
            if (data_table == null) return;
            Manager.Insert_robot_no_depart_reasons_table_to_list(data_table);
            Departure_disable_reasons = Robot_no_depart_reasons.FindAll(reason => reason.Robot_type == Robot_type);
        }

        public void Get_near_wire_end_reasons()
        {
            DataTable data_table = Get_table("SELECT * FROM [SW_DATA_GENERAL].[dbo].[Edge Near Wire End Reasons]");
            if (data_table == null) return;
            Manager.Insert_robot_edge_near_wire_end_reasons_table_to_list(data_table);
            Near_wire_end_reasons = Robot_edge_near_wire_end_reasons;
        }

        /// <summary>
        /// Fills GlobalVariables.Robot_stop_reasons, which the operation decoding looks up.
        /// </summary>
        public void Get_stop_reasons()
        {
            DataTable data_table = Get_table("SELECT * FROM [SW_DATA_GENERAL].[dbo].[Stop Reasons]");
            if (data_table != null)
                Manager.Insert_robot_stop_reasons_table_to_list(data_table);
        }

        /// <summary>
        /// Areas of this robot type and those marked for every type (RobotType.None).
        /// </summary>
        public void Get_zones_area()
        {
            DataTable data_table = Get_table("SELECT * FROM [SW_DATA_GENERAL].[dbo].[Operation Zones Area]");
            if (data_table == null) return;
            Manager.Insert_robot_zones_area_table_to_list(data_table);
            Zones_area = Robot_zones_area.FindAll(zone => zone.Robot_type == Robot_type || zone.Robot_type == RobotType.None);
        }

        /// <summary>
        /// Loads the unit's operations, newest first; operation_count of -1 means all of them. Empty
        /// cells are left out of each operation.
        /// </summary>
        public List<Dictionary<string, object>> Get_robot_operations(int operation_count = -1)
        {
            string top_operation = (operation_count == -1) ? "" : "TOP (" + operation_count + ") ";
            DataTable data_table = Get_table("SELECT " + top_operation + "* FROM " + Operation_data_final_table_name + " WHERE [Robot Serial Number] = @p0 ORDER BY [Operation Id] DESC", Robot_serial_number ?? "");
            if (data_table == null) return History_parameters;

            History_parameters = data_table.Rows.Cast<DataRow>()
                .Select(row => data_table.Columns.Cast<DataColumn>().Where(column => row[column] != DBNull.Value).ToDictionary(column => column.ColumnName, column => row[column]))
                .ToList();
            return History_parameters;
        }
    }
}
