// Stand-in for the external equipment framework (Aitex.Core.RT.DBCore): the database through Npgsql.
// Initialize creates the database if it is missing and applies the schema file.
using System;
using System.IO;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using Npgsql;

namespace Aitex.Core.RT.DBCore
{
    public class DatabaseManager : Singleton<DatabaseManager>
    {
        private string _connectionString;

        public void Initialize(string connectionString, string dbName, string sqlModelFile)
        {
            try
            {
                using (var server = new NpgsqlConnection(connectionString))
                {
                    server.Open();
                    using (var exists = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = @name", server))
                    {
                        exists.Parameters.AddWithValue("name", dbName);
                        if (exists.ExecuteScalar() == null)
                        {
                            using (var create = new NpgsqlCommand($"CREATE DATABASE \"{dbName}\"", server))
                                create.ExecuteNonQuery();
                        }
                    }
                }

                _connectionString = new NpgsqlConnectionStringBuilder(connectionString) { Database = dbName }.ConnectionString;
                using (var connection = new NpgsqlConnection(_connectionString))
                {
                    connection.Open();
                    using (var model = new NpgsqlCommand(File.ReadAllText(sqlModelFile), connection))
                        model.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _connectionString = null;
                LOG.Write(ex);
            }
        }

        /// <summary>Runs one statement with positional parameters @p0, @p1, …; nothing happens without a database.</summary>
        internal void Execute(string sql, params object[] args)
        {
            if (_connectionString == null)
                return;
            try
            {
                using (var connection = new NpgsqlConnection(_connectionString))
                using (var command = new NpgsqlCommand(sql, connection))
                {
                    for (int i = 0; i < args.Length; i++)
                        command.Parameters.AddWithValue("p" + i, args[i] ?? DBNull.Value);
                    connection.Open();
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }
        }

        public void Terminate() { _connectionString = null; }
    }
}
