using System;
using System.Data.SQLite;
using System.IO;

namespace LorlaTec.Common
{
    /// <summary>
    /// Runs SQL on the program's SQLite database, LorlaTec.db beside the program; the file is
    /// created on first use.
    /// </summary>
    public static class SQLiteHelper
    {
        private static readonly string ConnectionString = new SQLiteConnectionStringBuilder
        {
            DataSource = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LorlaTec.db")
        }.ToString();

        /// <summary>
        /// Runs one statement, binding the parameters in order to its ? placeholders, and returns
        /// the number of rows it changed.
        /// </summary>
        public static int ExecuteNonQuery(string sql, params object[] parameters)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            using (var command = new SQLiteCommand(sql, connection))
            {
                foreach (object value in parameters)
                {
                    command.Parameters.Add(new SQLiteParameter { Value = value });
                }
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs one query, binding the parameters as ExecuteNonQuery does, and returns its rows.
        /// </summary>
        public static System.Data.DataTable ExecuteDataTable(string sql, params object[] parameters)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            using (var command = new SQLiteCommand(sql, connection))
            {
                foreach (object value in parameters)
                {
                    command.Parameters.Add(new SQLiteParameter { Value = value });
                }
                var table = new System.Data.DataTable();
                new SQLiteDataAdapter(command).Fill(table);
                return table;
            }
        }
    }
}
