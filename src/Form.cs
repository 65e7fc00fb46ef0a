/*
 * Reads all form rows through one stored procedure and returns them as a DataTable, recording
 * success or the caught exception in the inherited Result. A null return means failure, while an
 * empty table means the procedure returned no rows.
 */
namespace MIROLIX.SCD.DataAccess
{
    using System;
    using System.Data;
    using System.Data.Common;
    using MIROLIX.Flux.Result;

    /// <summary>
    /// Clase de acceso a datos estilo SP para la tabla Forms
    /// </summary>
    public class Form : CommonDataAccess
    {
        /// <summary>
        /// Query SP
        /// </summary>
        private const string spSelectAll = "spscd_Form_SelectAll";
        /// <summary>
        /// string className
        /// </summary>
        protected string className;

        /// <summary>
        /// Metodo Constructor de la clase
        /// </summary>
        public Form()
            : base("CoreConnection")
        {
            // The runtime type name, MIROLIX.SCD.DataAccess.Form here, tags each FluxResult this
            // class creates.
            this.className = string.Format("{0}.{1}", this.GetType().Namespace, this.GetType().Name);
        }

        /// <summary>
        /// Metodo Select
        /// </summary>
        /// <returns>DataTable</returns>
        public DataTable SelectAll()
        {
            DataTable dt = null;
            // The outer catch sees failures in creating, opening and disposing the connection; the
            // inner catch sees command and loading failures. Both store the exception and return
            // null.
            try
            {
                using (DbConnection connection = wdba.Database.CreateConnection())
                {
                    try
                    {
                        connection.Open();
                        try
                        {
                            DbCommand dbCommand = wdba.Database.GetStoredProcCommand(spSelectAll);
                            using IDataReader reader = wdba.Database.ExecuteReader(dbCommand); // Código SP
                            dt = new DataTable();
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
                return null;
            }
            return dt;
        }
    }
}
