/*
 * Reads and writes property definition rows through stored procedures called with positional
 * values on wdba.Database. The three select methods load a reader into a DataTable and return null
 * on failure. InsertOne, UpdateOne, ChangeStatus and DeleteOne run a non-query and return false on
 * failure. Each method opens and disposes its own connection and stores a FluxResult in Result,
 * with the caught exception when there is one, so callers read Result for the error detail. The
 * write methods are virtual, so a subclass can replace them.
 */
using System;
using System.Data.Common;
using MIROLIX.Flux.Result;
using MIROLIX.SCD.Entities;

namespace MIROLIX.SCD.DataAccess
{
    /// <summary>
    /// Se encarga de acceder al origen de datos
    /// </summary>
    public class PropertyDefinition : CommonDataAccess
    {
        #region Constantes
        private const string spSelectAll = "spscd_PropertyDefinition_SelectAll";
        private const string spSelectOne = "spscd_PropertyDefinition_SelectOne";
        private const string spDeleteOne = "spscd_PropertyDefinition_DeleteOne";
        private const string spInsertOne = "spscd_PropertyDefinition_InsertOne";
        private const string spUpdateOne = "spscd_PropertyDefinition_UpdateOne";
        private const string spChangeStatus = "spscd_PropertyDefinition_ChangeStatus";
        /// <summary>
        /// Takes the container name as its only value.
        /// </summary>
        private const string spSelectByContainerName= "spscd_PropertyDefinition_SelectByContainerName";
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
        public PropertyDefinition() : base("CoreConnection")
        {
            // Uses the runtime type, so this class gets MIROLIX.SCD.DataAccess.PropertyDefinition.
            // A subclass that overrides the virtual writers gets its own namespace and name.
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
            // Stays null until the load succeeds. Every failure path returns null before this
            // variable is returned.
            System.Data.DataTable dtTable = null;
            // Declared outside the try blocks so the finally block below can close it.
            System.Data.IDataReader dr = null;
            DbCommand cmd = null;
            try
            {
                // The using disposes the connection on every exit, including the early returns
                // inside it.
                using (System.Data.Common.DbConnection cnn = this.wdba.Database.CreateConnection())
                {
                    try
                    {
                        cnn.Open();

                        // Separates command build and execution failures from load failures. Both
                        // set Result with the exception and return null.
                        try
                        {
                            // spSelectAll is called with no values.
                            cmd = this.wdba.Database.GetStoredProcCommand(spSelectAll);
                            dr = this.wdba.Database.ExecuteReader(cmd);
                        }
                        catch (Exception execE)
                        {
                            Result = new FluxResult(className, execE);
                            return null;
                        }

                        dtTable = new System.Data.DataTable();
                        dtTable.Load(dr);
                        // Reached only if Load succeeds. On an exception the finally block closes
                        // the reader.
                        dr.Close();

                        // Result is built without an exception only here, after execution and load
                        // both succeeded.
                        Result = new FluxResult(className);
                    }
                    catch (Exception e)
                    {
                        Result = new FluxResult(className, e);
                        return null;
                    }
                    finally
                    {
                        // Runs on every exit from the middle try, including the returns in its
                        // catch blocks. dr is still null if ExecuteReader threw, hence the check.
                        if (dr != null) dr.Close();
                    }

                }

            }
            catch (Exception e)
            {
                // Catches CreateConnection failures, which happen before the middle try starts.
                Result = new FluxResult(className, e);
                return null;
            }

            return dtTable;

        }




        /// <summary>
        /// Returns the rows the procedure yields for containerName. A result with no rows gives an
        /// empty table, not null, because only an exception leads to null.
        /// </summary>
        public System.Data.DataTable SelectByContainerName(string containerName)
        {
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
                            // containerName is passed positionally as the only value.
                            cmd = this.wdba.Database.GetStoredProcCommand(spSelectByContainerName, containerName);
                            dr = this.wdba.Database.ExecuteReader(cmd);
                        }
                        catch (Exception execE)
                        {
                            Result = new FluxResult(className, execE);
                            return null;
                        }

                        dtTable = new System.Data.DataTable();
                        dtTable.Load(dr);
                        // Closed here on success; the finally block covers the paths where Load
                        // throws.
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
                        // dr is null when the command failed before a reader existed.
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
            // The method returns a DataTable, not a single row: every row spSelectOne yields for
            // codigo is loaded.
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
                            // codigo is passed as given, without a DBNull fallback.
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
                        // Closes the reader on both the success and failure paths of the middle
                        // try.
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
        /// Crea un registro
        /// </summary>
        /// <returns>Retorna true si la inserción fue exitosa</returns>
        public virtual bool InsertOne(SCDPropertyDefinition enti)
        {
            // Returns true only when ExecuteNonQuery finishes without throwing. Its affected-row
            // count is not read, so a statement that changes no row still yields true.
            try
            {
                using (System.Data.Common.DbConnection cnn = this.wdba.Database.CreateConnection())
                {
                    try
                    {
                        cnn.Open();

                        // Values are given by position without parameter names, so this order is
                        // what pairs each one with a procedure parameter. Each nullable member
                        // falls back to DBNull, and the object cast gives both sides of ?? a
                        // common type. IdPropertyDefinition and InsertDateTime are sent as they
                        // are.
                        DbCommand cmd = this.wdba.Database.GetStoredProcCommand(spInsertOne,
                            enti.IdPropertyDefinition,
                            enti.Name ?? (object)System.DBNull.Value,
                            enti.CodeName ?? (object)System.DBNull.Value,
                            enti.PropertyTypeCode ?? (object)System.DBNull.Value,
                            enti.PropertyValueSize ?? (object)System.DBNull.Value,
                            enti.Regex ?? (object)System.DBNull.Value,
                            enti.InsertDateTime,
                            enti.IdUserUpdate ?? (object)System.DBNull.Value,
                            enti.UpdateDateTime ?? (object)System.DBNull.Value,
                            enti.IsDisabled ?? (object)System.DBNull.Value);

                        // Any exception here skips the success Result and goes to the catch below,
                        // which returns false.
                        this.wdba.Database.ExecuteNonQuery(cmd);

                        Result = new FluxResult(className);
                    
                    }
                    catch (Exception e)
                    {
                        // Covers Open, command building and execution failures.
                        Result = new FluxResult(className, e);
                        return false;
                    }
                    finally
                    {
                    }

                }

            }
            catch (Exception e)
            {
                // Reached when CreateConnection throws.
                Result = new FluxResult(className, e);
                return false;
            }
            return true;

        }

        /// <summary>
        /// Actualiza un registro
        /// </summary>
        /// <returns>Retorna true si la actualización fue exitosa</returns>
        public virtual bool UpdateOne(SCDPropertyDefinition enti)
        {
            // Success is judged as in InsertOne: true only when nothing threw.
            try
            {
                using (System.Data.Common.DbConnection cnn = this.wdba.Database.CreateConnection())
                {
                    try
                    {
                        cnn.Open();

                        // Nine values instead of InsertOne's ten. InsertDateTime is not sent, so
                        // the positions from IdUserUpdate onward shift by one compared with the
                        // insert call.
                        DbCommand cmd = this.wdba.Database.GetStoredProcCommand(spUpdateOne,
                            enti.IdPropertyDefinition,
                            enti.Name ?? (object)System.DBNull.Value,
                            enti.CodeName ?? (object)System.DBNull.Value,
                            enti.PropertyTypeCode ?? (object)System.DBNull.Value,
                            enti.PropertyValueSize ?? (object)System.DBNull.Value,
                            enti.Regex ?? (object)System.DBNull.Value,
                            enti.IdUserUpdate ?? (object)System.DBNull.Value,
                            enti.UpdateDateTime ?? (object)System.DBNull.Value,
                            enti.IsDisabled ?? (object)System.DBNull.Value);

                        // The affected-row count is not checked, so an update that matches no row
                        // still returns true.
                        this.wdba.Database.ExecuteNonQuery(cmd);

                        Result = new FluxResult(className);
                    }
                    catch (Exception e)
                    {
                        // Open, command and execution failures return false with the exception in
                        // Result.
                        Result = new FluxResult(className, e);
                        return false;
                    }
                    finally
                    {
                    }

                }

            }
            catch (Exception e)
            {
                // Reached when CreateConnection throws.
                Result = new FluxResult(className, e);
                return false;
            }
            return true;

        }


        /// <summary>
        /// Sends id and status to spChangeStatus as two positional values. A true return means only
        /// that no exception occurred.
        /// </summary>
        public virtual bool ChangeStatus(string id, bool status)
        {
            try
            {
                using (System.Data.Common.DbConnection cnn = this.wdba.Database.CreateConnection())
                {
                    try
                    {
                        cnn.Open();

                        DbCommand cmd = this.wdba.Database.GetStoredProcCommand(spChangeStatus, id, status);

                        // As in the other writers, the affected-row count is not read.
                        this.wdba.Database.ExecuteNonQuery(cmd);

                        Result = new FluxResult(className);

                    }
                    catch (Exception e)
                    {
                        // Open, command and execution failures return false with the exception in
                        // Result.
                        Result = new FluxResult(className, e);
                        return false;
                    }
                    finally
                    {
                    }

                }

            }
            catch (Exception e)
            {
                // Reached when CreateConnection throws.
                Result = new FluxResult(className, e);
                return false;
            }
            return true;

        }

        /// <summary>
        /// Elimina un registro
        /// </summary>
        /// <returns>Retorna true si la eliminación fue exitosa</returns>
        public virtual bool DeleteOne(string id)
        {
            try
            {
                using (System.Data.Common.DbConnection cnn = this.wdba.Database.CreateConnection())
                {
                    try
                    {
                        cnn.Open();

                        // id is the only value passed to spDeleteOne.
                        DbCommand cmd = this.wdba.Database.GetStoredProcCommand(spDeleteOne, id);
                        
                        // Success is judged as in InsertOne, so deleting an id that matches no row
                        // still returns true.
                        this.wdba.Database.ExecuteNonQuery(cmd);

                        Result = new FluxResult(className);

                    }
                    catch (Exception e)
                    {
                        // Open, command and execution failures return false with the exception in
                        // Result.
                        Result = new FluxResult(className, e);
                        return false;
                    }
                    finally
                    {
                    }

                }
            }
            catch (Exception e)
            {
                // Reached when CreateConnection throws.
                Result = new FluxResult(className, e);
                return false;
            }
            return true;

        }
        #endregion
    }
}
