// Stand-in for the Data Access Application Block's DatabaseFactory (the block is not served on NuGet):
// a Database for a connection string of the caller's configuration (App.config's connectionStrings).
namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    using System.Configuration;

    public static class DatabaseFactory
    {
        /// <summary>
        /// The Database of the named connection string.
        /// </summary>
        public static Database CreateDatabase(string name)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
            if (settings == null)
            {
                throw new ConfigurationErrorsException("No connection string named " + name + " in the configuration.");
            }
            return new Database(settings.ConnectionString);
        }
    }
}
