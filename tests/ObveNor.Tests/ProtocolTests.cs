/*
 * Serializes the Request classes with JsonHelper and parses the bytes as a Newtonsoft JObject to
 * check their wire shape. The checks cover the command name and where the session goes: at the top
 * level, except in sessionEnd, which puts it in data. They also check that the password is sent as
 * upper-case hex SHA-256 and that fields left unset or unused by a mode are not written. It also
 * reads a sample readJPKID event answer and maps document codes to TypDokumentu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObveNor.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// JsonHelper.Serialize gives UTF-8 bytes. The text is parsed into a JObject, whose indexer
        /// gives null for a missing key, which the Assert.Null checks rely on.
        /// </summary>
        private static JObject Json<T>(T request) => JObject.Parse(Encoding.UTF8.GetString(JsonHelper.Serialize(request)));

        [Fact]
        public void SessionBeginSendsTheUpperCaseHexSha256OfThePassword()
        {
            var json = Json(new RequestSessionBegin("kasjer", "tajne hasło"));
            Assert.Equal("sessionBegin", (string)json["command"]);
            Assert.Equal("kasjer", (string)json["data"]["user"]);
            // Convert.ToHexString writes upper-case digits, so the hash must match in that case.
            // The Polish letter shows the hash is taken over the password's UTF-8 bytes.
            Assert.Equal(Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("tajne hasło"))), (string)json["data"]["pass"]);
        }

        [Fact]
        public void SessionEndCarriesTheSessionInData()
        {
            var json = Json(new RequestSessionEnd("S1"));
            Assert.Equal("sessionEnd", (string)json["command"]);
            // sessionEnd is the one request here without a top-level session.
            Assert.Null(json["session"]);
            Assert.Equal("S1", (string)json["data"]["session"]);
        }

        [Fact]
        public void SetGroupsAndSetPluCarrySessionAtTheTopAndModeAndItemsInData()
        {
            var groups = Json(new RequestSetGroups("S1", "clear", new List<RequestSetGroupsItem> { new RequestSetGroupsItem { symbol = "A", number = -1, name = "Napoje", active = true } }));
            Assert.Equal("setGroups", (string)groups["command"]);
            Assert.Equal("S1", (string)groups["session"]);
            Assert.Null(groups["data"]["session"]);
            Assert.Equal("clear", (string)groups["data"]["mode"]);
            Assert.Equal(-1, (int)groups["data"]["items"][0]["number"]);

            var plu = Json(new RequestSetPLU("S1", "replace", new List<RequestSetPLUItem> { new RequestSetPLUItem { number = 7, type = 2, name = "Butelka", price = 50 } }));
            Assert.Equal("setPLU", (string)plu["command"]);
            Assert.Equal("S1", (string)plu["session"]);
            Assert.Equal("replace", (string)plu["data"]["mode"]);
            var item = (JObject)plu["data"]["items"][0];
            // Only the four set fields are written, in this order. Other fields left at their
            // defaults, such as the false discountable, are left out.
            Assert.Equal(new[] { "number", "type", "name", "price" }, item.Properties().Select(p => p.Name));
        }

        [Fact]
        public void ReadRequestsLeaveOutWhatTheirModeDoesNotUse()
        {
            var groups = Json(new RequestGetGroups("S1", "B"));
            // The constructors set mode themselves and add only the field that mode reads:
            // category for groups and range for PLUs.
            Assert.Equal(new[] { "mode", "category" }, ((JObject)groups["data"]).Properties().Select(p => p.Name));
            var plu = Json(new RequestGetPLU("S1", 101));
            Assert.Equal(new[] { "mode", "range" }, ((JObject)plu["data"]).Properties().Select(p => p.Name));
            Assert.Equal(101, (int)plu["data"]["range"]);
            Assert.Equal(42, (long)Json(new RequestReadJpkid("S1", 42))["data"]["jpkid"]);
        }

        [Fact]
        public void ReadJpkidEventAnswerParsesWithItsNumberedKeysAndStringRates()
        {
            // The document's typ object uses two-digit keys, "00" and "21", that must land in the
            // typ00 and typ21 members. The stPTU wart value is a number for one rate and the
            // string ZW for the other, so the member must take both kinds. The number is read as a
            // long, 2300L.
            var text = "{\"code\":0,\"message\":\"OK\",\"result\":{\"type\":\"ZE\",\"document\":{\"JPKID\":6,\"dataCzas\":\"2026-01-02T10:00:00\",\"nrRapDob\":3," +
                "\"typ\":{\"00\":{\"info\":\"FISKALIZACJA\",\"pamiecChr\":1,\"stPTU\":[{\"id\":\"A\",\"wart\":2300},{\"id\":\"E\",\"wart\":\"ZW\"}]}," +
                "\"21\":{\"info\":\"HARMONOGRAM\",\"atrybuty\":{\"sendFreqEventHub\":60,\"checkFreqWebApi\":30,\"shippmentType\":\"auto\"}}}}}}";
            var response = JsonHelper.Deserialize<ResponseReadJpkid>(Encoding.UTF8.GetBytes(text));
            var doc = response.result.document;
            Assert.Equal(TypDokumentu.Zdarzenie, response.result.type.GetDocumentType());
            Assert.Equal("2026-01-02T10:00:00", doc.dataCzas);
            Assert.Equal(2300L, doc.typ.typ00.stPTU[0].wart);
            Assert.Equal("ZW", doc.typ.typ00.stPTU[1].wart);
            Assert.Equal(30, doc.typ.typ21.atrybuty.checkFreqWebApi);
            Assert.Null(doc.typ.typ01);
        }

        [Theory]
        [InlineData("PR", TypDokumentu.Paragon)]
        [InlineData("PA", TypDokumentu.ParagonAnulowany)]
        [InlineData("WN", TypDokumentu.WydrukNiefiskalny)]
        [InlineData("RD", TypDokumentu.RaportDobowy)]
        [InlineData("RF", TypDokumentu.RaportFiskalizacji)]
        [InlineData("ZE", TypDokumentu.Zdarzenie)]
        [InlineData("FV", TypDokumentu.Nieokreslony)]
        [InlineData(null, TypDokumentu.Nieokreslony)]
        public void DocumentCodesMapToTypes(string code, TypDokumentu type)
        {
            // GetDocumentType is a string extension. Null and codes it does not map, such as FV,
            // give Nieokreslony, not Nieznany.
            Assert.Equal(type, code.GetDocumentType());
        }
    }
}
