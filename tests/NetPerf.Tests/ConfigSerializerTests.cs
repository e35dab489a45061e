/*
 * Tests that ConfigSerializer writes an XML-serializable class and reads it back with the same
 * values, once through a stream and once through a file path. Attribute-mapped, element-mapped,
 * enum, decimal, list and null properties are covered, as is an element the class does not know.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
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

        public enum Shade { Light, Dark }

        public class Styled
        {
            [XmlAttribute("name")]
            public string Name { get; set; }

            [XmlAttribute("rate")]
            public decimal Rate { get; set; }

            public Shade Shade { get; set; }

            public string Note { get; set; }

            public List<int> Sizes { get; set; }
        }

        [Fact]
        public void StringDecimalEnumAndNullPropertiesRoundTripPastAnUnknownElement()
        {
            var stream = new MemoryStream();
            ConfigSerializer.Serialize(new Styled { Name = "n", Rate = 1.5m, Shade = Shade.Dark }, stream);
            // The inserted element matches no property of Styled, so reading must skip it and
            // still fill Shade; the replacement only works because Shade is written as an element
            // while Name and Rate are attributes.
            var xml = Encoding.UTF8.GetString(stream.ToArray()).Replace("<Shade>", "<extra><a /></extra><Shade>");

            var read = ConfigSerializer.Deserialize<Styled>(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

            Assert.Equal("n", read.Name);
            Assert.Equal(1.5m, read.Rate);
            Assert.Equal(Shade.Dark, read.Shade);
            // Note was null when written and must stay null after reading.
            Assert.Null(read.Note);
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
            // xUnit compares the list and the array item by item, in order.
            Assert.Equal(new[] { "a", "b" }, read.Tags);
        }
    }
}
