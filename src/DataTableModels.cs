/*
 * Holds one page request as plain settable properties, with no validation and no defaults beyond
 * the language's: numbers start at zero, strings at null and IncludeBKP at false.
 */
namespace MIROLIX.Core
{
    /// <summary>
    /// Petición de una página de DataTables
    /// </summary>
    public class DataTableModels
    {
        public int draw { get; set; }
        public int start { get; set; }
        public int lenght { get; set; }
        public string orderdir { get; set; }
        public string orderby { get; set; }
        public string Search { get; set; }
        public string DataSource { get; set; }
        public string CodeName { get; set; }
        public bool IncludeBKP { get; set; }
    }
}
