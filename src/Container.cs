/*
 * Wraps the container stored procedures behind methods that each open a connection, build a
 * procedure command from a name constant and positional argument values, run it, and record the
 * outcome in the inherited Result. Reading methods load the procedure's rows into a new DataTable
 * and return it, or return null when anything throws. Writing methods return true or false the
 * same way. Success depends only on no exception being raised, because affected row counts are
 * never checked. Calls share only className and Result, so after each call Result describes that
 * call.
 */
namespace MIROLIX.SCD.DataAccess
{
    using System;
    using System.Data;
    using System.Data.Common;
    using Entities;
    using MIROLIX.Flux.Result;

    /// <summary>
    /// Clase de acceso a datos estilo SP para la tabla Containers
    /// </summary>
    public class Container : CommonDataAccess
    {
        /// <summary>
        /// Query SP
        /// </summary>
        private const string spSelectAll = "spscd_Container_SelectAll";
        /// <summary>
        /// Query SP
        /// </summary>
        private const string spSelectOne = "spscd_Container_SelectOne";
        /// <summary>
        /// Query SP
        /// </summary>
        private const string spDeleteOne = "spscd_Container_DeleteOne";
        /// <summary>
        /// Query SP
        /// </summary>
        private const string spInsertOne = "spscd_Container_InsertOne";
        /// <summary>
        /// Query SP
        /// </summary>
        private const string spUpdateOne = "spscd_Container_UpdateOne";
        /// <summary>
        /// Query SP
        /// </summary>
        private const string spCreateTableContainers = "spscd_CreateTableContainers";
        /// <summary>
        /// Query SP
        /// </summary>
        private const string spSelectByCodeName = "spscd_Container_SelectByCodeName";
        /// <summary>
        /// Query spscdChangeStatusFields
        /// </summary>
        private const string spscdChangeStatusFields = "spscd_Change_Status_Fields_ht";
        /// <summary>
        /// Query SP spInsertHistory
        /// </summary>
        private const string spInsertHistory = "spscd_Container_InsertHistory";
        /// <summary>
        /// Query spscd_MaterializeEntities
        /// </summary>
        private const string spscd_MaterializeEntities = "spscd_MaterializeEntities";
        /// <summary>
        /// string className
        /// </summary>
        protected string className;

        /// <summary>
        /// Metodo Constructor de la clase
        /// </summary>
        public Container()
            : base("CoreConnection")
        {
            // Built from the runtime type, so a derived class reports its own name; for this class
            // it yields MIROLIX.SCD.DataAccess.Container, and every FluxResult created in this
            // class is tagged with it.
            this.className = string.Format("{0}.{1}", this.GetType().Namespace, this.GetType().Name);
        }

        /// <summary>
        /// Metodo Select
        /// </summary>
        /// <returns>DataTable</returns>
        public DataTable SelectAll()
        {
            // Assigned only once the reader is open, and every failure path returns null
            // explicitly, so a partly loaded table never reaches the caller.
            DataTable dt = null;
            // The outer catch covers creating, opening and disposing the connection; the inner
            // catch covers building the command, running it and loading rows. Both store the
            // exception in Result and return null, so the two layers differ only in which failures
            // they see.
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
                            // An empty result set yields a table with zero rows, not null, so
                            // callers can tell an empty container list apart from a failure.
                            dt.Load(reader);
                            // Closed explicitly before Result is set; if an earlier step throws,
                            // the using declaration still disposes the reader when the block is
                            // left.
                            reader.Close();
                            // Success is recorded only after the table is fully loaded; the
                            // one-argument FluxResult is the success form, the two-argument one
                            // carries the exception.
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
                            // The code is the procedure's only argument and gets no null-to-DBNull
                            // mapping here, unlike the fields in the insert methods.
                            DbCommand dbCommand = wdba.Database.GetStoredProcCommand(spSelectOne, codigo);
                            using IDataReader reader = wdba.Database.ExecuteReader(dbCommand); // Código SP
                            dt = new DataTable();
                            // If no container matches, the returned table has zero rows rather
                            // than being null.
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
        /// Metodo Select
        /// </summary>
        /// <param name="codeName">Code Name de la Entidad a seleccionar</param>
        /// <returns>DataTable</returns>
        public DataTable SelectByCodeName(string codeName)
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
                            // Returns every row the procedure produces for the code name, so a
                            // caller expecting exactly one match should check Rows.Count.
                            DbCommand dbCommand = wdba.Database.GetStoredProcCommand(spSelectByCodeName, codeName);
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

        /// <summary>
        /// Metodo Insert
        /// </summary>
        /// <param name="cont">Entidad a Insertar</param>
        /// <returns><value>true</value> si el query es exitoso, <value>false</value> si falla.</returns>
        public virtual bool InsertOne(SCDContainers cont)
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
                            // Values go in the procedure's positional order: id, name, code name.
                            // Name and CodeName are mapped from null to DBNull, while IdContainer
                            // is passed as it is; for example, a container with CodeName null is
                            // sent with DBNull.Value in third place.
                            DbCommand dbCommand = wdba.Database.GetStoredProcCommand(spInsertOne, cont.IdContainer, cont.Name ?? (object)DBNull.Value, cont.CodeName ?? (object)DBNull.Value);
                            // The affected-row count is discarded, so true later means only that
                            // nothing threw.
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
            // Reached only when neither catch ran.
            return true;
        }
        /// <summary>
        /// InsertHistory
        /// </summary>

        public virtual bool InsertHistory(string containerCodeName, string idEntity,
            string idContainer, string fieldName, string lastValue, string lastValueName,
            string newValue, string newValueName, DateTime date, string comments,
            int idDestination, string idUser)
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
                            // Twelve values in fixed positional order. Every string except
                            // containerCodeName is mapped from null to DBNull; containerCodeName,
                            // date and idDestination are passed as given, so a default DateTime or
                            // a destination of 0 reaches the procedure unchanged.
                            DbCommand dbCommand = wdba.Database.GetStoredProcCommand(spInsertHistory,
                                containerCodeName,
                                idEntity ?? (object)DBNull.Value,
                                idContainer ?? (object)DBNull.Value,
                                fieldName ?? (object)DBNull.Value,
                                lastValue ?? (object)DBNull.Value,
                                lastValueName ?? (object)DBNull.Value,
                                newValue ?? (object)DBNull.Value,
                                newValueName ?? (object)DBNull.Value,
                                date,
                                comments ?? (object)DBNull.Value,
                                idDestination,
                                idUser ?? (object)DBNull.Value
                                );
                            // As with the other writers, success means the procedure raised no
                            // error; whether a history row was written is not checked.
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
        public virtual bool UpdateOne(SCDContainers enti)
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
                            // Sends the id, the name with null mapped to DBNull, and the constant
                            // 0 as the third value; the entity's CodeName is not passed by this
                            // method.
                            DbCommand dbCommand = wdba.Database.GetStoredProcCommand(spUpdateOne, enti.IdContainer, enti.Name ?? (object)DBNull.Value, 0);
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
        /// Runs the table-creation procedure with the given code name and reports true or false,
        /// using the same two-layer error handling as the other writers.
        /// </summary>
        public virtual bool CreateTable(string CodeName)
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
                            // CodeName is the single argument and is passed without null mapping.
                            DbCommand dbCommand = wdba.Database.GetStoredProcCommand(spCreateTableContainers, CodeName);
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
                            // Deleting an id that matches nothing still returns true unless the
                            // procedure itself raises an error, because the row count from
                            // ExecuteNonQuery is ignored.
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
        /// Unlike the methods above, uses a single try, so any failure, whether opening the
        /// connection or running the procedure, lands in the one catch, which stores the exception
        /// and returns false.
        /// </summary>
        public virtual bool ChangeStatusFields(string ContainerCodeName, string FieldName, string ToValue, string IdEntity, string IdUserUpdate, string Comments,
        int idDestinations)
        {
            try
            {
                using (DbConnection connection = wdba.Database.CreateConnection())
                {
                    connection.Open();
                    // Seven values in positional order with no null-to-DBNull mapping, so null
                    // strings are placed in the argument list as null.
                    DbCommand dbCommand = wdba.Database.GetStoredProcCommand(spscdChangeStatusFields, ContainerCodeName, FieldName, ToValue, IdEntity,IdUserUpdate, Comments,idDestinations
                        );
                    wdba.Database.ExecuteNonQuery(dbCommand); // Código SP
                    this.Result = new FluxResult(className);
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
        /// Runs the materialization procedure for one container code name and entity id, with the
        /// same single-try structure as ChangeStatusFields; false together with an error Result
        /// means the connection or the procedure failed.
        /// </summary>
        public virtual bool MaterializeEntities(string ContainerCodeName, string IdEntity)
        {
            try
            {
                using (DbConnection connection = wdba.Database.CreateConnection())
                {
                    connection.Open();
                    // Neither argument is mapped from null to DBNull.
                    DbCommand dbCommand = wdba.Database.GetStoredProcCommand(spscd_MaterializeEntities, ContainerCodeName, IdEntity
                        );
                    wdba.Database.ExecuteNonQuery(dbCommand); // Código SP
                    this.Result = new FluxResult(className);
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
