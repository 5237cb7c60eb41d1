// Stand-in for DevExpress XPO (not served here): persistent objects and queries on PostgreSQL through Npgsql.
// A class is a table of its name, a property a column; a property of a persistent class holds that class's key.
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;
using Npgsql;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DevExpress.Xpo
{
    public class SimpleDataLayer
    {
        public string ConnectionString { get; set; }
    }

    public static class XpoDefault
    {
        public static SimpleDataLayer DataLayer { get; set; }

        /// <summary>
        /// This stub only removes the XpoProvider key, keeps the rest as an Npgsql connection
        /// string and opens nothing. DevExpress builds a working data layer and chooses its
        /// provider by that key.
        /// </summary>
        public static SimpleDataLayer GetDataLayer(string connectionString, AutoCreateOption autoCreateOption)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            builder.Remove("XpoProvider");
            return new SimpleDataLayer { ConnectionString = builder.ConnectionString };
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }

    public class XPLiteObject
    {
        public XPLiteObject(Session session)
        {
            Session = session;
        }

        public Session Session { get; }
    }

    public class XPCollection<T> : List<T>
    {
        /// <summary>
        /// Here the rows are queried once at construction and copied into the list; a DevExpress
        /// XPCollection loads lazily on first access.
        /// </summary>
        public XPCollection(Session session, CriteriaOperator criteria) : base(session.Load(typeof(T), (BinaryOperator)criteria).Cast<T>())
        {
        }
    }

    public class Session : IDisposable
    {
        public string ConnectionString { get; } = XpoDefault.DataLayer.ConnectionString;

        /// <summary>
        /// Each call here queries the database and builds a new object; a DevExpress Session
        /// returns the instance it already holds for that key.
        /// </summary>
        public T GetObjectByKey<T>(object key)
        {
            return (T)GetObjectByKey(typeof(T), key);
        }

        public T FindObject<T>(CriteriaOperator criteria)
        {
            return (T)Load(typeof(T), (BinaryOperator)criteria).FirstOrDefault();
        }

        public SelectedData ExecuteQueryWithMetadata(string sql)
        {
            // The T-SQL call "EXEC name @P=v, ..." runs as the PostgreSQL function call "SELECT * FROM name(P => v, ...)"
            Match exec = Regex.Match(sql, @"^\s*EXEC\s+(\S+)(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (exec.Success)
                sql = string.Format("SELECT * FROM {0}({1})", exec.Groups[1].Value, Regex.Replace(exec.Groups[2].Value, @"@(\w+)\s*=", "$1 =>"));

            List<SelectStatementResultRow> columns = new List<SelectStatementResultRow>();
            List<SelectStatementResultRow> rows = new List<SelectStatementResultRow>();
            Execute(sql, null, reader =>
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    Type type = reader.GetFieldType(i);
                    DBColumnType columnType;
                    Enum.TryParse(type == typeof(byte[]) ? "ByteArray" : type.Name, out columnType);
                    columns.Add(new SelectStatementResultRow(new object[] { reader.GetName(i), reader.GetDataTypeName(i), columnType.ToString() }));
                }
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(new SelectStatementResultRow(values.Select(v => v is DBNull ? null : v).ToArray()));
                }
            });
            return new SelectedData(new SelectStatementResult(columns.ToArray()), new SelectStatementResult(rows.ToArray()));
        }

        internal object GetObjectByKey(Type type, object key)
        {
            PropertyInfo keyProperty = type.GetProperties().First(p => p.IsDefined(typeof(KeyAttribute)));
            return Load(type, new BinaryOperator(keyProperty.Name, key)).FirstOrDefault();
        }

        internal List<object> Load(Type type, BinaryOperator criteria)
        {
            List<Dictionary<string, object>> records = new List<Dictionary<string, object>>();
            Execute(string.Format("SELECT * FROM \"{0}\" WHERE \"{1}\" = @p", type.Name, criteria.PropertyName), criteria.Value, reader =>
            {
                while (reader.Read())
                    records.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue));
            });

            List<object> objects = new List<object>();
            foreach (Dictionary<string, object> record in records)
            {
                object obj = Activator.CreateInstance(type, this);
                foreach (PropertyInfo property in type.GetProperties().Where(p => p.CanWrite))
                {
                    object value = record[property.Name] is DBNull ? null : record[property.Name];
                    if (value != null && typeof(XPLiteObject).IsAssignableFrom(property.PropertyType))
                        value = GetObjectByKey(property.PropertyType, value);
                    property.SetValue(obj, value);
                }
                objects.Add(obj);
            }
            return objects;
        }

        private void Execute(string sql, object parameter, Action<NpgsqlDataReader> read)
        {
            try
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                {
                    connection.Open();
                    command.CommandTimeout = ConnectionProviderSql.GlobalDefaultCommandTimeout;
                    if (parameter != null)
                        command.Parameters.AddWithValue("p", parameter);
                    using (NpgsqlDataReader reader = command.ExecuteReader())
                        read(reader);
                }
            }
            catch (NpgsqlException ex)
            {
                throw new SqlExecutionErrorException(ex);
            }
        }

        /// <summary>
        /// Dispose is empty here because each query opens and closes its own connection; a
        /// DevExpress Session disconnects on Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class XPDataView : IEnumerable
    {
        private List<object[]> rows = new List<object[]>();

        public DataViewPropertiesCollection Properties { get; } = new DataViewPropertiesCollection();

        public string FilterString { get; set; }

        public DataViewRecord this[int index] => Records.ElementAt(index);

        private IEnumerable<DataViewRecord> Records
        {
            get
            {
                BinaryOperator filter = (BinaryOperator)CriteriaOperator.Parse(FilterString);
                return rows.Select(values => new DataViewRecord(this, values)).Where(r => filter == null || Equals(r[filter.PropertyName], filter.Value));
            }
        }

        /// <summary>
        /// valueType is ignored in this stub; DevExpress keeps it as the property's ValueType.
        /// </summary>
        public void AddProperty(string name, Type valueType)
        {
            Properties.Add(new DataViewProperty { Name = name });
        }

        public void LoadData(SelectedData data)
        {
            rows.AddRange(data.ResultSet[0].Rows.Select(r => r.Values));
        }

        public IEnumerator GetEnumerator()
        {
            return Records.GetEnumerator();
        }
    }

    public class DataViewProperty
    {
        public string Name { get; set; }
    }

    public class DataViewPropertiesCollection : List<DataViewProperty>
    {
        public DataViewProperty this[string name] => Find(p => p.Name == name);
    }

    public class DataViewRecord
    {
        private XPDataView view;
        private object[] values;

        public DataViewRecord(XPDataView view, object[] values)
        {
            this.view = view;
            this.values = values;
        }

        public object this[string name] => values[view.Properties.IndexOf(view.Properties[name])];
    }
}
