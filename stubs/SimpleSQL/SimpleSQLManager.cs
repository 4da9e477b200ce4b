// Stand-in for the SimpleSQL asset: SimpleSQLManager, the component that holds one SQLite database.
// The SQL is handed on to SQLite through Microsoft.Data.Sqlite; rows map onto the game's row
// classes by column name (public properties, private setters included, and public fields).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Data.Sqlite;
using UnityEngine;

namespace SimpleSQL
{
    public partial class SimpleSQLManager : MonoBehaviour
    {
        /// <summary>The shipped database: SQL text (schema and rows) run into a new working file.</summary>
        public TextAsset databaseFile;
        public bool overwriteIfExists;
        public bool changeWorkingName;
        public string workingName = string.Empty;

        private SqliteConnection m_connection;
        private SqliteTransaction m_transaction;

        public bool IsInTransaction
        {
            get { return m_transaction != null; }
        }

        /// <summary>
        /// Opens the working file in Application.persistentDataPath, making it from the shipped
        /// SQL when it is missing (or always with overwriteIfExists). Without force an open
        /// database stays as it is.
        /// </summary>
        public void Initialize(bool force)
        {
            if (m_connection != null && !force)
            {
                return;
            }

            Close();

            string path = Path.Combine(Application.persistentDataPath, changeWorkingName ? workingName.Trim() : databaseFile.name + ".bytes");
            if (!File.Exists(path) || overwriteIfExists)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Delete(path);
                using (SqliteConnection create = Open(path))
                using (SqliteCommand command = create.CreateCommand())
                {
                    // The real SimpleSQL manager copies the shipped database file as it is; this
                    // stub runs the asset's text as SQL into the new file instead.
                    command.CommandText = databaseFile != null ? databaseFile.text : string.Empty;
                    command.ExecuteNonQuery();
                }
            }

            m_connection = Open(path);
        }

        public void Close()
        {
            if (m_transaction != null)
            {
                m_transaction.Dispose();
                m_transaction = null;
            }

            if (m_connection != null)
            {
                m_connection.Dispose();
                m_connection = null;
            }
        }

        public void BeginTransaction()
        {
            Initialize(false);
            if (m_transaction == null)
            {
                m_transaction = m_connection.BeginTransaction();
            }
        }

        public void Commit()
        {
            if (m_transaction != null)
            {
                m_transaction.Commit();
                m_transaction.Dispose();
                m_transaction = null;
            }
        }

        public int Execute(string query, params object[] args)
        {
            using (SqliteCommand command = Command(query, args))
            {
                return command.ExecuteNonQuery();
            }
        }

        public List<T> Query<T>(string query, params object[] args) where T : new()
        {
            Mapping map = Mapping.Get(typeof(T));
            List<T> result = new List<T>();

            using (SqliteCommand command = Command(query, args))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                Column[] columns = new Column[reader.FieldCount];
                for (int i = 0; i < columns.Length; i++)
                {
                    columns[i] = map.Columns.Find(c => c.Name == reader.GetName(i));
                }

                while (reader.Read())
                {
                    T row = new T();
                    for (int i = 0; i < columns.Length; i++)
                    {
                        if (columns[i] != null && !reader.IsDBNull(i))
                        {
                            columns[i].Set(row, FromDb(reader.GetValue(i), columns[i].Type));
                        }
                    }
                    result.Add(row);
                }
            }

            return result;
        }

        public T QueryFirstRecord<T>(out bool recordExists, string query, params object[] args) where T : new()
        {
            List<T> rows = Query<T>(query, args);
            recordExists = rows.Count > 0;
            return recordExists ? rows[0] : default(T);
        }

        public SimpleDataTable QueryGeneric(string query, params object[] args)
        {
            SimpleDataTable table = new SimpleDataTable();

            using (SqliteCommand command = Command(query, args))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.columns.Add(new SimpleDataColumn() { name = reader.GetName(i) });
                }

                while (reader.Read())
                {
                    SimpleDataRow row = new SimpleDataRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        row.fields.Add(value is long ? (object)(int)(long)value : value);
                    }
                    table.rows.Add(row);
                }
            }

            return table;
        }

        public TableQuery<T> Table<T>() where T : new()
        {
            return new TableQuery<T>(this);
        }

        /// <summary>
        /// Creates the table of T (named as the class), or adds the columns it lacks.
        /// </summary>
        public int CreateTable<T>()
        {
            Mapping map = Mapping.Get(typeof(T));
            List<string> existing = new List<string>();
            foreach (SimpleDataRow row in QueryGeneric("PRAGMA table_info(\"" + map.TableName + "\")").rows)
            {
                existing.Add((string)row.fields[1]);
            }

            if (existing.Count == 0)
            {
                Execute("CREATE TABLE \"" + map.TableName + "\" (" + string.Join(", ", map.Columns.Select(c => c.Declaration)) + ")");
            }
            else
            {
                foreach (Column column in map.Columns.Where(c => !existing.Contains(c.Name, StringComparer.OrdinalIgnoreCase)))
                {
                    Execute("ALTER TABLE \"" + map.TableName + "\" ADD COLUMN " + column.Declaration);
                }
            }

            foreach (Column column in map.Columns.Where(c => c.Indexed))
            {
                Execute(string.Format("CREATE INDEX IF NOT EXISTS \"{0}_{1}\" ON \"{0}\" (\"{1}\")", map.TableName, column.Name));
            }

            return 0;
        }

        /// <summary>
        /// Inserts the object into the table of its runtime type. An auto-increment key is left
        /// to SQLite (unless replacing) and written back into the object.
        /// </summary>
        public int Insert(object obj, string extra = "")
        {
            Mapping map = Mapping.Get(obj.GetType());
            bool replace = extra.IndexOf("REPLACE", StringComparison.OrdinalIgnoreCase) >= 0;
            List<Column> columns = map.Columns.Where(c => replace || !c.AutoIncrement).ToList();

            int count = Execute(string.Format("INSERT {0} INTO \"{1}\" ({2}) VALUES ({3})", extra, map.TableName,
                string.Join(",", columns.Select(c => "\"" + c.Name + "\"")), string.Join(",", columns.Select(c => "?"))),
                columns.Select(c => c.Get(obj)).ToArray());

            if (map.Key != null && map.Key.AutoIncrement)
            {
                map.Key.Set(obj, FromDb(QueryGeneric("SELECT last_insert_rowid()").rows[0].fields[0], map.Key.Type));
            }

            return count;
        }

        public int InsertAll(IEnumerable objects)
        {
            bool ownTransaction = !IsInTransaction;
            if (ownTransaction)
            {
                BeginTransaction();
            }

            int count = 0;
            foreach (object obj in objects)
            {
                count += Insert(obj);
            }

            if (ownTransaction)
            {
                Commit();
            }

            return count;
        }

        public int UpdateTable(object obj)
        {
            Mapping map = Mapping.Get(obj.GetType());
            List<Column> columns = map.Columns.Where(c => c != map.KeyOrThrow("update")).ToList();
            List<object> values = columns.Select(c => c.Get(obj)).ToList();
            values.Add(map.Key.Get(obj));

            return Execute(string.Format("UPDATE \"{0}\" SET {1} WHERE \"{2}\" = ?", map.TableName,
                string.Join(",", columns.Select(c => "\"" + c.Name + "\" = ?")), map.Key.Name), values.ToArray());
        }

        public int Delete<T>(T obj)
        {
            Mapping map = Mapping.Get(obj.GetType());
            return Execute(string.Format("DELETE FROM \"{0}\" WHERE \"{1}\" = ?", map.TableName, map.KeyOrThrow("delete").Name), map.Key.Get(obj));
        }

        private static SqliteConnection Open(string path)
        {
            SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder() { DataSource = path, Pooling = false }.ToString());
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Builds a command with the positional '?' placeholders numbered, as SQLite binds them by
        /// name here.
        /// </summary>
        private SqliteCommand Command(string query, object[] args)
        {
            Initialize(false);

            StringBuilder sql = new StringBuilder();
            char quote = '\0';
            int placeholders = 0;
            foreach (char c in query)
            {
                sql.Append(c);
                if (quote != '\0')
                {
                    quote = c == quote ? '\0' : quote;
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '?')
                {
                    sql.Append(++placeholders);
                }
            }

            SqliteCommand command = m_connection.CreateCommand();
            command.Transaction = m_transaction;
            command.CommandText = sql.ToString();
            for (int i = 0; args != null && i < args.Length && i < placeholders; i++)
            {
                command.Parameters.AddWithValue("?" + (i + 1), ToDb(args[i]));
            }

            return command;
        }

        private static object ToDb(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is Enum || value is bool)
            {
                return Convert.ToInt64(value);
            }
            if (value is float)
            {
                return (double)(float)value;
            }
            return value;
        }

        private static object FromDb(object value, Type type)
        {
            if (type.IsEnum)
            {
                long number;
                // Enums are read as integers; a text value reads as 0, as SQLite's int read gives.
                return Enum.ToObject(type, value is string ? (long.TryParse((string)value, out number) ? number : 0) : Convert.ToInt64(value));
            }
            if (type == typeof(bool))
            {
                return Convert.ToInt64(value, CultureInfo.InvariantCulture) == 1;
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private class Column
        {
            public string Name;
            public Type Type;
            public Func<object, object> Get;
            public Action<object, object> Set;
            public bool PrimaryKey;
            public bool AutoIncrement;
            public bool Indexed;

            public string Declaration
            {
                get
                {
                    Type type = Type.IsEnum ? typeof(int) : Type;
                    string sqlType;
                    if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte) || type == typeof(bool))
                    {
                        sqlType = "integer";
                    }
                    else if (type == typeof(float) || type == typeof(double))
                    {
                        sqlType = "float";
                    }
                    else if (type == typeof(string))
                    {
                        sqlType = "varchar(140)";
                    }
                    else
                    {
                        throw new NotSupportedException("Don't know about " + Type);
                    }

                    return "\"" + Name + "\" " + sqlType + (PrimaryKey ? " primary key" : string.Empty) + (AutoIncrement ? " autoincrement" : string.Empty);
                }
            }
        }

        private class Mapping
        {
            private static readonly Dictionary<Type, Mapping> s_mappings = new Dictionary<Type, Mapping>();

            public string TableName;
            public List<Column> Columns = new List<Column>();
            public Column Key;

            public static Mapping Get(Type type)
            {
                Mapping map;
                if (!s_mappings.TryGetValue(type, out map))
                {
                    map = new Mapping(type);
                    s_mappings[type] = map;
                }
                return map;
            }

            private Mapping(Type type)
            {
                TableName = type.Name;

                foreach (PropertyInfo info in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    // A setter of any visibility counts; it is looked up on the declaring class, as
                    // a private setter is not seen from a subclass.
                    MethodInfo setter = info.DeclaringType.GetProperty(info.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).GetSetMethod(true);
                    if (setter != null && info.GetIndexParameters().Length == 0)
                    {
                        Add(info, info.PropertyType, o => info.GetValue(o, null), (o, v) => setter.Invoke(o, new object[] { v }));
                    }
                }

                foreach (FieldInfo info in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    Add(info, info.FieldType, info.GetValue, info.SetValue);
                }

                Key = Columns.Find(c => c.PrimaryKey);
            }

            private void Add(MemberInfo info, Type type, Func<object, object> get, Action<object, object> set)
            {
                if (Attribute.IsDefined(info, typeof(IgnoreAttribute)) || Columns.Exists(c => c.Name == info.Name))
                {
                    return;
                }

                Columns.Add(new Column()
                {
                    Name = info.Name,
                    Type = type,
                    Get = get,
                    Set = set,
                    PrimaryKey = Attribute.IsDefined(info, typeof(PrimaryKeyAttribute)),
                    AutoIncrement = Attribute.IsDefined(info, typeof(AutoIncrementAttribute)),
                    Indexed = Attribute.IsDefined(info, typeof(IndexedAttribute))
                });
            }

            public Column KeyOrThrow(string action)
            {
                if (Key == null)
                {
                    throw new NotSupportedException("Cannot " + action + " " + TableName + ": it has no PK");
                }
                return Key;
            }
        }
    }
}
