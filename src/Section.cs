/*
 * Loads every row that spscd_Section_SelectAll returns into a DataTable, using a connection opened
 * and disposed within each call. It reports the outcome through Result and returns null when
 * creating the connection, running the procedure or loading the rows throws.
 */
using MIROLIX.Flux.Result;
using System;
using System.Data.Common;

namespace MIROLIX.SCD.DataAccess
{
    /// <summary>
    /// Se encarga de acceder al origen de datos
    /// </summary>
    public class Section : CommonDataAccess
    {
        #region Constantes
        private const string spSelectAll = "spscd_Section_SelectAll";
        #endregion

        #region Atributos
        /// <summary>
        /// Campo que define el nombre de la clase concreta 
        /// </summary>
        protected string className;
        #endregion

        #region Constructores
        /// <summary>
        /// Constructor
        /// </summary>
        public Section() : base("CoreConnection")
        {
            // Built from the runtime type, giving MIROLIX.SCD.DataAccess.Section here, and used to
            // tag every FluxResult.
            className = string.Format("{0}.{1}", this.GetType().Namespace, 
                                                          this.GetType().Name);
        }
        #endregion

        #region Metodos

        /// <summary>
        /// Obtiene todos los registros
        /// </summary>
        /// <returns>Registros obtenidos</returns>
        public System.Data.DataTable SelectAll()
        {
            System.Data.DataTable dtTable = null;
            System.Data.IDataReader dr = null;
            // Declared outside the try blocks so the finally block can close the reader.
            DbCommand cmd = null;
            try
            {
                using (System.Data.Common.DbConnection cnn = this.wdba.Database.CreateConnection())
                {
                    try
                    {
                        cnn.Open();

                        try
                        {
                            // No values are passed to the procedure.
                            cmd = this.wdba.Database.GetStoredProcCommand(spSelectAll);
                            dr = this.wdba.Database.ExecuteReader(cmd);
                        }
                        catch (Exception execE)
                        {
                            // Command failures return null, and the finally block still runs with
                            // dr null.
                            Result = new FluxResult(className, execE);
                            return null;
                        }

                        dtTable = new System.Data.DataTable();
                        dtTable.Load(dr);
                        // Closed here on success; the finally block closes it if Load throws.
                        dr.Close();

                        Result = new FluxResult(className);
                    }
                    catch (Exception e)
                    {
                        Result = new FluxResult(className, e);
                        return null;
                    }
                    finally
                    {
                        // dr is null when ExecuteReader never returned.
                        if (dr != null) dr.Close();
                    }

                }

            }
            catch (Exception e)
            {
                // Reached when CreateConnection throws.
                Result = new FluxResult(className, e);
                return null;
            }

            return dtTable;

        }

        #endregion
    }
}
