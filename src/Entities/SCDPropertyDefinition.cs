/*
 * Maps one row of PropertyDefinitions, the field that entity definitions point to by
 * IdPropertyDefinition. Nullable members stay null unless set, and the example gives each property
 * the type code TEXT and a PropertyValueSize of 50.
 */
namespace MIROLIX.SCD.Entities
{
    using System;

    /// <summary>
    /// Entidad de la tabla PropertyDefinitions
    /// </summary>
    public class SCDPropertyDefinition
    {
        public string IdPropertyDefinition { get; set; }
        public string Name { get; set; }
        public string CodeName { get; set; }
        public string PropertyTypeCode { get; set; }
        public int? PropertyValueSize { get; set; }
        public string Regex { get; set; }
        public DateTime InsertDateTime { get; set; }
        public string IdUserUpdate { get; set; }
        public DateTime? UpdateDateTime { get; set; }
        public bool? IsDisabled { get; set; }
    }
}
