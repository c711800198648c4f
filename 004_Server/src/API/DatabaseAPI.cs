using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace Server.API
{
    /// <summary>
    /// Kind of database object that a last-update date, a copy or a delete refers to.
    /// </summary>
    public enum DataBaseItemType
    {
        NONE,
        TABLE,
        USER_DEFINED_TYPE,
        STORED_PROCEDURE
    }

    /// <summary>
    /// Common part of the database handlers (remote SQL Server, local SQL Express file, local Access
    /// file). Every call opens its own connection; Connect/Disconnect only test and hold one.
    /// Values always go to the server as parameters; table and column names are bracketed.
    /// </summary>
    public abstract class DatabaseAPI
    {
        public string Database_path;
        public string Database_username;
        public string Database_password;
        public string Database_initial_catalog;
        public bool Is_sql_express { get; protected set; }

        DbConnection Connection;

        protected abstract DbConnection New_connection(int connect_timeout, bool multiple_active_result_sets);

        public abstract DateTime Get_last_updated_date_time(string name, DataBaseItemType item_type);

        public abstract DateTime Get_last_updated_structure_date_time(string table_name);

        /// <summary>
        /// Copies the rows of data_table into table_name; replace first deletes the rows there.
        /// </summary>
        public abstract void Backup_sql_table_to_local_db(DataTable data_table, string table_name, bool replace);

        /// <summary>
        /// Creates here the table, table type or stored procedure that source_db holds under name.
        /// with_identity keeps the identity column counting (tables filled locally).
        /// </summary>
        public abstract void Create_table(DatabaseAPI source_db, string name, DataBaseItemType item_type, bool with_identity = false);

        public abstract void CreateDBInstance();

        public abstract void Create_new_database(string database_name, string folder_path);

        public abstract int Get_current_identity(string table_name);

        public bool Connect(string timeout, bool multiple_active_result_sets)
        {
            try
            {
                Disconnect();
                Connection = Open(int.Parse(timeout), multiple_active_result_sets);
                return Connection.State == ConnectionState.Open;
            }
            catch (Exception ex)
            {
                Logger.Log.ErrorFormat("Database connect to {0} failed: {1}", Database_initial_catalog, ex.Message);
                return false;
            }
        }

        public void Disconnect()
        {
            Connection?.Dispose();
            Connection = null;
        }

        /// <summary>
        /// The query's rows, or null where the query fails (a timeout among others).
        /// </summary>
        public DataTable Send_query(string query, int timeout, params object[] values)
        {
            try
            {
                return Query(query, timeout, values);
            }
            catch (Exception ex)
            {
                Logger.Log.ErrorFormat("Query failed: {0}", ex.Message);
                return null;
            }
        }

        public DataTable Get_table(string table_name, List<string> column_name_for_sorting = null)
        {
            return Query("SELECT * FROM " + Name(table_name) + Order_by(column_name_for_sorting));
        }

        public DataTable Get_table_top_values(string table_name, string top, List<string> column_name_for_sorting)
        {
            return Query("SELECT TOP " + int.Parse(top) + " * FROM " + Name(table_name) + Order_by(column_name_for_sorting));
        }

        public bool IsTableExists(string table_name)
        {
            using (DbConnection connection = Open())
                return connection.GetSchema("Tables", new string[] { null, null, table_name.Trim('[', ']'), null }).Rows.Count > 0;
        }

        /// <summary>
        /// Inserts one row. With only_if_not_exists the row is skipped when a row with the same
        /// values in the columns at key_columns_index is already there.
        /// </summary>
        public void Add_row(string table_name, string[] columns, string[] values, bool is_async = false, bool only_if_not_exists = false, List<int> key_columns_index = null)
        {
            Action insert = () =>
            {
                if (only_if_not_exists && key_columns_index != null &&
                    Convert.ToInt32(Scalar("SELECT COUNT(*) FROM " + Name(table_name) + Where(key_columns_index.Select(i => columns[i]), 0), key_columns_index.Select(i => values[i]).ToArray())) > 0)
                    return;
                Execute("INSERT INTO " + Name(table_name) + " (" + string.Join(", ", columns.Select(Name)) + ") VALUES (" +
                        string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")", values);
            };
            if (is_async)
                Task.Run(() => { try { insert(); } catch (Exception ex) { Logger.Log.Error("Add_row " + table_name, ex); } });
            else
                insert();
        }

        public void Update_row(string table_name, string[] columns, string[] values, List<string> conditions_columns, List<string> conditions_values)
        {
            Execute("UPDATE " + Name(table_name) + " SET " + string.Join(", ", columns.Select((c, i) => Name(c) + " = @p" + i)) + Where(conditions_columns, columns.Length),
                    values.Concat(conditions_values).ToArray());
        }

        public void Delete_all_records(string table_name)
        {
            Execute("DELETE FROM " + Name(table_name));
        }

        public void Delete_table(string name, DataBaseItemType item_type = DataBaseItemType.TABLE)
        {
            string kind = item_type == DataBaseItemType.STORED_PROCEDURE ? "PROCEDURE" : item_type == DataBaseItemType.USER_DEFINED_TYPE ? "TYPE" : "TABLE";
            Execute("DROP " + kind + " " + Name(name));
        }

        protected DbConnection Open(int connect_timeout = 15, bool multiple_active_result_sets = false)
        {
            DbConnection connection = New_connection(connect_timeout, multiple_active_result_sets);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Command whose parameters @p0, @p1... hold values in order (empty text goes as NULL).
        /// </summary>
        protected static DbCommand Command(DbConnection connection, string text, object[] values, int timeout = 30)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = text;
            command.CommandTimeout = timeout;
            for (int i = 0; i < values.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] == null || values[i] as string == string.Empty ? DBNull.Value : values[i];
                command.Parameters.Add(parameter);
            }
            return command;
        }

        protected DataTable Query(string text, int timeout = 30, params object[] values)
        {
            using (DbConnection connection = Open())
            using (DbDataReader reader = Command(connection, text, values, timeout).ExecuteReader())
            {
                DataTable table = new DataTable();
                table.Load(reader);
                return table;
            }
        }

        protected object Scalar(string text, params object[] values)
        {
            using (DbConnection connection = Open())
                return Command(connection, text, values).ExecuteScalar();
        }

        protected void Execute(string text, params object[] values)
        {
            using (DbConnection connection = Open())
                Command(connection, text, values).ExecuteNonQuery();
        }

        /// <summary>
        /// Bracketed name: "Translations" gives [Translations], "dbo.usp_X" [dbo].[usp_X]; parts
        /// already bracketed stay.
        /// </summary>
        protected static string Name(string name)
        {
            return name.StartsWith("[") ? name : string.Join(".", name.Split('.').Select(part => "[" + part.Replace("]", "]]") + "]"));
        }

        static string Order_by(List<string> columns)
        {
            return columns == null || columns.Count == 0 ? "" : " ORDER BY " + string.Join(", ", columns.Select(Name));
        }

        static string Where(IEnumerable<string> columns, int first_parameter)
        {
            return " WHERE " + string.Join(" AND ", columns.Select((c, i) => Name(c) + " = @p" + (first_parameter + i)));
        }
    }
}
