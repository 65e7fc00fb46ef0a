/*
 * Fetches the history rows tied to one report id by calling a single stored procedure and loading
 * its result set into a new DataTable. The id is the only positional argument and is passed
 * unchanged, with no mapping of null to DBNull. Every path sets the inherited Result, including
 * the exception on failure, so callers check for null or inspect Result.
 */
namespace MIROLIX.SCD.DataAccess
{
    using System;
    using System.Data;
    using System.Data.Common;
    using Entities;
    using MIROLIX.Flux.Result;

    /// <summary>
    /// Clase de acceso a datos estilo SP para la tabla HistoryReport
    /// </summary>
    public class HistoryReport : CommonDataAccess
    {
        /// <summary>
        /// Query SP
        /// </summary>
        private const string spSelectHistoryByReport = "spscd_htRLSReport_SelectByReport";
        /// <summary>
        /// string className
        /// </summary>
        protected string className;

        /// <summary>
        /// Metodo Constructor de la clase
        /// </summary>
        public HistoryReport()
            : base("CoreConnection")
        {
            // Resolves to MIROLIX.SCD.DataAccess.HistoryReport unless a subclass is instantiated.
            this.className = string.Format("{0}.{1}", this.GetType().Namespace, this.GetType().Name);
        }

        /// <summary>
        /// Metodo Select
        /// </summary>
        /// <param name="IdReport">IdReport de la Entidad a seleccionar</param>
        /// <returns>DataTable</returns>
        public DataTable SelectByReport(string IdReport)
        {
            DataTable dt = null;
            try
            {
                using (DbConnection connection = wdba.Database.CreateConnection())
                {
                    try
                    {
                        connection.Open();
                        try
                        {
                            DbCommand dbCommand = wdba.Database.GetStoredProcCommand(spSelectHistoryByReport, IdReport);
                            using IDataReader reader = wdba.Database.ExecuteReader(dbCommand); // Código SP
                            dt = new DataTable();
                            // A report with no history loads as a table with zero rows and is
                            // returned, not null.
                            dt.Load(reader);
                            reader.Close();
                            this.Result = new FluxResult(className);
                        }
                        catch (Exception ex)
                        {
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
                // Null signals failure here; the exception is kept only in Result, not rethrown.
                return null;
            }
            return dt;
        }
    }
}
