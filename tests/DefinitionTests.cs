/*
 * Checks the definition tables through their classes. Property types are read all at once or by
 * code. A property definition goes through insert, update, disable and delete. Entity definitions
 * are kept per container in Order and trimmed with DeleteNotUpdated. Sections and Forms rows are
 * written with raw SQL and read back. Ids come from Db.NewId, so the tests share no rows.
 */
namespace MIROLIX.SCD.DataAccess.Tests
{
    using System;
    using System.Data.SqlClient;
    using MIROLIX.SCD.Entities;
    using Xunit;

    public class DefinitionTests
    {
        /// <summary>
        /// A TEXT property of size 50, enabled, under a fresh id.
        /// </summary>
        private static SCDPropertyDefinition NewProperty(string codeName)
        {
            return new SCDPropertyDefinition
            {
                IdPropertyDefinition = Db.NewId(), Name = codeName, CodeName = codeName, PropertyTypeCode = "TEXT",
                PropertyValueSize = 50, InsertDateTime = DateTime.Now, IsDisabled = false,
            };
        }

        /// <summary>
        /// IdEntityDefinition is left unset. The update-failure test depends on that, and callers
        /// that need an id set it afterwards.
        /// </summary>
        private static SCDEntityDefinition NewEntity(string idContainer, string idProperty, int order)
        {
            return new SCDEntityDefinition
            {
                IdContainer = idContainer, IdPropertyDefinition = idProperty, Order = order, InsertDateTime = DateTime.Now,
            };
        }

        [Fact]
        public void PropertyTypesAreReadAllOrOneByCode()
        {
            var types = new PropertyType();
            Assert.Contains("TEXT", Db.Column(types.SelectAll(), "PropertyTypeCode"));
            // The NUMBER type maps to exactly one row, whose ColumnType is INT.
            Assert.Equal(new[] { "INT" }, Db.Column(types.SelectOne("NUMBER"), "ColumnType"));
        }

        [Fact]
        public void PropertyDefinitionsAreInsertedReadUpdatedDisabledAndDeleted()
        {
            var properties = new PropertyDefinition();
            SCDPropertyDefinition property = NewProperty("Nombre");
            Assert.True(properties.InsertOne(property), properties.Result.Exception?.ToString());
            Assert.Contains(property.IdPropertyDefinition, Db.Column(properties.SelectAll(), "IdPropertyDefinition"));

            property.Name = "Nombre completo";
            property.PropertyValueSize = 120;
            Assert.True(properties.UpdateOne(property));
            var row = properties.SelectOne(property.IdPropertyDefinition).Rows[0];
            Assert.Equal("Nombre completo", row["Name"]);
            // The size reads back as a boxed int, so it must be compared with 120 and not 120L.
            Assert.Equal(120, row["PropertyValueSize"]);

            Assert.True(properties.ChangeStatus(property.IdPropertyDefinition, true));
            // IsDisabled must come back as a bool to equal true here.
            Assert.Equal(true, properties.SelectOne(property.IdPropertyDefinition).Rows[0]["IsDisabled"]);

            Assert.True(properties.DeleteOne(property.IdPropertyDefinition));
            Assert.Empty(properties.SelectOne(property.IdPropertyDefinition).Rows);
        }

        [Fact]
        public void AnEntityDefinitionWithoutIdFailsToUpdateWithTheSqlExceptionInResult()
        {
            var entities = new EntityDefinition();

            // With no IdEntityDefinition the update fails, and Result keeps the SqlException
            // instead of throwing it.
            Assert.False(entities.UpdateOne(NewEntity(Db.NewId(), Db.NewId(), 1)));
            Assert.IsType<SqlException>(entities.Result.Exception);
        }

        [Fact]
        public void EntityDefinitionsAreKeptPerContainerInOrder()
        {
            var containers = new Container();
            var properties = new PropertyDefinition();
            var entities = new EntityDefinition();
            var container = new SCDContainers { IdContainer = Db.NewId(), Name = "Cont " + Db.NewId(), CodeName = "C" + Db.NewId() };
            Assert.True(containers.InsertOne(container));
            SCDPropertyDefinition first = NewProperty("Primera"), second = NewProperty("Segunda");
            Assert.True(properties.InsertOne(first) && properties.InsertOne(second));

            // Order 2 is inserted before order 1 but read back first, second. SelectByIdContainer
            // sorts by Order, and so does SelectByContainerName, which looks the container up by
            // Name.
            Assert.True(entities.InsertOne(NewEntity(container.IdContainer, second.IdPropertyDefinition, 2)), entities.Result.Exception?.ToString());
            Assert.True(entities.InsertOne(NewEntity(container.IdContainer, first.IdPropertyDefinition, 1)));
            var byContainer = entities.SelectByIdContainer(container.IdContainer);
            Assert.Equal(new[] { first.IdPropertyDefinition, second.IdPropertyDefinition }, Db.Column(byContainer, "IdPropertyDefinition"));
            Assert.Equal(new[] { "Primera", "Segunda" }, Db.Column(properties.SelectByContainerName(container.Name), "Name"));
            string firstId = (string)byContainer.Rows[0]["IdEntityDefinition"];
            Assert.Contains(firstId, Db.Column(entities.SelectAll(), "IdEntityDefinition"));

            // The same id with Order 3 changes the existing row.
            SCDEntityDefinition update = NewEntity(container.IdContainer, first.IdPropertyDefinition, 3);
            update.IdEntityDefinition = firstId;
            Assert.True(entities.UpdateOne(update));
            Assert.Equal(3, entities.SelectOne(firstId).Rows[0]["Order"]);

            // With an id the table lacks, UpdateOne adds a row, so the container now holds three
            // definitions.
            SCDEntityDefinition added = NewEntity(container.IdContainer, first.IdPropertyDefinition, 4);
            added.IdEntityDefinition = Db.NewId();
            Assert.True(entities.UpdateOne(added));
            Assert.Equal(3, entities.SelectByIdContainer(container.IdContainer).Rows.Count);

            Assert.True(entities.DeleteOne(added.IdEntityDefinition));
            Assert.Empty(entities.SelectOne(added.IdEntityDefinition).Rows);

            // Keeps firstId and removes the container's other definitions, here only second's.
            Assert.True(entities.DeleteNotUpdated(container.IdContainer, firstId));
            Assert.Equal(new[] { firstId }, Db.Column(entities.SelectByIdContainer(container.IdContainer), "IdEntityDefinition"));
        }

        [Fact]
        public void SectionsAndFormsAreReadAll()
        {
            string id = Db.NewId();
            // ORDER is a reserved word in SQL, so the column needs backquotes. Both inserts go
            // through one client call.
            Db.Execute("INSERT INTO Sections (CodeName, Name, `Order`) VALUES ('S" + id + "', 'Sección', 1);"
                + "INSERT INTO Forms (IdForm, Name, CodeName) VALUES ('" + id + "', 'Formulario', 'F" + id + "');");

            Assert.Contains("S" + id, Db.Column(new Section().SelectAll(), "CodeName"));
            Assert.Contains(id, Db.Column(new Form().SelectAll(), "IdForm"));
        }
    }
}
