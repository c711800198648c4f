using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// One result set: column names, their SQL Server types (int, bigint, smallint, tinyint, bit,
    /// float, datetime, time, nvarchar, varbinary) and the rows.
    /// </summary>
    class Result
    {
        public List<string> Names = new List<string>();
        public List<string> Types = new List<string>();
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>
    /// The SQL Server work of the stand-in done in SQLite: the given T-SQL after a plain rewrite,
    /// the catalog queries answered from SQLite's own schema, and the stored procedures the code
    /// calls by name. Table types (TVP_...) are kept as empty tables that give their columns.
    /// </summary>
    static class Sql
    {
        static string File_of(string catalog) => Path.Combine(Program.Data, catalog + ".db");

        /// <summary>
        /// The catalog's database as main (none: memory), every other catalog attached under its name.
        /// </summary>
        public static SqliteConnection Open(string catalog)
        {
            SqliteConnection db = new SqliteConnection("Data Source=" + (catalog == null ? ":memory:" : File_of(catalog)) + ";Pooling=False");
            db.Open();
            foreach (string other in Program.Catalogs.Where(c => c != catalog))
                Run(db, "ATTACH DATABASE '" + File_of(other).Replace("'", "''") + "' AS [" + other + "]");
            return db;
        }

        public static void Run(SqliteConnection db, string sql)
        {
            using (SqliteCommand command = db.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// T-SQL to SQLite: CATALOG.dbo.name to CATALOG.name (the current catalog is main),
        /// no dbo., no N'' prefix, TOP n to LIMIT n, IDENT_CURRENT and GETDATE.
        /// </summary>
        public static string Rewrite(string sql, string catalog)
        {
            sql = Regex.Replace(sql, @"\[?(\w+)\]?\s*\.\s*\[?dbo\]?\s*\.", m => string.Equals(m.Groups[1].Value, catalog, StringComparison.OrdinalIgnoreCase) ? "" : "[" + m.Groups[1].Value + "].", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\[?\bdbo\]?\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bN'", "'");
            sql = Regex.Replace(sql, @"\bIDENT_CURRENT\s*\(([^)]*)\)", "(SELECT seq FROM sqlite_sequence WHERE name = trim($1, '[]'))", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "datetime('now', 'localtime')", RegexOptions.IgnoreCase);
            Match top = Regex.Match(sql, @"\bTOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
            if (top.Success)
                sql = sql.Remove(top.Index, top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
            return sql;
        }

        /// <summary>
        /// Runs the statements of sql with the named values; gives the result sets and the rows changed.
        /// </summary>
        public static List<Result> Execute(SqliteConnection db, string sql, IEnumerable<KeyValuePair<string, object>> values, out int changed)
        {
            List<Result> results = new List<Result>();
            using (SqliteCommand command = db.CreateCommand())
            {
                command.CommandText = sql;
                foreach (KeyValuePair<string, object> value in values)
                    if (!(value.Value is Table))
                        command.Parameters.AddWithValue(value.Key, value.Value ?? DBNull.Value);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    do
                        if (reader.FieldCount > 0)
                            results.Add(Read(reader));
                    while (reader.NextResult());
                    changed = Math.Max(reader.RecordsAffected, 0);
                }
            }
            return results;
        }

        static Result Read(SqliteDataReader reader)
        {
            Result result = new Result();
            string[] declared = new string[reader.FieldCount];
            while (reader.Read())
            {
                if (result.Rows.Count == 0)
                    for (int i = 0; i < declared.Length; i++)
                        declared[i] = reader.GetDataTypeName(i);
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                result.Rows.Add(row);
            }
            for (int i = 0; i < declared.Length; i++)
            {
                result.Names.Add(reader.GetName(i));
                result.Types.Add(Type_of(declared[i] ?? Declared_or_text(reader, i)));
            }
            return result;
        }

        static string Declared_or_text(SqliteDataReader reader, int i)
        {
            try { return reader.GetDataTypeName(i); }
            catch (Exception) { return "TEXT"; }
        }

        /// <summary>
        /// SQL Server type of a declared SQLite column type (SQLite's own names for expressions).
        /// </summary>
        static string Type_of(string declared)
        {
            string type = declared.ToLowerInvariant();
            foreach (string name in new[] { "bigint", "smallint", "tinyint", "bit", "datetime", "time" })
                if (type == name)
                    return name;
            if (type.Contains("int"))
                return "int";
            if (type == "date")
                return "datetime";
            if (type == "float" || type == "real" || type == "decimal" || type == "numeric" || type == "money")
                return "float";
            if (type.Contains("binary") || type == "blob" || type == "image")
                return "varbinary";
            return "nvarchar";
        }

        static readonly string[] Procedures = { "usp_BuildTest", "usp_InsertClientTestResult", "usp_GetTestResults" };

        static string Object_name(object value) => Regex.Replace(Convert.ToString(value), @"^@|^\[?dbo\]?\.|[\[\]]", "");

        /// <summary>
        /// SqlAPI's catalog queries (sys.objects with sys.table_types and OBJECT_ID; sys.columns),
        /// answered from SQLite's schema; @p0 names the table, table type or procedure.
        /// </summary>
        public static List<Result> Catalog_query(SqliteConnection db, string catalog, string sql, object name_value)
        {
            string name = Object_name(name_value);
            Result result = new Result();
            if (sql.Contains("sys.columns"))
            {
                result.Names.AddRange(new[] { "name", "type_name", "max_length", "precision", "scale", "is_nullable", "is_identity" });
                result.Types.AddRange(new[] { "nvarchar", "nvarchar", "smallint", "tinyint", "tinyint", "bit", "bit" });
                foreach (object[] column in Execute(db, "SELECT name, type, [notnull], pk FROM pragma_table_info(@name)", new Dictionary<string, object> { ["@name"] = name }, out int _)[0].Rows)
                {
                    Match type = Regex.Match((string)column[1], @"^(\w+)\s*(?:\((\w+)\))?");
                    string length = type.Groups[2].Value;
                    bool unicode = type.Groups[1].Value.StartsWith("n", StringComparison.OrdinalIgnoreCase);
                    result.Rows.Add(new object[] { column[0], type.Groups[1].Value.ToLowerInvariant(), length == "" ? (Type_of(type.Groups[1].Value).StartsWith("n") || Type_of(type.Groups[1].Value) == "varbinary" ? -1 : 8) : int.Parse(length) * (unicode ? 2 : 1), 0, 0, (long)column[2] == 0, (long)column[3] == 1 && Type_of(type.Groups[1].Value) == "int" });
                }
                return new List<Result> { result };
            }
            result.Names.Add("modify_date");
            result.Types.Add("datetime");
            bool exists = Procedures.Contains(name, StringComparer.OrdinalIgnoreCase) ||
                          Execute(db, "SELECT 1 FROM sqlite_master WHERE name = @name COLLATE NOCASE", new Dictionary<string, object> { ["@name"] = name }, out int _)[0].Rows.Count > 0;
            result.Rows.Add(new object[] { exists ? (object)File.GetLastWriteTime(File_of(catalog)) : DBNull.Value });
            return new List<Result> { result };
        }

        /// <summary>
        /// The stored procedures: usp_BuildTest stores one test with its devices, commands and their
        /// parameters (@TestID back); usp_InsertClientTestResult stores a finished test's results
        /// (@ClientTestResultID, @ClientTestResultDetailID, @BITTestResultID back); usp_GetTestResults
        /// gives a test's results, their details, its command parameters, commands and the test.
        /// </summary>
        public static List<Result> Procedure(SqliteConnection db, string name, Dictionary<string, object> values, Dictionary<string, object> outputs)
        {
            name = Object_name(name);
            List<Result> results = new List<Result>();
            using (SqliteTransaction transaction = db.BeginTransaction())
            {
                if (name.Equals("usp_BuildTest", StringComparison.OrdinalIgnoreCase))
                {
                    long test_id = Insert(db, values, "Test", new Dictionary<string, object> { ["ClientID"] = values["@ClientID"], ["ProjectID"] = values["@ProjectID"] });
                    Dictionary<string, object> of_test = new Dictionary<string, object> { ["TestID"] = test_id };
                    Insert(db, values, "TestDevice", of_test);
                    Insert(db, values, "TestCommand", of_test);
                    Insert(db, values, "TestCommandParams", of_test);
                    Execute(db, "INSERT INTO ClientTest (ClientID, ProjectID, TestID) VALUES (@ClientID, @ProjectID, @TestID)",
                            new Dictionary<string, object> { ["@ClientID"] = values["@ClientID"], ["@ProjectID"] = values["@ProjectID"], ["@TestID"] = test_id }, out int _);
                    outputs["@TestID"] = (int)test_id;
                }
                else if (name.Equals("usp_InsertClientTestResult", StringComparison.OrdinalIgnoreCase))
                {
                    // Each detail and BIT row belongs to the result of its own test.
                    Dictionary<string, long> result_of_test = new Dictionary<string, long>();
                    long result_id = Insert(db, values, "ClientTestResult", new Dictionary<string, object> { ["ClientID"] = values["@ClientID"] },
                                            (cells, id) => result_of_test[Convert.ToString(cells["TestID"])] = id);
                    Func<Dictionary<string, object>, object> result_of_row = cells => result_of_test.TryGetValue(Convert.ToString(cells["TestID"]), out long id) ? id : result_id;
                    Dictionary<string, object> of_result = new Dictionary<string, object> { ["ClientTestResultID"] = result_of_row };
                    outputs["@ClientTestResultID"] = result_id == 0 ? DBNull.Value : (object)(int)result_id;
                    long detail_id = Insert(db, values, "ClientTestResultDetails", of_result);
                    outputs["@ClientTestResultDetailID"] = detail_id == 0 ? DBNull.Value : (object)(int)detail_id;
                    long bit_id = Insert(db, values, "BITTestResult", of_result);
                    outputs["@BITTestResultID"] = bit_id == 0 ? DBNull.Value : (object)(int)bit_id;
                }
                else if (name.Equals("usp_GetTestResults", StringComparison.OrdinalIgnoreCase))
                {
                    const string of_results = "SELECT ClientTestResultID FROM ClientTestResult WHERE TestID = @TestID AND (@ClientTestResultID IS NULL OR ClientTestResultID = @ClientTestResultID)";
                    results = Execute(db, "SELECT * FROM ClientTestResult WHERE ClientTestResultID IN (" + of_results + ");" +
                                          "SELECT * FROM ClientTestResultDetails WHERE ClientTestResultID IN (" + of_results + ");" +
                                          "SELECT * FROM TestCommandParams WHERE TestID = @TestID; SELECT * FROM TestCommand WHERE TestID = @TestID; SELECT * FROM Test WHERE TestID = @TestID",
                                      values.Where(value => value.Key == "@TestID" || value.Key == "@ClientTestResultID"), out int _);
                }
                else
                    throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
                transaction.Commit();
            }
            return results;
        }

        /// <summary>
        /// Inserts the rows of the table-valued parameter @TVP_table into table: the table type's
        /// columns in order, then the given columns (a value, or a function of the row's cells); only
        /// columns the table has, never its identity. A BIGINT key is numbered as an identity would be.
        /// Gives the last identity made (0 for no row); inserted hears of each row and its identity.
        /// </summary>
        static long Insert(SqliteConnection db, Dictionary<string, object> values, string table, Dictionary<string, object> given, Action<Dictionary<string, object>, long> inserted = null)
        {
            if (!values.TryGetValue("@TVP_" + table, out object value) || !(value is Table tvp))
                return 0;
            List<object[]> type_columns = Execute(db, "SELECT name FROM pragma_table_info(@name)", new Dictionary<string, object> { ["@name"] = "TVP_" + table }, out int _)[0].Rows;
            List<object[]> columns = Execute(db, "SELECT name, pk, type FROM pragma_table_info(@name)", new Dictionary<string, object> { ["@name"] = table }, out int _)[0].Rows;
            List<string> keys = columns.Where(c => (long)c[1] == 1 && Type_of((string)c[2]) == "bigint").Select(c => (string)c[0]).ToList();
            HashSet<string> names = new HashSet<string>(columns.Where(c => !((long)c[1] == 1 && Type_of((string)c[2]) == "int")).Select(c => (string)c[0]), StringComparer.OrdinalIgnoreCase);
            long id = 0;
            foreach (object[] row in tvp.Rows)
            {
                Dictionary<string, object> cells = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < row.Length && i < type_columns.Count; i++)
                    cells[(string)type_columns[i][0]] = row[i] as string == "" ? null : row[i];
                foreach (KeyValuePair<string, object> cell in given)
                    cells[cell.Key] = cell.Value is Func<Dictionary<string, object>, object> of_row ? of_row(cells) : cell.Value;
                foreach (string key in keys)
                    cells[key] = Execute(db, "SELECT IFNULL(MAX([" + key + "]), 0) + 1 FROM [" + table + "]", new Dictionary<string, object>(), out int _)[0].Rows[0][0];
                List<string> used = cells.Keys.Where(names.Contains).ToList();
                Execute(db, "INSERT INTO [" + table + "] (" + string.Join(", ", used.Select(c => "[" + c + "]")) + ") VALUES (" + string.Join(", ", used.Select((c, i) => "@v" + i)) + ")",
                        used.Select((c, i) => new KeyValuePair<string, object>("@v" + i, cells[c])), out int _);
                id = keys.Count > 0 ? (long)cells[keys[0]] : (long)Execute(db, "SELECT last_insert_rowid()", new Dictionary<string, object>(), out int _)[0].Rows[0][0];
                inserted?.Invoke(cells, id);
            }
            return id;
        }
    }

    /// <summary>
    /// The rows of a table-valued parameter, values in the order of its table type's columns.
    /// </summary>
    class Table
    {
        public List<object[]> Rows = new List<object[]>();
    }
}
