/*
 * Maps one row of EntityDefinitions, which ties a container to a property definition by their ids
 * and gives that property its place in the container's Order. The nullable flags and update fields
 * stay null unless set, as the example leaves them on insert.
 */
namespace MIROLIX.SCD.Entities
{
    using System;

    /// <summary>
    /// Entidad de la tabla EntityDefinitions
    /// </summary>
    public class SCDEntityDefinition
    {
        public string IdEntityDefinition { get; set; }
        public string IdContainer { get; set; }
        public string IdPropertyDefinition { get; set; }
        public bool? IsRequired { get; set; }
        public string Regex { get; set; }
        public bool? IsUnique { get; set; }
        public bool? IsIndex { get; set; }
        public int Order { get; set; }
        public string SectionCodeName { get; set; }
        public DateTime InsertDateTime { get; set; }
        public string IdUserUpdate { get; set; }
        public DateTime? UpdateDateTime { get; set; }
        public bool? IsDisabled { get; set; }
    }
}
