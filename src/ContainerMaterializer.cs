/*
 * Runs paginated container queries and a column lookup through stored procedures. Each call opens
 * its own connection and reports its outcome through Result instead of throwing. SelectAllColumns
 * reads through wdba.Database into a DataTable. The four paginated methods copy the connection
 * string of a connection from wdba.Database into a new SqlConnection and fill a DataSet with a
 * SqlDataAdapter. SelectAllWhere, SelectAllWhereJOIN and SelectAllWhereJOINV2 first turn their
 * condition and join dictionaries into XML strings through SerializeObjectToXML and pass them as
 * extra parameters. Every method returns null after a caught exception, so callers must check the
 * return value or Result after each call.
 */
using Newtonsoft.Json;
using MIROLIX.Core;
using MIROLIX.Flux.Result;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Xml.Serialization;

namespace MIROLIX.SCD.DataAccess
{
    /// <summary>
    /// Keeps no state between calls besides className and the inherited Result. Every method
    /// overwrites Result on each path it takes, so Result describes only the most recent call.
    /// </summary>
    public class ContainerMaterializer : CommonDataAccess
    {

        #region Constantes
        private const string spSelectContainer = "spscd_Select_Data_Paginated";
        private const string spSelectContainerWhere = "spscd_Select_Data_Paginated_Where";
        private const string spSelectContainerWhereJoin = "spscd_Select_Data_Paginated_Where_JOIN";
        private const string spSelectContainerWhereJoinv2 = "spscd_Select_Data_Paginated_Where_JOIN_V2";
        /// <summary>
        /// Called through wdba.Database with the container code as its only value.
        /// </summary>
        private const string spSelectColumns = "spscd_Select_Columns";
        #endregion

        #region Atributos
        /// <summary>
        /// Campo que define el nombre de la clase concreta 
        /// </summary>
        protected string className;
        #endregion

        #region Constructores
        public ContainerMaterializer() : base("CoreConnection")
        {
            // Uses the runtime type, so for this class the value is
            // MIROLIX.SCD.DataAccess.ContainerMaterializer, and a subclass gets its own namespace
            // and name. Every FluxResult built in this class is tagged with it.
            className = string.Format("{0}.{1}", this.GetType().Namespace,
                                                          this.GetType().Name);

        }
        #endregion

        #region Metodos
        /// <summary>
        /// Returns the rows that spSelectColumns yields for CodeContainer as a DataTable, or null
        /// when opening, executing or loading throws. A result set with no rows still gives a table
        /// with its columns and zero rows, not null.
        /// </summary>
        public System.Data.DataTable SelectAllColumns(string CodeContainer)
        {
            System.Data.DataTable dtTable = null;
            // Declared outside the try blocks so the finally block can reach it on every path. It
            // stays null when ExecuteReader never returns, which is why the finally block checks
            // it.
            System.Data.IDataReader dr = null;
            DbCommand cmd = null;
            try
            {
                // The using disposes the connection on every exit, including the early returns
                // from the catch blocks inside it.
                using (System.Data.Common.DbConnection cnn = this.wdba.Database.CreateConnection())
                {
                    try
                    {
                        cnn.Open();

                        // This inner catch keeps failures in building or running the command apart
                        // from later load failures. Both set Result with the exception and return
                        // null, and the finally block below still runs after this return.
                        try
                        {
                            // CodeContainer is passed as a positional value, not as a named
                            // parameter.
                            cmd = this.wdba.Database.GetStoredProcCommand(spSelectColumns, CodeContainer);
                            dr = this.wdba.Database.ExecuteReader(cmd);
                        }
                        catch (Exception execE)
                        {
                            Result = new FluxResult(className, execE);
                            return null;
                        }

                        dtTable = new System.Data.DataTable();
                        // Load consumes the whole reader. If it throws, the outer catch reports it
                        // and the finally block closes the reader.
                        dtTable.Load(dr);
                        dr.Close();

                        // Result is built without an exception only on this path, after both
                        // execution and load succeeded.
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
                // Catches what the middle try cannot, mainly CreateConnection throwing before the
                // using body starts.
                Result = new FluxResult(className, e);
                return null;
            }
            return dtTable;
        }

        /// <summary>
        /// Fills a DataSet from spSelectContainer with paging, ordering and search values taken
        /// from dtModel. SqlDataAdapter.Fill adds one table per result set, named Table, Table1 and
        /// so on. A procedure returning two result sets yields dsSet.Tables[0] and dsSet.Tables[1].
        /// </summary>
        public System.Data.DataSet SelectAll(DataTableModels dtModel)
        {
            System.Data.DataSet dsSet = null;

            try
            {
                // cnn is never opened here. It only supplies the connection string, and the using
                // still disposes it on return.
                using (System.Data.Common.DbConnection cnn = this.wdba.Database.CreateConnection())
                {
                    try
                    {
                        using SqlConnection cnn2 = new SqlConnection();
                        // Copying the string lets the SqlClient command and adapter below connect
                        // with the same settings that wdba.Database uses.
                        cnn2.ConnectionString = cnn.ConnectionString;
                        cnn2.Open();

                        SqlCommand cmd = new SqlCommand(spSelectContainer, cnn2);
                        // Zero removes the command timeout, so a slow procedure blocks this call
                        // until the server answers.
                        cmd.CommandTimeout = 0;
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        // AddWithValue infers each parameter's SQL type from the runtime value of
                        // the matching dtModel member.
                        cmd.Parameters.AddWithValue("@draw", dtModel.draw);
                        cmd.Parameters.AddWithValue("@start", dtModel.start);
                        cmd.Parameters.AddWithValue("@lenght", dtModel.lenght);
                        cmd.Parameters.AddWithValue("@orderdir", dtModel.orderdir);
                        cmd.Parameters.AddWithValue("@orderby", dtModel.orderby);
                        cmd.Parameters.AddWithValue("@Search", dtModel.Search);
                        // Sent as DBNull on every call, and no value is read back from it
                        // afterwards.
                        cmd.Parameters.AddWithValue("@ErrorCode", System.DBNull.Value);
                        cmd.Parameters.AddWithValue("@DataSource", dtModel.DataSource);
                        cmd.Parameters.AddWithValue("@CodeName", dtModel.CodeName);
                        cmd.Parameters.AddWithValue("@IncludeBKP", dtModel.IncludeBKP);
                        SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                        dsSet = new System.Data.DataSet();
                        // Fill runs on the already open cnn2 and leaves it open, so the explicit
                        // Close below is still needed on the success path.
                        adapter.Fill(dsSet);
                        Result = new FluxResult(className);
                        // Close is reached only on success. If Fill throws, the using declaration
                        // still closes cnn2 as the exception leaves this block.
                        cnn2.Close();
                    }
                    catch (Exception e)
                    {
                        // Any failure after cnn2 is created ends here. A partly filled dsSet is
                        // discarded because null is returned.
                        Result = new FluxResult(className, e);
                        return null;
                    }
                    finally
                    {
                    }
                }
            }
            catch (Exception e)
            {
                // Catches CreateConnection failures, which happen before the inner try begins.
                Result = new FluxResult(className, e);
                return null;
            }
            return dsSet;
        }


        /// <summary>
        /// Serializa un objeto en XML
        /// </summary>
        /// <param name="toSerialize">objeto a serializar en XML</param>
        public static string SerializeObjectToXML(object toSerialize, string rootNode = "SCD")
         {
           // Passes null for the JSON settings. The Flux serializer then gets only the object and
           // the root node name, which is SCD unless the caller gives another.
           return  SerializeObjectToXML(toSerialize, null, rootNode);
        }

        /// <summary>
        /// Static and stateless: the whole job is handed to MIROLIX.Flux.Core.SerializeObjectToXML,
        /// and its string is returned unchanged.
        /// </summary>
        public static string SerializeObjectToXML(object toSerialize, JsonSerializerSettings jsonSettings, string rootNode = "SCD")
        {
            return MIROLIX.Flux.Core.SerializeObjectToXML(toSerialize, jsonSettings, rootNode);
        }

        /// <param name="whereValues">
        /// <para>key= columnName. 
        /// Debido a que un parametro puede tener varias condiciones, Values es una lista generica de ConditionStruct
        /// </para>
        /// </param>
        public System.Data.DataSet SelectAllWhere(DataTableModels dtModel, Dictionary<string, List<ConditionStruct>> whereValues)
        {
            // Stays null when whereValues is null or has no keys, and in that case @Condition gets
            // null instead of XML.
            string wherevalues = null;
            System.Data.DataSet dsSet = null;
            try
            {
                // Checking Keys.Count skips an empty dictionary as well as a null one. A
                // dictionary with one key whose list is empty is still serialized.
                if (whereValues != null && whereValues.Keys.Count > 0)
                    wherevalues = SerializeObjectToXML(whereValues);

                // Serialization above sits inside the outer try. If it throws, Result is set and
                // null is returned before any connection is created.
                using (System.Data.Common.DbConnection cnn = this.wdba.Database.CreateConnection())
                {
                    try
                    {
                        using SqlConnection cnn2 = new SqlConnection();
                        cnn2.ConnectionString = cnn.ConnectionString;
                        cnn2.Open();

                        // Takes the same ten parameters as SelectAll plus @Condition, which
                        // carries the XML string or null.
                        SqlCommand cmd = new SqlCommand(spSelectContainerWhere, cnn2);
                        cmd.CommandTimeout = 0;
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@draw", dtModel.draw);
                        cmd.Parameters.AddWithValue("@start", dtModel.start);
                        cmd.Parameters.AddWithValue("@lenght", dtModel.lenght);
                        cmd.Parameters.AddWithValue("@orderdir", dtModel.orderdir);
                        cmd.Parameters.AddWithValue("@orderby", dtModel.orderby);
                        cmd.Parameters.AddWithValue("@Search", dtModel.Search);
                        cmd.Parameters.AddWithValue("@ErrorCode", System.DBNull.Value);
                        cmd.Parameters.AddWithValue("@DataSource", dtModel.DataSource);
                        cmd.Parameters.AddWithValue("@CodeName", dtModel.CodeName);
                        cmd.Parameters.AddWithValue("@IncludeBKP", dtModel.IncludeBKP);
                        cmd.Parameters.AddWithValue("@Condition", wherevalues);

                        SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                        dsSet = new System.Data.DataSet();
                        // The result sets become tables of dsSet, as in SelectAll.
                        adapter.Fill(dsSet);
                        Result = new FluxResult(className);
                        cnn2.Close();
                    }
                    catch (Exception e)
                    {
                        // Any failure after cnn2 is created, including a failing procedure, ends
                        // here with Result set and null returned.
                        Result = new FluxResult(className, e);
                        return null;
                    }
                    finally
                    {
                    }

                }


            }
            catch (Exception e)
            {
                // Reached by serialization or CreateConnection failures.
                Result = new FluxResult(className, e);
                return null;
            }

            return dsSet;
        }

        /// <param name="whereValues">
        /// <para>key= columnName. 
        /// Debido a que un parametro puede tener varias condiciones, Values es una lista generica de ConditionStruct
        /// </para>
        /// </param>
        public System.Data.DataSet SelectAllWhereJOIN(DataTableModels dtModel, Dictionary<string, List<ConditionStruct>> whereValues,
                                                        Dictionary<string, Dictionary<string, string>> joinValues)
        {
            // Each dictionary is serialized on its own and only when it has at least one key. One
            // of @Condition and @ContainerJoins can therefore carry XML while the other is null.
            string wherevalues = null;
            string joinvalues = null;
            System.Data.DataSet dsSet = null;
            try
            {
                // Join values are serialized before where values. If the join dictionary throws,
                // the where dictionary is never serialized and the outer catch returns null.
                if (joinValues != null && joinValues.Keys.Count > 0)
                    joinvalues = SerializeObjectToXML(joinValues);
                if (whereValues != null && whereValues.Keys.Count > 0)
                    wherevalues = SerializeObjectToXML(whereValues);

                using (System.Data.Common.DbConnection cnn = this.wdba.Database.CreateConnection())
                {
                    try
                    {
                        using SqlConnection cnn2 = new SqlConnection();
                        cnn2.ConnectionString = cnn.ConnectionString;
                        cnn2.Open();

                        // Sends twelve parameters: the ten shared ones, then @Condition and
                        // @ContainerJoins.
                        SqlCommand cmd = new SqlCommand(spSelectContainerWhereJoin, cnn2);
                        cmd.CommandTimeout = 0;
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@draw", dtModel.draw);
                        cmd.Parameters.AddWithValue("@start", dtModel.start);
                        cmd.Parameters.AddWithValue("@lenght", dtModel.lenght);
                        cmd.Parameters.AddWithValue("@orderdir", dtModel.orderdir);
                        cmd.Parameters.AddWithValue("@orderby", dtModel.orderby);
                        cmd.Parameters.AddWithValue("@Search", dtModel.Search);
                        cmd.Parameters.AddWithValue("@ErrorCode", System.DBNull.Value);
                        cmd.Parameters.AddWithValue("@DataSource", dtModel.DataSource);
                        cmd.Parameters.AddWithValue("@CodeName", dtModel.CodeName);
                        cmd.Parameters.AddWithValue("@IncludeBKP", dtModel.IncludeBKP);
                        cmd.Parameters.AddWithValue("@Condition", wherevalues);
                        cmd.Parameters.AddWithValue("@ContainerJoins", joinvalues);
                        SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                        dsSet = new System.Data.DataSet();
                        // As in the other paginated methods, one table is added per result set.
                        adapter.Fill(dsSet);
                        Result = new FluxResult(className);
                        cnn2.Close();
                    }
                    catch (Exception e)
                    {
                        // Command, connection and fill failures all end here with null.
                        Result = new FluxResult(className, e);
                        return null;
                    }
                    finally
                    {
                    }

                }


            }
            catch (Exception e)
            {
                // Serialization and CreateConnection failures end here.
                Result = new FluxResult(className, e);
                return null;
            }
            return dsSet;
        }


        /// <param name="whereValues">
        /// <para>key= columnName. 
        /// Debido a que un parametro puede tener varias condiciones, Values es una lista generica de ConditionStruct
        /// </para>
        /// </param>
        public System.Data.DataSet SelectAllWhereJOINV2(DataTableModels dtModel, 
            Dictionary<string, List<ConditionStruct>> whereValues,
            Dictionary<string, Dictionary<string, object>> joinValues)
        {
            // Differs from SelectAllWhereJOIN only in two ways: joinValues holds object values
            // instead of strings, and the command targets the V2 procedure. How those objects
            // appear in the XML is left to the Flux serializer.
            string wherevalues = null;
            string joinvalues = null;
            System.Data.DataSet dsSet = null;
            try
            {
                // Same null-or-empty rule as in SelectAllWhereJOIN, with join values serialized
                // first.
                if (joinValues != null && joinValues.Keys.Count > 0)
                    joinvalues = SerializeObjectToXML(joinValues);
                if (whereValues != null && whereValues.Keys.Count > 0)
                    wherevalues = SerializeObjectToXML(whereValues);

                using (System.Data.Common.DbConnection cnn = this.wdba.Database.CreateConnection())
                {
                    try
                    {
                        using SqlConnection cnn2 = new SqlConnection();
                        cnn2.ConnectionString = cnn.ConnectionString;
                        cnn2.Open();

                        // Same twelve parameters as SelectAllWhereJOIN, sent to the V2 procedure.
                        SqlCommand cmd = new SqlCommand(spSelectContainerWhereJoinv2, cnn2);
                        cmd.CommandTimeout = 0;
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@draw", dtModel.draw);
                        cmd.Parameters.AddWithValue("@start", dtModel.start);
                        cmd.Parameters.AddWithValue("@lenght", dtModel.lenght);
                        cmd.Parameters.AddWithValue("@orderdir", dtModel.orderdir);
                        cmd.Parameters.AddWithValue("@orderby", dtModel.orderby);
                        cmd.Parameters.AddWithValue("@Search", dtModel.Search);
                        cmd.Parameters.AddWithValue("@ErrorCode", System.DBNull.Value);
                        cmd.Parameters.AddWithValue("@DataSource", dtModel.DataSource);
                        cmd.Parameters.AddWithValue("@CodeName", dtModel.CodeName);
                        cmd.Parameters.AddWithValue("@IncludeBKP", dtModel.IncludeBKP);
                        cmd.Parameters.AddWithValue("@Condition", wherevalues);
                        cmd.Parameters.AddWithValue("@ContainerJoins", joinvalues);
                        SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                        dsSet = new System.Data.DataSet();
                        // Fill leaves cnn2 open, so the Close below still runs on success.
                        adapter.Fill(dsSet);
                        Result = new FluxResult(className);
                        cnn2.Close();
                    }
                    catch (Exception e)
                    {
                        // Any failure after cnn2 is created sets Result with the exception and
                        // returns null.
                        Result = new FluxResult(className, e);
                        return null;
                    }
                    finally
                    {
                    }

                }


            }
            catch (Exception e)
            {
                // Catches serialization and CreateConnection failures.
                Result = new FluxResult(className, e);
                return null;
            }
            // Non-null only on the success path, where Result was set without an exception.
            return dsSet;
        }

        #endregion
    }
}
