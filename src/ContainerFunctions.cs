namespace MIROLIX.SCD.DataAccess
{
    using System;
    using System.Data;
    using System.Data.Common;
    using MIROLIX.Flux.Result;

    /// <summary>
    /// Clase de acceso a datos estilo SP para funciones sobre Containers
    /// </summary>
    public class ContainerFunctions : CommonDataAccess
    {
        /// <summary>
        /// Query SP
        /// </summary>
        private const string spSelectDataFromContainer = "spscd_FindDataTableFromXMLFiltered";
        /// <summary>
        /// string className
        /// </summary>
        protected string className;
        /// <summary>
        /// Metodo Constructor de la clase
        /// </summary>
        public ContainerFunctions()
            : base("CoreConnection")
        {
            // The full name identifies this class in every FluxResult it records, so callers can
            // tell which data-access class produced a success or an error.
            this.className = string.Format("{0}.{1}", this.GetType().Namespace, this.GetType().Name);
        }

        /// <summary>
        /// Metodo Select
        /// </summary>
        /// <param name="containerCodeName">containerCodeName de la Entidad a seleccionar</param>
        /// <param name="condition">condition de la Entidad a seleccionar</param>
        /// <returns>DataTable</returns>
        public DataTable SelectDataFromContainer(string containerCodeName, string condition)
        {
            DataTable dt = null;
            try
            {
                // The connection opened here is only disposed at the end of the block; the command
                // runs through the Database object, which manages its own connection.
                using (DbConnection connection = wdba.Database.CreateConnection())
                {
                    try
                    {
                        connection.Open();
                        try
                        {
                            // Arguments bind by position to the procedure's discovered parameters,
                            // so containerCodeName must come first and condition second.
                            DbCommand dbCommand = wdba.Database.GetStoredProcCommand(spSelectDataFromContainer, containerCodeName, condition);
                            using IDataReader reader = wdba.Database.ExecuteReader(dbCommand); // Código SP
                            dt = new DataTable();
                            dt.Load(reader);
                            reader.Close();
                            this.Result = new FluxResult(className);
                        }
                        catch (Exception ex)
                        {
                            // Failure is reported both by a null return and by Result carrying the
                            // exception; callers must check one of them, since nothing is thrown.
                            this.Result = new FluxResult(this.className, ex);
                            return null;
                        }
                    }
                    finally
                    {
                        /* Do Nothing */
                    }
                }
            }
            catch (Exception ex)
            {
                this.Result = new FluxResult(this.className, ex);
                return null;
            }
            // On success dt holds every row the procedure returned, and may be empty but not null.
            return dt;
        }
    }
}
