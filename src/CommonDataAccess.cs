namespace MIROLIX.SCD.DataAccess
{
    using Microsoft.Practices.EnterpriseLibrary.Data;
    using MIROLIX.Flux.Result;

    /// <summary>
    /// Clase base de las clases de acceso a datos: da la base de datos de la conexión y el resultado de la última llamada
    /// </summary>
    public class CommonDataAccess
    {
        /// <summary>
        /// Acceso a la base de datos de la conexión
        /// </summary>
        protected WrapperDataBaseAccess wdba;

        /// <summary>
        /// Resultado de la última llamada
        /// </summary>
        public FluxResult Result { get; protected set; }

        /// <summary>
        /// Metodo Constructor de la clase
        /// </summary>
        /// <param name="connectionName">Nombre de la cadena de conexión en la configuración</param>
        public CommonDataAccess(string connectionName)
        {
            this.wdba = new WrapperDataBaseAccess(connectionName);
        }
    }

    /// <summary>
    /// Envoltura de la base de datos del Data Access Application Block para un nombre de conexión
    /// </summary>
    public class WrapperDataBaseAccess
    {
        /// <summary>
        /// Base de datos de la conexión
        /// </summary>
        public Database Database { get; private set; }

        /// <summary>
        /// Metodo Constructor de la clase
        /// </summary>
        /// <param name="connectionName">Nombre de la cadena de conexión en la configuración</param>
        public WrapperDataBaseAccess(string connectionName)
        {
            this.Database = DatabaseFactory.CreateDatabase(connectionName);
        }
    }
}
