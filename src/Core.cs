namespace MIROLIX.Flux
{
    using Newtonsoft.Json;

    /// <summary>
    /// Funciones comunes
    /// </summary>
    public static class Core
    {
        /// <summary>
        /// Serializa un objeto en JSON y ese JSON en XML bajo el nodo raíz dado
        /// </summary>
        public static string SerializeObjectToXML(object toSerialize, JsonSerializerSettings jsonSettings, string rootNode)
        {
            string json = JsonConvert.SerializeObject(toSerialize, jsonSettings);
            return JsonConvert.DeserializeXmlNode(json, rootNode).OuterXml;
        }
    }
}
