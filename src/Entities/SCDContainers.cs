namespace MIROLIX.SCD.Entities
{
    /// <summary>
    /// Entidad de la tabla Containers
    /// </summary>
    public class SCDContainers
    {
        public string IdContainer { get; set; }
        public string Name { get; set; }
        public string CodeName { get; set; }
    }
}
