using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using NetPerf.Common;
using NetPerf.Common.Configuration;
using Xunit;

namespace NetPerf.Tests
{
    public class ConfigSerializerTests
    {
        public class Sample
        {
            [XmlAttribute("count")]
            public int Count { get; set; }

            public string Name { get; set; }

            [XmlArray("tags"), XmlArrayItem("tag")]
            public List<string> Tags { get; set; }
        }

        [Fact]
        public void SerializedClassDeserializesToTheSameValues()
        {
            var file = FilePath.Parse(Path.Combine(TestFiles.NewFolder(), "sample.xml"));
            var sample = new Sample { Count = 3, Name = "probe", Tags = new List<string> { "a", "b" } };

            ConfigSerializer.Serialize(sample, file);
            var read = ConfigSerializer.Deserialize<Sample>(file);

            Assert.Equal(3, read.Count);
            Assert.Equal("probe", read.Name);
            Assert.Equal(new[] { "a", "b" }, read.Tags);
        }
    }
}
