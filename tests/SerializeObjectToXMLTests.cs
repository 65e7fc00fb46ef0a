/*
 * Checks the XML that SerializeObjectToXML builds from a condition dictionary. Under an SCD root,
 * each condition becomes one element named after its column and holding Operator and Value, so
 * Age's two conditions give two Age elements.
 */
namespace MIROLIX.SCD.DataAccess.Tests
{
    using System.Collections.Generic;
    using MIROLIX.Core;
    using Xunit;

    public class SerializeObjectToXMLTests
    {
        [Fact]
        public void ConditionsBecomeOneElementPerConditionUnderTheRoot()
        {
            var conditions = new Dictionary<string, List<ConditionStruct>>
            {
                { "Name", new List<ConditionStruct> { new ConditionStruct { Operator = "=", Value = "Ana" } } },
                { "Age", new List<ConditionStruct>
                    {
                        new ConditionStruct { Operator = ">", Value = "18" },
                        new ConditionStruct { Operator = "<", Value = "65" },
                    } },
            };

            // > and < are escaped as &gt; and &lt;, and Name comes before Age because it was added
            // first.
            Assert.Equal(
                "<SCD><Name><Operator>=</Operator><Value>Ana</Value></Name>"
                + "<Age><Operator>&gt;</Operator><Value>18</Value></Age>"
                + "<Age><Operator>&lt;</Operator><Value>65</Value></Age></SCD>",
                ContainerMaterializer.SerializeObjectToXML(conditions));
        }
    }
}
