// Stand-in for SQL Server: the database is a SQLite file opened through Mono.Data.Sqlite, with the
// T-SQL functions that the site's SQL uses (GETDATE, CONVERT, NVARCHAR(n)) registered on it.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace MS.DataAccess
{
    internal static class SqlServerOnSqlite
    {
        static SqlServerOnSqlite()
        {
            SqliteFunction.RegisterFunction(typeof(GetDate));
            SqliteFunction.RegisterFunction(typeof(Convert));
            SqliteFunction.RegisterFunction(typeof(NVarChar));
        }

        /// <summary>
        /// Opens a connection on which the functions are registered.
        /// </summary>
        public static SqliteConnection Open(string connectionString)
        {
            var connection = new SqliteConnection(connectionString);
            connection.Open();
            return connection;
        }

        [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        private class GetDate : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// NVARCHAR(n) as the first argument of CONVERT names the target type.
        /// </summary>
        [SqliteFunction(Name = "NVARCHAR", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class NVarChar : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return "NVARCHAR";
            }
        }

        /// <summary>
        /// CONVERT(type, value[, style]): style 120 formats a date as yyyy-mm-dd hh:mi:ss; other
        /// values are returned as text.
        /// </summary>
        [SqliteFunction(Name = "CONVERT", Arguments = -1, FuncType = FunctionType.Scalar)]
        private class Convert : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime date;
                if (args.Length > 2 && System.Convert.ToInt32(args[2]) == 120
                    && DateTime.TryParse(System.Convert.ToString(args[1], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                }
                return System.Convert.ToString(args[1], CultureInfo.InvariantCulture);
            }
        }
    }
}
