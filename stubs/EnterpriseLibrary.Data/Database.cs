// Stand-in for the Data Access Application Block's Database (the block is not served on NuGet):
// only the members that the library calls, doing the work through System.Data.SqlClient.
namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;

    /// <summary>
    /// A SQL Server database named by a connection string.
    /// </summary>
    public class Database
    {
        private readonly string connectionString;

        public Database(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// A new, closed connection to this database.
        /// </summary>
        public DbConnection CreateConnection()
        {
            return new SqlConnection(this.connectionString);
        }

        /// <summary>
        /// A command for the stored procedure. With values, its parameters are derived from the
        /// server and the values are bound to them by position.
        /// </summary>
        public DbCommand GetStoredProcCommand(string storedProcedureName, params object[] parameterValues)
        {
            SqlCommand command = new SqlCommand(storedProcedureName) { CommandType = CommandType.StoredProcedure };
            if (parameterValues.Length > 0)
            {
                using (SqlConnection connection = (SqlConnection)this.CreateConnection())
                {
                    connection.Open();
                    command.Connection = connection;
                    SqlCommandBuilder.DeriveParameters(command);
                    command.Connection = null;
                }
                for (int i = 0; i < parameterValues.Length; i++)
                {
                    command.Parameters[i].Value = parameterValues[i];
                }
            }
            return command;
        }

        /// <summary>
        /// Runs the command on a connection of its own, which closes with the reader.
        /// </summary>
        public IDataReader ExecuteReader(DbCommand command)
        {
            DbConnection connection = this.CreateConnection();
            try
            {
                connection.Open();
                command.Connection = connection;
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Runs the command on a connection of its own and returns the rows affected.
        /// </summary>
        public int ExecuteNonQuery(DbCommand command)
        {
            using (DbConnection connection = this.CreateConnection())
            {
                connection.Open();
                command.Connection = connection;
                return command.ExecuteNonQuery();
            }
        }
    }
}
