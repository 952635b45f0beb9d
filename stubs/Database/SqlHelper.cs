// Stand-in for the MS.DataAccess library: the called members of SqlHelper, run on the SQLite
// database of SqlServerOnSqlite. Each SqlParameter is passed on by name and value.
using System;
using System.Data;
using System.Data.SqlClient;
using Mono.Data.Sqlite;

namespace MS.DataAccess
{
    public static class SqlHelper
    {
        public static string ConnectionString { get; set; }

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] parameters)
        {
            using (var connection = SqlServerOnSqlite.Open(connectionString))
            using (var command = CreateCommand(connection, commandType, commandText, parameters))
            {
                return command.ExecuteScalar();
            }
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] parameters)
        {
            using (var connection = SqlServerOnSqlite.Open(connectionString))
            using (var command = CreateCommand(connection, commandType, commandText, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] parameters)
        {
            using (var connection = SqlServerOnSqlite.Open(connectionString))
            using (var command = CreateCommand(connection, commandType, commandText, parameters))
            using (var adapter = new SqliteDataAdapter(command))
            {
                var dataSet = new DataSet();
                adapter.Fill(dataSet);
                return dataSet;
            }
        }

        private static SqliteCommand CreateCommand(SqliteConnection connection, CommandType commandType, string commandText, SqlParameter[] parameters)
        {
            var command = new SqliteCommand(commandText, connection) { CommandType = commandType };
            foreach (var parameter in parameters ?? new SqlParameter[0])
            {
                command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value ?? DBNull.Value);
            }
            return command;
        }
    }
}
