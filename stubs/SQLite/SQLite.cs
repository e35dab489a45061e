// Stand-in for the modified sqlite-net library that SqLiteIMessageProcessor (007) was written
// against, which no package serves. It holds only the members that code calls and hands the work
// on to Microsoft.Data.Sqlite (over the system libsqlite3, through SQLitePCLRaw.bundle_sqlite3).
// A table per stored type, a column per public property: simple values as they are, another
// stored object as its id, arrays left out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SQLite
{
    /// <summary>
    /// A property of another stored class becomes a column typed like that class's id, and its id
    /// is what gets written; public sqlite-net's CreateTable throws NotSupportedException for such
    /// a property type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableNameAttribute : Attribute
    {
        public TableNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }

    /// <summary>
    /// One database file. The caller uses it from several threads, so each command runs alone.
    /// </summary>
    public class SQLiteConnection
    {
        private readonly SqliteConnection _connection;
        private readonly Dictionary<Type, string> _tableNames = new Dictionary<Type, string>();

        public SQLiteConnection(string databasePath)
        {
            _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = databasePath, Pooling = false }.ToString());
            _connection.Open();
        }

        public int CreateTable<T>(string[] tableIndex = null)
        {
            return CreateTable(typeof(T), typeof(T).Name, tableIndex ?? new string[0]);
        }

        public int CreateTable<T>(TableNameAttribute tableName)
        {
            return CreateTable(typeof(T), tableName.Name, new string[0]);
        }

        public int Insert(object obj)
        {
            return Insert(obj, obj.GetType());
        }

        public int Insert(object obj, Type objType)
        {
            var columns = Columns(objType).ToList();
            var sql = string.Format("insert into \"{0}\" ({1}) values ({2})", TableName(objType),
                string.Join(", ", columns.Select(c => "\"" + c.Name + "\"")), string.Join(", ", columns.Select(c => "?")));
            return CreateCommand(sql, columns.Select(c => ColumnValue(c, obj)).ToArray()).ExecuteNonQuery();
        }

        public int InsertAll(IEnumerable objects)
        {
            // Each object is inserted by its own statement, with no transaction around them,
            // unlike sqlite-net's InsertAll, which runs all the inserts in one transaction; the
            // result is the sum of the rows each insert reports.
            return objects.Cast<object>().Sum(o => Insert(o));
        }

        public SQLiteCommand CreateCommand(string cmdText, params object[] args)
        {
            lock (_connection)
            {
                var command = _connection.CreateCommand();
                var n = 0;
                command.CommandText = Regex.Replace(cmdText, @"'[^']*'|\?", m => m.Value == "?" ? "@p" + n++ : m.Value);
                for (var i = 0; i < args.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
                }
                return new SQLiteCommand(command);
            }
        }

        public int Execute(string query)
        {
            return CreateCommand(query).ExecuteNonQuery();
        }

        public void BeginTransaction()
        {
            Execute("begin transaction");
        }

        public void Commit()
        {
            Execute("commit");
        }

        public void Rollback()
        {
            Execute("rollback");
        }

        public void Close()
        {
            _connection.Dispose();
        }

        private int CreateTable(Type type, string name, string[] tableIndex)
        {
            _tableNames[type] = name;
            var columns = Columns(type).Select(c => "\"" + c.Name + "\" " + SqlType(IsSimple(c.PropertyType) ? c.PropertyType : Key(c.PropertyType).PropertyType));
            var result = Execute(string.Format("create table if not exists \"{0}\" ({1})", name, string.Join(", ", columns)));
            foreach (var column in tableIndex)
            {
                Execute(string.Format("create index if not exists \"{0}_{1}\" on \"{0}\" (\"{1}\")", name, column));
            }
            return result;
        }

        private string TableName(Type type)
        {
            string name;
            return _tableNames.TryGetValue(type, out name) ? name : type.Name;
        }

        internal static IEnumerable<PropertyInfo> Columns(Type type)
        {
            return type.GetProperties().Where(p => p.CanWrite && !p.PropertyType.IsArray && p.GetIndexParameters().Length == 0);
        }

        internal static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
        }

        /// <summary>
        /// The id of a stored type: its property named Id, or a part of the type's name and Id
        /// (TimingGenericParameters.GenericParameterId).
        /// </summary>
        internal static PropertyInfo Key(Type type)
        {
            return type.GetProperties().First(p => p.Name.EndsWith("Id", StringComparison.OrdinalIgnoreCase)
                && type.Name.IndexOf(p.Name.Substring(0, p.Name.Length - 2), StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static object ColumnValue(PropertyInfo column, object obj)
        {
            var value = column.GetValue(obj);
            return value == null || IsSimple(column.PropertyType) ? value : Key(column.PropertyType).GetValue(value);
        }

        private static string SqlType(Type type)
        {
            return type == typeof(string) ? "text" : type == typeof(float) || type == typeof(double) || type == typeof(decimal) ? "real" : "integer";
        }
    }

    public class SQLiteCommand
    {
        private readonly SqliteCommand _command;

        internal SQLiteCommand(SqliteCommand command)
        {
            _command = command;
        }

        internal int ExecuteNonQuery()
        {
            lock (_command.Connection)
            {
                return _command.ExecuteNonQuery();
            }
        }

        public List<T> ExecuteQuery<T>() where T : new()
        {
            var rows = new List<T>();
            var columns = SQLiteConnection.Columns(typeof(T)).ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
            lock (_command.Connection)
            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new T();
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        PropertyInfo column;
                        if (columns.TryGetValue(reader.GetName(i), out column) && !reader.IsDBNull(i))
                        {
                            column.SetValue(row, FromColumn(column.PropertyType, reader.GetValue(i)));
                        }
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        private static object FromColumn(Type type, object value)
        {
            if (type.IsEnum)
            {
                return Enum.ToObject(type, value);
            }
            if (SQLiteConnection.IsSimple(type))
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            var stored = Activator.CreateInstance(type);
            var key = SQLiteConnection.Key(type);
            key.SetValue(stored, FromColumn(key.PropertyType, value));
            return stored;
        }
    }
}
