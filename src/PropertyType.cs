/*
 * Reads property type rows through two stored procedures into DataTables. Each call opens its own
 * connection, sets Result with or without the caught exception, and returns null on any failure,
 * in the same way as PropertyDefinition's select methods.
 */
using MIROLIX.Flux.Result;
using System;
using System.Data.Common;

namespace MIROLIX.SCD.DataAccess
{
    /// <summary>
    /// Se encarga de acceder al origen de datos
    /// </summary>
    public class PropertyType : CommonDataAccess
    {
        #region Constantes
        private const string spSelectAll = "spscd_PropertyType_SelectAll";
        private const string spSelectOne = "spscd_PropertyType_SelectOne";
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
        public PropertyType() : base("CoreConnection")
        {
            // Built from the runtime type, giving MIROLIX.SCD.DataAccess.PropertyType here or a
            // subclass's own name, and used to tag every FluxResult.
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
            // Stays null until the load succeeds, and every failure path returns null first.
            System.Data.DataTable dtTable = null;
            // Declared outside the try blocks so the finally block can close it.
            System.Data.IDataReader dr = null;
            DbCommand cmd  = null;
            try
            {
                using (System.Data.Common.DbConnection cnn = this.wdba.Database.CreateConnection())
                {
                    try
                    {
                        // An Open failure goes to the middle catch, and the finally block then
                        // finds dr null.
                        cnn.Open();

                        try
                        {
                            // spSelectAll is called with no values.
                            cmd = this.wdba.Database.GetStoredProcCommand(spSelectAll);
                            dr = this.wdba.Database.ExecuteReader(cmd);
                        }
                        catch (Exception execE)
                        {
                            // Command build and execution failures return null here, and the
                            // finally block still runs.
                            Result = new FluxResult(className, execE);
                            return null;
                        }

                        dtTable = new System.Data.DataTable();
                        dtTable.Load(dr);
                        // If Load fails, the outer catch reports it and returns null, and the
                        // finally block closes the reader.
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
                        // Closes the reader on every exit from the middle try when a reader was
                        // created.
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

        /// <summary>
        /// Selecciona un registro
        /// </summary>
        public System.Data.DataTable SelectOne(string codigo)
        {
            // A result with no rows gives an empty table rather than null.
            System.Data.DataTable dtTable = null;
            System.Data.IDataReader dr = null;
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
                            // codigo is the only positional value. Every row the procedure yields
                            // is loaded, not just the first.
                            cmd = this.wdba.Database.GetStoredProcCommand(spSelectOne, codigo);
                            dr = this.wdba.Database.ExecuteReader(cmd);
                        }
                        catch (Exception execE)
                        {
                            Result = new FluxResult(className, execE);
                            return null;
                        }

                        dtTable = new System.Data.DataTable();
                        dtTable.Load(dr);
                        // Closed here on success; the finally block covers the failure paths.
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
