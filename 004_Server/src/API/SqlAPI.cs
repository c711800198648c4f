/*
 * Implements the database operations for SQL Server. Connection_string chooses between LocalDB
 * with integrated security and a remote server with a SQL login, and attaches the .mdf file only
 * when asked to. Structure copying reads column metadata from a source SqlAPI and replays it here
 * as CREATE TABLE or CREATE TYPE; Backup_sql_table_to_local_db then bulk-loads the rows. Stored
 * procedures run through Procedure, which binds parameters by name and sends DataTable values as
 * table-valued parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Server.API
{
    /// <summary>
    /// SQL Server through System.Data.SqlClient. The remote server is reached at Database_path
    /// (address and port) with a user name and password. With sql_express the database is a local
    /// .mdf file (Database_path) attached to the SQL Express LocalDB instance named by
    /// Database_initial_catalog.
    /// </summary>
    public class SqlAPI : DatabaseAPI
    {
        // Columns of a table or of a table type, in order, with what a CREATE statement needs.
        const string COLUMNS_QUERY =
            "SELECT c.name, TYPE_NAME(c.user_type_id) AS type_name, c.max_length, c.precision, c.scale, c.is_nullable, c.is_identity " +
            "FROM sys.columns c WHERE c.object_id = COALESCE((SELECT type_table_object_id FROM sys.table_types WHERE name = @p0), OBJECT_ID(@p0)) ORDER BY c.column_id";

        /// <summary>
        /// Is_sql_express is set before any connection is built, because Connection_string branches
        /// on it.
        /// </summary>
        public SqlAPI(bool sql_express)
        {
            Is_sql_express = sql_express;
        }

        /// <summary>
        /// In LocalDB mode every ordinary connection attaches the file at Database_path.
        /// </summary>
        protected override DbConnection New_connection(int connect_timeout, bool multiple_active_result_sets)
        {
            return new SqlConnection(Connection_string(connect_timeout, multiple_active_result_sets, true));
        }

        /// <summary>
        /// Create_new_database passes attach_file false so it can reach the instance before the
        /// .mdf exists.
        /// </summary>
        string Connection_string(int connect_timeout, bool multiple_active_result_sets, bool attach_file)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                ConnectTimeout = connect_timeout,
                MultipleActiveResultSets = multiple_active_result_sets
            };
            if (Is_sql_express)
            {
                // LocalDB instances are addressed as (LocalDB)\name, with the instance name taken
                // from Database_initial_catalog; a catalog "Robots" gives (LocalDB)\Robots.
                builder.DataSource = @"(LocalDB)\" + Database_initial_catalog;
                builder.IntegratedSecurity = true;
                if (attach_file)
                    builder.AttachDBFilename = Database_path;
            }
            else
            {
                // In remote mode Database_path holds the server address, not a file.
                builder.DataSource = Database_path;
                builder.InitialCatalog = Database_initial_catalog;
                builder.UserID = Database_username;
                builder.Password = Database_password;
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Tables: the last write to their rows (or, when the server has none recorded, their last
        /// change); procedures and table types: their last change. DateTime.MinValue when missing.
        /// </summary>
        public override DateTime Get_last_updated_date_time(string name, DataBaseItemType item_type)
        {
            // The table-type lookup comes first because OBJECT_ID does not resolve table types.
            // For a type, the hidden table's object_id then finds its row in sys.objects.
            string query = "SELECT o.modify_date FROM sys.objects o WHERE o.object_id = COALESCE((SELECT type_table_object_id FROM sys.table_types WHERE name = @p0), OBJECT_ID(@p0))";
            if (item_type == DataBaseItemType.TABLE)
                query = "SELECT COALESCE((SELECT MAX(s.last_user_update) FROM sys.dm_db_index_usage_stats s WHERE s.database_id = DB_ID() AND s.object_id = OBJECT_ID(@p0)), (" + query + "))";
            // A name with a leading '@' is looked up without it.
            object date = Scalar(query, name.TrimStart('@'));
            return date == null || date == DBNull.Value ? DateTime.MinValue : (DateTime)date;
        }

        public override DateTime Get_last_updated_structure_date_time(string table_name)
        {
            // NONE skips the table branch, so this gives the object's modify_date, which schema
            // changes update but row writes do not.
            return Get_last_updated_date_time(table_name, DataBaseItemType.NONE);
        }

        public override void Backup_sql_table_to_local_db(DataTable data_table, string table_name, bool replace)
        {
            // Deleting first makes the copy a replacement; without replace the rows are appended.
            if (replace)
                Delete_all_records(table_name);
            // KeepIdentity inserts the source identity values rather than generating new ones. The
            // column mappings pair columns by name, so the destination's column order need not
            // match the DataTable's.
            using (SqlConnection connection = (SqlConnection)Open())
            using (SqlBulkCopy bulk_copy = new SqlBulkCopy(connection, SqlBulkCopyOptions.KeepIdentity, null) { DestinationTableName = Name(table_name) })
            {
                foreach (DataColumn column in data_table.Columns)
                    bulk_copy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                bulk_copy.WriteToServer(data_table);
            }
        }

        public override void Create_table(DatabaseAPI source_db, string name, DataBaseItemType item_type, bool with_identity = false)
        {
            SqlAPI source = (SqlAPI)source_db;
            if (item_type == DataBaseItemType.STORED_PROCEDURE)
            {
                // The source's procedure text is executed verbatim here, so it creates the
                // procedure under the name written in that text.
                Execute((string)source.Scalar("SELECT OBJECT_DEFINITION(OBJECT_ID(@p0))", name));
                return;
            }
            StringBuilder columns = new StringBuilder();
            foreach (DataRow column in source.Query(COLUMNS_QUERY, 30, name).Rows)
            {
                string type = (string)column["type_name"];
                // max_length is a smallint counted in bytes, with -1 for max types. Unicode types
                // use two bytes per character, so nvarchar(50) arrives as 100 and is halved back
                // to 50. The "char" and "binary" suffixes cover the char, varchar, nchar,
                // nvarchar, binary and varbinary types.
                short length = (short)column["max_length"];
                if (type.EndsWith("char") || type.EndsWith("binary"))
                    type += length == -1 ? "(max)" : "(" + (type.StartsWith("n") ? length / 2 : length) + ")";
                else if (type == "decimal" || type == "numeric")
                    type += "(" + column["precision"] + ", " + column["scale"] + ")";
                else if (type == "datetime2" || type == "time" || type == "datetimeoffset")
                    type += "(" + column["scale"] + ")";
                // IDENTITY(1,1) is added only when with_identity is set, so the seed restarts
                // rather than copying the source's. Nullability is always written out.
                columns.Append((columns.Length > 0 ? ", " : "") + Name((string)column["name"]) + " " + type +
                               (with_identity && (bool)column["is_identity"] ? " IDENTITY(1,1)" : "") + ((bool)column["is_nullable"] ? " NULL" : " NOT NULL"));
            }
            // USER_DEFINED_TYPE yields a table type and any other kind yields a table. Only column
            // names, types, identity and nullability carry over; defaults, keys and constraints
            // are not built.
            Execute((item_type == DataBaseItemType.USER_DEFINED_TYPE ? "CREATE TYPE " + Name(name) + " AS TABLE (" : "CREATE TABLE " + Name(name) + " (") + columns + ")");
        }

        /// <summary>
        /// Creates and starts the LocalDB instance named by Database_initial_catalog.
        /// </summary>
        public override void CreateDBInstance()
        {
            // -s starts the instance right after creating it, and the call blocks until SqlLocalDB
            // exits.
            using (Process process = Process.Start(new ProcessStartInfo("SqlLocalDB", "create \"" + Database_initial_catalog + "\" -s") { UseShellExecute = false, CreateNoWindow = true }))
                process.WaitForExit();
        }

        /// <summary>
        /// Creates database_name in the LocalDB instance with its file in folder_path.
        /// </summary>
        public override void Create_new_database(string database_name, string folder_path)
        {
            // The connection goes to the instance without AttachDBFilename, since the database
            // file does not exist yet.
            using (SqlConnection connection = new SqlConnection(Connection_string(15, false, false)))
            {
                connection.Open();
                // CREATE DATABASE accepts no parameters, so the statement is built on the server.
                // QUOTENAME brackets the name, and doubled quotes escape the path inside the
                // string literal; a path C:\A'B becomes C:\A''B.
                Command(connection, "DECLARE @sql NVARCHAR(MAX) = N'CREATE DATABASE ' + QUOTENAME(@p0) + N' ON (NAME = ' + QUOTENAME(@p0) + N', FILENAME = ''' + REPLACE(@p1, N'''', N'''''') + N''')'; EXEC (@sql)",
                        new object[] { database_name, System.IO.Path.Combine(folder_path, database_name + ".mdf") }).ExecuteNonQuery();
            }
        }

        public override int Get_current_identity(string table_name)
        {
            // IDENT_CURRENT gives the last identity value generated for the table in any session;
            // Convert.ToInt32 turns its numeric result into an int.
            return Convert.ToInt32(Scalar("SELECT IDENT_CURRENT(@p0)", table_name));
        }

        /// <summary>
        /// Runs a stored procedure; a DataTable value goes as a table-valued parameter. Returns the
        /// values of the integer output parameters named in output_params.
        /// </summary>
        public Dictionary<string, object> Run_stored_procedure(string procedure_name, Dictionary<string, object> parameters, List<string> output_params)
        {
            using (SqlConnection connection = (SqlConnection)Open())
            {
                SqlCommand command = Procedure(connection, procedure_name, parameters);
                foreach (string output in output_params)
                    command.Parameters.Add(output, SqlDbType.Int).Direction = ParameterDirection.Output;
                command.ExecuteNonQuery();
                // The values are read after ExecuteNonQuery returns, which is when the output
                // parameters are filled.
                return output_params.ToDictionary(output => output, output => command.Parameters[output].Value);
            }
        }

        /// <summary>
        /// Runs a stored procedure that returns several result sets over a MARS connection; each
        /// set is returned under the name at its position in result_names.
        /// </summary>
        public Dictionary<string, DataTable> Run_mars_stored_procedure(string procedure_name, Dictionary<string, object> parameters, List<string> result_names)
        {
            using (SqlConnection connection = (SqlConnection)Open(15, true))
            using (SqlDataReader reader = Procedure(connection, procedure_name, parameters).ExecuteReader())
            {
                DataSet results = new DataSet();
                // The loaded tables take their names by position from result_names, and
                // ToDictionary keys the result by those names.
                results.Load(reader, LoadOption.OverwriteChanges, result_names.ToArray());
                return results.Tables.Cast<DataTable>().ToDictionary(table => table.TableName);
            }
        }

        static SqlCommand Procedure(SqlConnection connection, string procedure_name, Dictionary<string, object> parameters)
        {
            SqlCommand command = new SqlCommand(procedure_name, connection) { CommandType = CommandType.StoredProcedure };
            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                // A parameter whose Value is null is not sent, so null becomes DBNull in order to
                // pass SQL NULL.
                SqlParameter sql_parameter = command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                // DataTable values are marked Structured so they travel as table-valued parameters
                // typed by the procedure's declaration.
                if (parameter.Value is DataTable)
                    sql_parameter.SqlDbType = SqlDbType.Structured;
            }
            return command;
        }
    }
}
