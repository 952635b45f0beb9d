// Stand-in for the SqlSugar library: the called members only. Queryable<T>() reads the table
// named after T from the SQLite database of SqlServerOnSqlite and filters it in memory.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MS.DataAccess;

namespace SqlSugar
{
    public enum DbType
    {
        SqlServer,
    }

    public enum InitKeyType
    {
        Attribute,
    }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        public DbType DbType { get; set; }
        public bool IsAutoCloseConnection { get; set; }
        public InitKeyType InitKeyType { get; set; }
    }

    public class SqlSugarClient
    {
        private readonly ConnectionConfig _config;

        public SqlSugarClient(ConnectionConfig config)
        {
            _config = config;
        }

        public SugarQueryable<T> Queryable<T>() where T : class, new()
        {
            return new SugarQueryable<T>(_config.ConnectionString);
        }
    }

    public class SugarQueryable<T> where T : class, new()
    {
        private readonly string _connectionString;
        private readonly List<Func<T, bool>> _filters = new List<Func<T, bool>>();

        public SugarQueryable(string connectionString)
        {
            _connectionString = connectionString;
        }

        public SugarQueryable<T> Where(Func<T, bool> predicate)
        {
            _filters.Add(predicate);
            return this;
        }

        public List<T> ToList()
        {
            // The table is always named after the class and columns match property names exactly;
            // SqlSugar honours SugarTable and SugarColumn attributes and puts Where into the SQL.
            DataTable table = SqlHelper.ExecuteDataset(_connectionString, CommandType.Text, "SELECT * FROM " + typeof(T).Name).Tables[0];
            var rows = new List<T>();
            foreach (DataRow row in table.Rows)
            {
                var item = new T();
                foreach (var property in typeof(T).GetProperties())
                {
                    if (table.Columns.Contains(property.Name) && row[property.Name] != DBNull.Value)
                    {
                        property.SetValue(item, Convert.ChangeType(row[property.Name], property.PropertyType));
                    }
                }
                rows.Add(item);
            }
            return rows.Where(x => _filters.All(f => f(x))).ToList();
        }
    }
}
