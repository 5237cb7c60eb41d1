// Stand-in for DevExpress.Xpo.DB (not served here): query results, column types and errors of the PostgreSQL data layer.
using System;

namespace DevExpress.Xpo.DB
{
    /// <summary>
    /// This stub has only SchemaAlreadyExists; DevExpress also defines DatabaseAndSchema,
    /// SchemaOnly and None.
    /// </summary>
    public enum AutoCreateOption
    {
        SchemaAlreadyExists
    }

    public enum DBColumnType
    {
        Unknown, Boolean, Byte, SByte, Char, Decimal, Double, Single, Int32, UInt32, Int16, UInt16, Int64, UInt64, String, DateTime, Guid, TimeSpan, ByteArray
    }

    public static class DBColumn
    {
        public static Type GetType(DBColumnType type)
        {
            if (type == DBColumnType.ByteArray)
                return typeof(byte[]);
            return Type.GetType("System." + type) ?? typeof(object);
        }
    }

    public static class ConnectionProviderSql
    {
        public static int GlobalDefaultCommandTimeout = 300;
    }

    public class SelectedData
    {
        public SelectStatementResult[] ResultSet;

        public SelectedData(params SelectStatementResult[] resultSet)
        {
            ResultSet = resultSet;
        }
    }

    public class SelectStatementResult
    {
        public SelectStatementResultRow[] Rows;

        public SelectStatementResult(SelectStatementResultRow[] rows)
        {
            Rows = rows;
        }
    }

    public class SelectStatementResultRow
    {
        public object[] Values;

        public SelectStatementResultRow(object[] values)
        {
            Values = values;
        }
    }
}

namespace DevExpress.Xpo.DB.Exceptions
{
    public class SqlExecutionErrorException : Exception
    {
        public SqlExecutionErrorException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }
}
