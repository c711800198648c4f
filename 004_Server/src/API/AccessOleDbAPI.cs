using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Server.API
{
    /// <summary>
    /// Local Access database through OleDb, used to work offline: the file is
    /// Database_path\Database_initial_catalog.accdb, opened with Database_password.
    /// Tables backed up here carry a "last update date" column (dd/MM/yyyy HH:mm:ss) that tells
    /// when they were copied.
    /// </summary>
    public class AccessOleDbAPI : DatabaseAPI
    {
        const string LAST_UPDATE_COLUMN = "last update date";

        protected override DbConnection New_connection(int connect_timeout, bool multiple_active_result_sets)
        {
            OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder
            {
                Provider = "Microsoft.ACE.OLEDB.12.0",
                DataSource = Path.Combine(Database_path, Database_initial_catalog + ".accdb")
            };
            builder["Jet OLEDB:Database Password"] = Database_password;
            return new OleDbConnection(builder.ConnectionString);
        }

        /// <summary>
        /// When the table was last copied here; DateTime.MinValue when it is not here yet.
        /// </summary>
        public override DateTime Get_last_updated_date_time(string name, DataBaseItemType item_type)
        {
            if (!IsTableExists(name))
                return DateTime.MinValue;
            object date = Scalar("SELECT TOP 1 " + Name(LAST_UPDATE_COLUMN) + " FROM " + Name(name));
            return date == null || date == DBNull.Value ? DateTime.MinValue : DateTime.ParseExact(date.ToString(), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public override DateTime Get_last_updated_structure_date_time(string table_name)
        {
            using (DbConnection connection = Open())
            {
                DataRow table = connection.GetSchema("Tables", new string[] { null, null, table_name.Trim('[', ']'), null }).Rows.Cast<DataRow>().FirstOrDefault();
                return table == null || table["DATE_MODIFIED"] == DBNull.Value ? DateTime.MinValue : (DateTime)table["DATE_MODIFIED"];
            }
        }

        /// <summary>
        /// Writes data_table as table_name; replace drops the old table first, so the new one takes
        /// the columns of data_table.
        /// </summary>
        public override void Backup_sql_table_to_local_db(DataTable data_table, string table_name, bool replace)
        {
            if (replace && IsTableExists(table_name))
                Delete_table(table_name);
            if (!IsTableExists(table_name))
                Execute("CREATE TABLE " + Name(table_name) + " (" + string.Join(", ", data_table.Columns.Cast<DataColumn>().Select(column => Name(column.ColumnName) + " " + Access_type(column.DataType))) + ")");
            string insert = "INSERT INTO " + Name(table_name) + " (" + string.Join(", ", data_table.Columns.Cast<DataColumn>().Select(column => Name(column.ColumnName))) +
                            ") VALUES (" + string.Join(", ", data_table.Columns.Cast<DataColumn>().Select(column => "@p" + column.Ordinal)) + ")";
            using (DbConnection connection = Open())
                foreach (DataRow row in data_table.Rows)
                    Command(connection, insert, row.ItemArray).ExecuteNonQuery();
        }

        static string Access_type(Type type)
        {
            if (type == typeof(int) || type == typeof(short) || type == typeof(byte)) return "INTEGER";
            if (type == typeof(long) || type == typeof(double) || type == typeof(float) || type == typeof(decimal)) return "DOUBLE";
            if (type == typeof(bool)) return "YESNO";
            if (type == typeof(DateTime)) return "DATETIME";
            if (type == typeof(byte[])) return "LONGBINARY";
            return "LONGTEXT";
        }

        // The local Access file has no server instance, identity counter or object definitions to
        // copy: these SQL Server operations are not available on it.
        public override void Create_table(DatabaseAPI source_db, string name, DataBaseItemType item_type, bool with_identity = false) { throw new NotSupportedException(); }

        public override void CreateDBInstance() { throw new NotSupportedException(); }

        public override void Create_new_database(string database_name, string folder_path) { throw new NotSupportedException(); }

        public override int Get_current_identity(string table_name) { throw new NotSupportedException(); }
    }
}
