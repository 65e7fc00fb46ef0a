namespace MIROLIX.Core
{
    /// <summary>
    /// Una condición sobre una columna
    /// </summary>
    public struct ConditionStruct
    {
        public string Operator { get; set; }
        public string Value { get; set; }
    }
}
