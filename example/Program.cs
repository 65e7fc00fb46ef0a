// Ejemplo: un contenedor RLSReport con dos propiedades, sus entidades, un cambio de campo y su historial.
using System;
using System.Data;
using MIROLIX.Core;
using MIROLIX.SCD.DataAccess;
using MIROLIX.SCD.Entities;

var container = new SCDContainers { IdContainer = "rls", Name = "Reportes", CodeName = "RLSReport" };
var properties = new PropertyDefinition();
var entities = new EntityDefinition();
var containers = new Container();

// Check throws when a call returns false, so the first failing step stops the run, with that
// object's Result.Exception as the inner exception.
Check(containers.InsertOne(container), containers);
string[] fields = { "Title", "Status" };
for (int i = 0; i < fields.Length; i++)
{
    var property = new SCDPropertyDefinition
    {
        IdPropertyDefinition = fields[i], Name = fields[i], CodeName = fields[i], PropertyTypeCode = "TEXT",
        PropertyValueSize = 50, InsertDateTime = DateTime.Now,
    };
    Check(properties.InsertOne(property), properties);
    // Each entity definition links the container to one property by their ids, and Order follows
    // the array, so Title gets 1 and Status gets 2.
    Check(entities.InsertOne(new SCDEntityDefinition
    {
        IdContainer = container.IdContainer, IdPropertyDefinition = property.IdPropertyDefinition, Order = i + 1, InsertDateTime = DateTime.Now,
    }), entities);
}
Check(containers.CreateTable(container.CodeName), containers);

foreach (string id in new[] { "r1", "r2" })
{
    Check(containers.MaterializeEntities(container.CodeName, id), containers);
    Check(containers.ChangeStatusFields(container.CodeName, "Title", "Reporte " + id, id, "admin", "alta", 1), containers);
}
Check(containers.ChangeStatusFields(container.CodeName, "Status", "Cerrado", "r1", "admin", "revisado", 2), containers);

var materializer = new ContainerMaterializer();
DataSet page = materializer.SelectAll(new DataTableModels { draw = 1, start = 0, lenght = 10, orderby = "IdEntity", orderdir = "asc", CodeName = container.CodeName });
// A null DataSet is treated as failure here, and the materializer's Result supplies the inner
// exception.
Check(page != null, materializer);
// Only the first table of the DataSet is printed.
Print("Filas de " + container.CodeName, page.Tables[0]);

var history = new HistoryReport();
DataTable rows = history.SelectByReport("r1");
Check(rows != null, history);
Print("Historial de r1", rows);

// Result is read only when ok is false, so the access object must have set it during the failing
// call; a null Result would raise NullReferenceException instead.
static void Check(bool ok, CommonDataAccess access)
{
    if (!ok)
    {
        throw new InvalidOperationException("La llamada falló", access.Result.Exception);
    }
}

static void Print(string title, DataTable table)
{
    Console.WriteLine(title + ":");
    foreach (DataRow row in table.Rows)
    {
        // string.Join calls ToString on each cell, so a DBNull value prints as an empty field
        // between the separators.
        Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
    }
}
