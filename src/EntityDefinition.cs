/*
 * Exposes the entity-definition stored procedures through the same pattern used for containers:
 * each method opens a connection, builds a procedure command from a name constant and positional
 * values, runs it, and records the outcome in the inherited Result. Readers return a freshly
 * loaded DataTable, or null on any exception. Writers return true or false and ignore affected-row
 * counts. DeleteNotUpdated takes a container id and a single string of definition ids and leaves
 * it to the procedure to split and apply that string. Calls share no state apart from className
 * and Result.
 */
namespace MIROLIX.SCD.DataAccess
{
    using System;
    using System.Data;
    using System.Data.Common;
    using Entities;
    using MIROLIX.Flux.Result;

    /// <summary>
    /// Clase de acceso a datos estilo SP para la tabla EntityDefinitions
    /// </summary>
    public class EntityDefinition : CommonDataAccess
    {
        /// <summary>
        /// Query SP
        /// </summary>
        private const string spSelectAll = "spscd_EntityDefinition_SelectAll";
        /// <summary>
        /// Query SP
        /// </summary>
        private const string spSelectOne = "spscd_EntityDefinition_SelectOne";
        /// <summary>
        /// Query SP
        /// </summary>
        private const string spDeleteOne = "spscd_EntityDefinition_DeleteOne";
        /// <summary>
        /// Query SP
        /// </summary>
        private const string spInsertOne = "spscd_EntityDefinition_Insert";
        /// <summary>
        /// Query SP
        /// </summary>
        private const string spUpdateOne = "spscd_EntityDefinition_UpdateOne_Or_Insert";
        /// <summary>
        /// Query SP
        /// </summary>
        private const string spSelectByIdContainer = "spscd_EntityDefinition_SelectByIdContainer";
        /// <summary>
        /// Query SP
        /// </summary>
        private const string spDeleteNotUpdated = "spscd_EntityDefinition_DeleteNotUpdated";
        /// <summary>
        /// string className
        /// </summary>
        protected string className;

        /// <summary>
        /// Metodo Constructor de la clase
        /// </summary>
        public EntityDefinition()
            : base("CoreConnection")
        {
            // Uses the runtime type, giving MIROLIX.SCD.DataAccess.EntityDefinition here and the
            // subclass name in any derived class.
            this.className = string.Format("{0}.{1}", this.GetType().Namespace, this.GetType().Name);
        }

        /// <summary>
        /// Metodo Select
        /// </summary>
        /// <returns>DataTable</returns>
        public DataTable SelectAll()
        {
            // Stays null until the reader is open; every failure path returns null, so callers
            // treat null as failure and an empty table as a result with no rows.
            DataTable dt = null;
            // Two layers of catch: the outer one sees connection creation, opening and disposal
            // failures, the inner one sees command, execution and loading failures, and both store
            // the exception in Result before returning null.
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
                            // Load consumes the whole reader before it is closed; if Load throws,
                            // the using declaration closes the reader.
                            dt.Load(reader);
                            reader.Close();
                            // Success is recorded only after Load and Close have both completed.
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
                // Reached when the connection cannot be created or opened, or its disposal throws;
                // the exception is kept in Result rather than rethrown.
                return null;
            }
            return dt;
        }

        /// <summary>
        /// Metodo Select
        /// </summary>
        /// <param name="IdContainer">IdContainer de la Entidad a seleccionar</param>
        /// <returns>DataTable</returns>
        public DataTable SelectByIdContainer(String IdContainer)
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
                            // Filters by container id; a container with no definitions yields an
                            // empty table, not null.
                            DbCommand dbCommand = wdba.Database.GetStoredProcCommand(spSelectByIdContainer, IdContainer);
                            using IDataReader reader = wdba.Database.ExecuteReader(dbCommand); // Código SP
                            dt = new DataTable();
                            dt.Load(reader);
                            reader.Close();
                            this.Result = new FluxResult(className);
                        }
                        catch (Exception ex)
                        {
                            this.Result = new FluxResult(this.className, ex);
                            // Any failure after the connection opens ends here; the caller sees
                            // null and finds the exception in Result.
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

        /// <summary>
        /// Metodo Select
        /// </summary>
        /// <param name="codigo">Código de la Entidad a seleccionar</param>
        /// <returns>DataTable</returns>
        public DataTable SelectOne(string codigo)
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
                            // The code is passed as it is, without mapping null to DBNull.
                            DbCommand dbCommand = wdba.Database.GetStoredProcCommand(spSelectOne, codigo);
                            using IDataReader reader = wdba.Database.ExecuteReader(dbCommand); // Código SP
                            dt = new DataTable();
                            // A code that matches nothing yields zero rows; if the procedure
                            // returns several rows, all of them are loaded.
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

        /// <summary>
        /// Metodo Insert
        /// </summary>
        /// <param name="ent">Entidad a Insertar</param>
        /// <returns><value>true</value> si el query es exitoso, <value>false</value> si falla.</returns>
        public virtual bool InsertOne(SCDEntityDefinition ent)
        {
            // Same two-layer handling as the readers, but failures return false instead of null.
            try
            {
                using (DbConnection connection = wdba.Database.CreateConnection())
                {
                    try
                    {
                        connection.Open();
                        try
                        {
                            // Twelve values in positional order, and IdEntityDefinition is not
                            // among them. Order and InsertDateTime are passed as they are, while
                            // every other field is mapped from null to DBNull; for example,
                            // IsRequired null reaches the procedure as DBNull.Value.
                            DbCommand dbCommand = wdba.Database.GetStoredProcCommand(spInsertOne, ent.IdContainer ?? (object)DBNull.Value, ent.IdPropertyDefinition ?? (object)DBNull.Value, ent.IsRequired ?? (object)DBNull.Value, ent.Regex ?? (object)DBNull.Value, ent.IsUnique ?? (object)DBNull.Value, ent.IsIndex ?? (object)DBNull.Value, ent.Order, ent.SectionCodeName ?? (object)DBNull.Value, ent.InsertDateTime, ent.IdUserUpdate ?? (object)DBNull.Value, ent.UpdateDateTime ?? (object)DBNull.Value, ent.IsDisabled ?? (object)DBNull.Value);
                            // The row count is discarded, so true means only that nothing threw.
                            wdba.Database.ExecuteNonQuery(dbCommand); // Código SP
                            this.Result = new FluxResult(className);
                        }
                        catch (Exception ex)
                        {
                            this.Result = new FluxResult(this.className, ex);
                            return false;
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
                return false;
            }
            return true;
        }

        /// <summary>
        /// Metodo Update
        /// </summary>
        /// <param name="enti">Entidad a actualizar</param>
        /// <returns><value>true</value> si el query es exitoso, <value>false</value> si falla</returns>
        public virtual bool UpdateOne(SCDEntityDefinition enti)
        {
            try
            {
                using (DbConnection connection = wdba.Database.CreateConnection())
                {
                    try
                    {
                        connection.Open();
                        try
                        {
                            // Thirteen values, starting with IdEntityDefinition. Only IdContainer,
                            // IdPropertyDefinition, IsRequired, Regex, IsUnique and
                            // SectionCodeName are mapped from null to DBNull. IdEntityDefinition,
                            // IsIndex, Order, InsertDateTime, IdUserUpdate, UpdateDateTime and
                            // IsDisabled are passed as they are, so their null handling differs
                            // from InsertOne.
                            DbCommand dbCommand = wdba.Database.GetStoredProcCommand(spUpdateOne, enti.IdEntityDefinition, enti.IdContainer ?? (object)DBNull.Value, enti.IdPropertyDefinition ?? (object)DBNull.Value, enti.IsRequired ?? (object)DBNull.Value, enti.Regex ?? (object)DBNull.Value, enti.IsUnique ?? (object)DBNull.Value, enti.IsIndex, enti.Order, enti.SectionCodeName ?? (object)DBNull.Value, enti.InsertDateTime, enti.IdUserUpdate, enti.UpdateDateTime, enti.IsDisabled);
                            wdba.Database.ExecuteNonQuery(dbCommand); // Código SP
                            this.Result = new FluxResult(className);
                        }
                        catch (Exception ex)
                        {
                            this.Result = new FluxResult(this.className, ex);
                            return false;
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
                return false;
            }
            // Reached only when no exception was raised; nothing here confirms that a row changed.
            return true;
        }

        /// <summary>
        /// Metodo Delete
        /// </summary>
        /// <param name="id">ID de la Entidad a eliminar</param>
        /// <returns><value>true</value> si el query es exitoso, <value>false</value> si falla</returns>
        public virtual bool DeleteOne(string id)
        {
            try
            {
                using (DbConnection connection = wdba.Database.CreateConnection())
                {
                    try
                    {
                        connection.Open();
                        try
                        {
                            // An id with no matching row still yields true if the procedure raises
                            // no error.
                            DbCommand dbCommand = wdba.Database.GetStoredProcCommand(spDeleteOne, id);
                            wdba.Database.ExecuteNonQuery(dbCommand); // Código SP
                            this.Result = new FluxResult(className);
                        }
                        catch (Exception ex)
                        {
                            this.Result = new FluxResult(this.className, ex);
                            return false;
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
                return false;
            }
            return true;
        }

        /// <summary>
        /// Metodo para eliminar los registros que no se han actualizado.
        /// </summary>
        /// <param name="idContainer">Id del Container</param>
        /// <param name="IdsEntityDefinition">Lista de Ids que si se actualizaron</param>
        /// <returns><value>true</value> si el query es exitoso, <value>false</value> si falla</returns>
        public virtual bool DeleteNotUpdated(string idContainer, string IdsEntityDefinition)
        {
            // Returns false with the exception in Result if either the connection or the procedure
            // fails; there is no retry.
            try
            {
                using (DbConnection connection = wdba.Database.CreateConnection())
                {
                    try
                    {
                        connection.Open();
                        try
                        {
                            // Both values are passed as given, and the ids travel as a single
                            // string, so the caller must build it in the form the procedure
                            // parses.
                            DbCommand dbCommand = wdba.Database.GetStoredProcCommand(spDeleteNotUpdated, idContainer, IdsEntityDefinition);
                            wdba.Database.ExecuteNonQuery(dbCommand); // Código SP
                            this.Result = new FluxResult(className);
                        }
                        catch (Exception ex)
                        {
                            this.Result = new FluxResult(this.className, ex);
                            return false;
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
                return false;
            }
            return true;
        }
    }
}
