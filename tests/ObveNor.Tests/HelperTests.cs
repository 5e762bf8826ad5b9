/*
 * Checks the JsonHelper text helpers, the hex and base64url extensions, the ObservableCollection
 * sort, the document file path from Config, and the ISerializable hooks that JsonHelper and
 * XmlHelper call.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ObveNor.Tests
{
    public class HelperTests
    {
        [Fact]
        public void FormatIndentsOutsideStringsAndCleanCompacts()
        {
            // The string value holds commas, braces, a colon, an escaped quote and an escaped
            // backslash. Format and Clean must leave it as it is, while empty {} and [] stay on
            // one line.
            var json = "{ \"a\" : [1, {}, []], \"b\" : \"x, {y}: \\\"z\\\\\" , \"c\" : { \"d\" : null } }";
            Assert.Equal("{\n  \"a\": [\n    1,\n    {},\n    []\n  ],\n  \"b\": \"x, {y}: \\\"z\\\\\",\n  \"c\": {\n    \"d\": null\n  }\n}",
                JsonHelper.Format(json, "  ").Replace("\r\n", "\n"));
            Assert.Equal("{\"a\":[1,{},[]],\"b\":\"x, {y}: \\\"z\\\\\",\"c\":{\"d\":null}}", JsonHelper.Clean(json));
        }

        [Fact]
        public void HexAndBase64UrlRoundTrip()
        {
            var data = new byte[] { 0x00, 0xAB, 0xFB, 0xFF, 0x3E, 0x7F };
            Assert.Equal("00ABFBFF3E7F", data.BytesToHex());
            Assert.Equal(data, "00ABFBFF3E7F".HexToBytes());
            Assert.Equal(data, "00abfbff3e7f".HexToBytes());
            // With an odd number of digits the last half byte is dropped, so "ABC" gives only
            // 0xAB.
            Assert.Equal(new byte[] { 0xAB }, "ABC".HexToBytes());

            // Standard base64 of these bytes is AKv7/z5/, and the url form writes the slashes as
            // underscores. "{}" encodes to e30= and loses its padding.
            Assert.Equal("AKv7_z5_", data.EncB64U());
            Assert.Equal(data, "AKv7_z5_".DecB64U());
            Assert.Equal("e30", "{}".EncB64U());
            Assert.Equal("{}", "e30".DecB64US());
        }

        private class Item
        {
            public int Key;
        }

        [Fact]
        public void SortMovesItemsIntoOrderKeepingTheSameCollection()
        {
            var items = new[] { 5, 1, 4, 1, 3 }.Select(k => new Item { Key = k }).ToList();
            var collection = new ObservableCollection<Item>(items);
            collection.Sort((p, q) => p.Key.CompareTo(q.Key));
            Assert.Equal(new[] { 1, 1, 3, 4, 5 }, collection.Select(i => i.Key));
            // Item has no Equals, so this compares references. It proves the same objects were
            // moved, and that the two Key 1 items keep their first order, as the stable OrderBy
            // does.
            Assert.Equal(items.OrderBy(i => i.Key), collection);
        }

        [Fact]
        public void DocumentFileIsNumberFolderThenMemoryAndJpkidInFixedDigits()
        {
            var file = Config.Instance.GetDocumentFile("ABC0123456789", 7, 42);
            Assert.StartsWith(Path.Combine(Config.Instance.StartDir, "data"), file);
            // The memory number 7 and the JPKID 42 are padded with leading zeros. The backslash in
            // the expected end ties this check to Windows paths.
            Assert.EndsWith("ABC0123456789\\007000000000000042.json", file);
        }

        public class Hooked : ISerializable
        {
            public string Name { get; set; }
            [Newtonsoft.Json.JsonIgnore, System.Xml.Serialization.XmlIgnore]
            public string Calls = "";
            public void BeforeSerialization() { Calls += "B"; }
            public void AfterSerialization() { Calls += "A"; }
            public void AfterDeserialization() { Calls += "D"; }
        }

        [Fact]
        public void SerializersRunTheHooksAroundWritingAndAfterReading()
        {
            var obj = new Hooked { Name = "x" };
            var json = JsonHelper.Deserialize<Hooked>(JsonHelper.Serialize(obj));
            var xml = XmlHelper.Deserialize<Hooked>(XmlHelper.Serialize(obj));
            // Each Serialize calls BeforeSerialization and then AfterSerialization on the object
            // it writes, once for JSON and once for XML. Calls is ignored by both serializers, so
            // each read copy gets only the D of AfterDeserialization.
            Assert.Equal("BABA", obj.Calls);
            Assert.Equal(("x", "D"), (json.Name, json.Calls));
            Assert.Equal(("x", "D"), (xml.Name, xml.Calls));
        }
    }
}
