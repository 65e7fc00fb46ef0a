// One test at a time, so the stand-in's sessions that a test counts are its own.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MIROLIX.SCD.DataAccess.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using MIROLIX.Core;
    using MIROLIX.SCD.Entities;
    using Xunit;

    /// <summary>
    /// Two containers made with the library: People (Name, Age, Team) and Teams (Title), People.Team
    /// holding a Teams IdEntity.
    /// </summary>
    public class ContainerDataFixture
    {
        /// <summary>
        /// Each fixture gets fresh container names, a letter and twelve hex digits from Db.NewId,
        /// so its tables are new ones.
        /// </summary>
        public readonly string People = "P" + Db.NewId(), Teams = "T" + Db.NewId();

        /// <summary>
        /// xUnit builds this once and shares it with every test in ContainerDataTests. The
        /// containers come first, then the Teams rows, then the People rows that point at them. The
        /// tests rely on these exact values: Ana 34 on Rojo, and Luis 25 and Alba 41 on Azul.
        /// </summary>
        public ContainerDataFixture()
        {
            MakeContainer(People, ("Name", "TEXT", true), ("Age", "NUMBER", false), ("Team", "TEXT", false));
            MakeContainer(Teams, ("Title", "TEXT", false));
            SetRow(Teams, "t1", "Title", "Rojo");
            SetRow(Teams, "t2", "Title", "Azul");
            SetRow(People, "p1", "Name", "Ana", "Age", "34", "Team", "t1");
            SetRow(People, "p2", "Name", "Luis", "Age", "25", "Team", "t2");
            SetRow(People, "p3", "Name", "Alba", "Age", "41", "Team", "t2");
        }

        /// <summary>
        /// Writes the container row, then, for each property, a property definition and an entity
        /// definition that ties it to the container with a 1-based Order. Only after that does it
        /// call CreateTable. The first test checks that the columns come back as Name, Age, Team,
        /// the order given here. Every step asserts, so a failed insert stops the fixture.
        /// </summary>
        public static void MakeContainer(string codeName, params (string CodeName, string Type, bool IsUnique)[] properties)
        {
            var container = new SCDContainers { IdContainer = Db.NewId(), Name = codeName, CodeName = codeName };
            Assert.True(new Container().InsertOne(container));
            for (int i = 0; i < properties.Length; i++)
            {
                var property = new SCDPropertyDefinition
                {
                    IdPropertyDefinition = Db.NewId(), Name = properties[i].CodeName, CodeName = properties[i].CodeName,
                    PropertyTypeCode = properties[i].Type, PropertyValueSize = 40, InsertDateTime = DateTime.Now,
                };
                Assert.True(new PropertyDefinition().InsertOne(property));
                Assert.True(new EntityDefinition().InsertOne(new SCDEntityDefinition
                {
                    IdContainer = container.IdContainer, IdPropertyDefinition = property.IdPropertyDefinition,
                    IsUnique = properties[i].IsUnique, Order = i + 1, InsertDateTime = DateTime.Now,
                }));
            }
            var containers = new Container();
            // The second argument is the message xUnit shows on failure, here the exception text
            // held in Result.
            Assert.True(containers.CreateTable(codeName), containers.Result.Exception?.ToString());
        }

        /// <summary>
        /// fieldsAndValues alternates field and value, so it needs an even length; with an odd
        /// length, index i + 1 falls outside the array on the last pair. Each value is written as
        /// user u1, which the history test expects back.
        /// </summary>
        public static void SetRow(string codeName, string idEntity, params string[] fieldsAndValues)
        {
            var containers = new Container();
            // The entity's row is made before any field is set. Calling this again for an existing
            // id adds no row, as the first test shows for p1.
            Assert.True(containers.MaterializeEntities(codeName, idEntity), containers.Result.Exception?.ToString());
            for (int i = 0; i < fieldsAndValues.Length; i += 2)
            {
                Assert.True(containers.ChangeStatusFields(codeName, fieldsAndValues[i], fieldsAndValues[i + 1], idEntity, "u1", "alta", 1),
                    containers.Result.Exception?.ToString());
            }
        }
    }

    public class ContainerDataTests : IClassFixture<ContainerDataFixture>
    {
        private readonly ContainerDataFixture data;

        public ContainerDataTests(ContainerDataFixture data)
        {
            this.data = data;
        }

        /// <summary>
        /// draw is fixed at 7 so AssertCounts can check that it is echoed back. Every page reads
        /// the People container.
        /// </summary>
        private DataTableModels Page(string orderby, string orderdir, int start, int lenght, string search = null)
        {
            return new DataTableModels { draw = 7, CodeName = data.People, orderby = orderby, orderdir = orderdir, start = start, lenght = lenght, Search = search };
        }

        private static Dictionary<string, List<ConditionStruct>> Where(string column, string op, string value)
        {
            return new Dictionary<string, List<ConditionStruct>> { { column, new List<ConditionStruct> { new ConditionStruct { Operator = op, Value = value } } } };
        }

        /// <summary>
        /// Table 1's first row holds the counts, and table 0 holds the page rows. Assert.Equal
        /// compares the cells as objects, so draw must box as an int and the counts as longs;
        /// otherwise equal numbers still fail.
        /// </summary>
        private static void AssertCounts(DataSet page, long total, long filtered)
        {
            DataRow counts = page.Tables[1].Rows[0];
            Assert.Equal(7, counts["draw"]);
            Assert.Equal(total, counts["recordsTotal"]);
            Assert.Equal(filtered, counts["recordsFiltered"]);
        }

        [Fact]
        public void CreatedTableHasTheDefinedColumnsAndOneRowPerMaterializedEntity()
        {
            // The columns come back in the Order their definitions were given.
            Assert.Equal(new[] { "Name", "Age", "Team" }, Db.Column(new ContainerMaterializer().SelectAllColumns(data.People), "CodeName"));

            var containers = new Container();
            // The fixture already materialized p1, so this second call must add no row. Three ids
            // remain, in p1, p2, p3 order, and Age reads back as an int.
            Assert.True(containers.MaterializeEntities(data.People, "p1"));
            DataTable rows = new ContainerFunctions().SelectDataFromContainer(data.People, null);
            Assert.Equal(new[] { "p1", "p2", "p3" }, Db.Column(rows, "IdEntity"));
            Assert.Equal(34, rows.Rows[0]["Age"]);
        }

        [Fact]
        public void SelectDataFromContainerReturnsTheRowsThatMeetEveryCondition()
        {
            // Age > 30 keeps Ana (34) and Alba (41), and LIKE 'Al%' keeps only Alba. Getting p3
            // alone shows that the conditions are combined with AND.
            var conditions = Where("Age", ">", "30");
            conditions.Add("Name", new List<ConditionStruct> { new ConditionStruct { Operator = "LIKE", Value = "Al%" } });

            // The conditions reach SelectDataFromContainer as the XML that SerializeObjectToXML
            // produces; passing null, as above, reads every row.
            DataTable rows = new ContainerFunctions().SelectDataFromContainer(data.People, ContainerMaterializer.SerializeObjectToXML(conditions));

            Assert.Equal(new[] { "p3" }, Db.Column(rows, "IdEntity"));
        }

        [Fact]
        public void SelectAllReturnsTheOrderedPageSearchedAndTheCounts()
        {
            var materializer = new ContainerMaterializer();

            // By Age descending the order is Alba 41, Ana 34, Luis 25, and start 1 with length 1
            // takes the second row, Ana. Nothing is searched, so total and filtered are both 3.
            DataSet page = materializer.SelectAll(Page("Age", "desc", 1, 1));
            Assert.Equal(new[] { "Ana" }, Db.Column(page.Tables[0], "Name"));
            AssertCounts(page, 3, 3);

            // Of the three names, only Alba contains lb, so 1 row is filtered out of a total of 3.
            page = materializer.SelectAll(Page("Name", "asc", 0, 10, "lb"));
            Assert.Equal(new[] { "Alba" }, Db.Column(page.Tables[0], "Name"));
            AssertCounts(page, 3, 1);
        }

        [Fact]
        public void SelectAllWhereKeepsTheRowsThatMeetTheCondition()
        {
            // Age >= 34 keeps Ana and Alba. With a null direction they still come back Alba, Ana,
            // so null sorts ascending. recordsTotal stays 3, while recordsFiltered counts the 2
            // rows kept.
            DataSet page = new ContainerMaterializer().SelectAllWhere(Page("Name", null, 0, 10), Where("Age", ">=", "34"));

            Assert.Equal(new[] { "Alba", "Ana" }, Db.Column(page.Tables[0], "Name"));
            AssertCounts(page, 3, 2);
        }

        [Fact]
        public void SelectAllWhereJoinAddsTheJoinedContainersColumns()
        {
            var materializer = new ContainerMaterializer();
            // Each join entry maps a container to pairs of a People column and the joined
            // container's column, here People.Team against Teams.IdEntity. The V2 call takes the
            // same pairs with object values.
            var join = new Dictionary<string, Dictionary<string, string>> { { data.Teams, new Dictionary<string, string> { { "Team", "IdEntity" } } } };
            var joinV2 = new Dictionary<string, Dictionary<string, object>> { { data.Teams, new Dictionary<string, object> { { "Team", "IdEntity" } } } };

            // Name <> Ana leaves Luis and Alba, both on t2, so Title is Azul twice.
            DataSet page = materializer.SelectAllWhereJOIN(Page("Name", "asc", 0, 10), Where("Name", "<>", "Ana"), join);
            Assert.Equal(new[] { "Azul", "Azul" }, Db.Column(page.Tables[0], "Title"));
            AssertCounts(page, 3, 2);

            // Name = Ana leaves only p1, whose team t1 is titled Rojo.
            page = materializer.SelectAllWhereJOINV2(Page("Name", "asc", 0, 10), Where("Name", "=", "Ana"), joinV2);
            Assert.Equal(new[] { "Rojo" }, Db.Column(page.Tables[0], "Title"));
        }

        [Fact]
        public void UnknownColumnsOperatorsAndDirectionsFailWithTheSqlExceptionInResult()
        {
            var materializer = new ContainerMaterializer();
            var badJoin = new Dictionary<string, Dictionary<string, string>> { { data.Teams, new Dictionary<string, string> { { "Team", "Nope" } } } };

            // An unknown column makes the call return null and keep the SqlException in Result
            // instead of throwing it.
            Assert.Null(materializer.SelectAllWhere(Page("Name", "asc", 0, 10), Where("Nope", "=", "x")));
            Assert.IsType<SqlException>(materializer.Result.Exception);
            // An operator, direction or order column that isn't a plain one also ends in null, as
            // does a join on a column that Teams lacks.
            Assert.Null(materializer.SelectAllWhere(Page("Name", "asc", 0, 10), Where("Name", "= 1 OR 1 =", "x")));
            Assert.Null(materializer.SelectAll(Page("Name", "sideways", 0, 10)));
            Assert.Null(materializer.SelectAll(Page("Name; DROP TABLE Containers", "asc", 0, 10)));
            Assert.Null(materializer.SelectAllWhereJOIN(Page("Name", "asc", 0, 10), null, badJoin));
            Assert.Null(new ContainerFunctions().SelectDataFromContainer(data.People, ContainerMaterializer.SerializeObjectToXML(Where("Nope", "=", "x"))));
            // A fresh Container can still read its table afterwards, so none of the calls above
            // changed the Containers table.
            Assert.NotNull(new Container().SelectAll());
        }

        [Fact]
        public void FailedPageReadsGiveTheirConnectionBackToThePool()
        {
            var materializer = new ContainerMaterializer();
            DataTableModels badDirection = Page("Name", "sideways", 0, 10);
            var join = new Dictionary<string, Dictionary<string, string>>();
            var joinV2 = new Dictionary<string, Dictionary<string, object>>();
            // Counts the sessions the server holds for user scd. The test expects this count to
            // stay flat.
            const string sessions = "SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE USER = 'scd'";
            // One failing call before the baseline lets the pool open its connection first, so the
            // count taken next already includes it.
            Assert.Null(materializer.SelectAll(badDirection));
            string before = Db.Execute(sessions);

            // Sixteen failing reads, four per method; if any kept its connection, the count would
            // grow past before. Every call fails on the direction, so the empty join maps and null
            // conditions play no part.
            for (int i = 0; i < 4; i++)
            {
                Assert.Null(materializer.SelectAll(badDirection));
                Assert.Null(materializer.SelectAllWhere(badDirection, null));
                Assert.Null(materializer.SelectAllWhereJOIN(badDirection, null, join));
                Assert.Null(materializer.SelectAllWhereJOINV2(badDirection, null, joinV2));
            }

            // The counts are compared as text, as the mariadb client prints them.
            Assert.Equal(before, Db.Execute(sessions));
        }

        [Fact]
        public void ChangedFieldsAndInsertedHistoryAreReportedOldestFirst()
        {
            // A container with a fixed name and one Status field. Setting Status twice as u1
            // writes two history entries, Abierto and then Cerrado.
            ContainerDataFixture.MakeContainer("RLSReport", ("Status", "TEXT", false));
            ContainerDataFixture.SetRow("RLSReport", "r1", "Status", "Abierto", "Status", "Cerrado");
            var containers = new Container();
            // A third entry, by u2, is dated a day ahead so that in oldest-first order it must
            // come last.
            Assert.True(containers.InsertHistory("RLSReport", "r1", null, "Status", "Cerrado", null, "Archivado", null,
                DateTime.Now.AddDays(1), "a mano", 3, "u2"));

            DataTable history = new HistoryReport().SelectByReport("r1");

            // The first entry has no earlier value, so it reads as empty here whether it is stored
            // as null or as an empty string.
            Assert.Equal(new[] { "", "Abierto", "Cerrado" }, Db.Column(history, "LastValue"));
            Assert.Equal(new[] { "Abierto", "Cerrado", "Archivado" }, Db.Column(history, "NewValue"));
            Assert.Equal(new[] { "u1", "u1", "u2" }, Db.Column(history, "IdUser"));
            // InsertHistory only adds to the history: the container row still holds Cerrado, not
            // Archivado.
            Assert.Equal(new[] { "r1" }, Db.Column(new ContainerFunctions().SelectDataFromContainer("RLSReport",
                ContainerMaterializer.SerializeObjectToXML(Where("Status", "=", "Cerrado"))), "IdEntity"));
        }
    }
}
