/*
 * Exercises Container against the database. One test runs a full round trip: insert, read all,
 * read by id and by code name, update and delete. The other inserts the same id twice; the second
 * insert must fail with the SqlException kept in Result and Success false, rather than thrown.
 */
namespace MIROLIX.SCD.DataAccess.Tests
{
    using System;
    using System.Data.SqlClient;
    using System.Linq;
    using MIROLIX.SCD.Entities;
    using Xunit;

    public class ContainerTests
    {
        /// <summary>
        /// The id is twelve hex digits of a new GUID, and CodeName puts a C before it. Every call
        /// gets a new id and code name, while the name may repeat.
        /// </summary>
        private static SCDContainers NewContainer(string name)
        {
            string id = Guid.NewGuid().ToString("N").Substring(0, 12);
            return new SCDContainers { IdContainer = id, Name = name, CodeName = "C" + id };
        }

        [Fact]
        public void InsertsReadsUpdatesAndDeletesContainers()
        {
            var container = new Container();
            SCDContainers first = NewContainer("Primero"), second = NewContainer("Segundo");

            Assert.True(container.InsertOne(first), container.Result.Exception?.ToString());
            Assert.True(container.InsertOne(second));

            // Other tests' containers share the table, so this checks membership, not the whole
            // list.
            var all = container.SelectAll().Rows.Cast<System.Data.DataRow>().Select(r => (string)r["IdContainer"]).ToList();
            Assert.Contains(first.IdContainer, all);
            Assert.Contains(second.IdContainer, all);
            Assert.Equal("Primero", container.SelectOne(first.IdContainer).Rows[0]["Name"]);
            // Single holds because the code name is new to this call.
            Assert.Equal(second.IdContainer, container.SelectByCodeName(second.CodeName).Rows.Cast<System.Data.DataRow>().Single()["IdContainer"]);

            first.Name = "Primero cambiado";
            Assert.True(container.UpdateOne(first));
            Assert.Equal("Primero cambiado", container.SelectOne(first.IdContainer).Rows[0]["Name"]);

            Assert.True(container.DeleteOne(second.IdContainer));
            // A read that finds no row still leaves Result.Success true.
            Assert.Empty(container.SelectOne(second.IdContainer).Rows);
            Assert.True(container.Result.Success);
        }

        [Fact]
        public void InsertingAnExistingIdFailsWithTheSqlExceptionInResult()
        {
            var container = new Container();
            SCDContainers cont = NewContainer("Repetido");
            Assert.True(container.InsertOne(cont));

            Assert.False(container.InsertOne(cont));
            Assert.IsType<SqlException>(container.Result.Exception);
            Assert.False(container.Result.Success);
        }
    }
}
