/*
 * Checks that a list of ServerEntry objects survives XML serialization with its configuration
 * intact while measured values come back at their defaults, and that the text properties show a
 * measured value or a dash. Each test builds entries directly and compares tuples of properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace OSIRIS.Tests
{
    public class ServerEntryTests
    {
        [Fact]
        public void ListRoundTripsThroughXmlWithoutLiveResults()
        {
            var entries = new List<ServerEntry>
            {
                new() { Name = "Alpha", Game = "Arma", Host = "alpha.test", GamePort = "2302", QueryPort = "2303", Status = "Online",
                        PingMs = 42, Players = 7, MaxPlayers = 64, LastChecked = new DateTime(2026, 12, 13, 19, 5, 9) },
                new() { Name = "Beta", Host = "beta.test", GamePort = "27015" },
            };
            var serializer = new XmlSerializer(typeof(List<ServerEntry>));
            var writer = new StringWriter();
            serializer.Serialize(writer, entries);

            var read = (List<ServerEntry>)serializer.Deserialize(new StringReader(writer.ToString()))!;

            Assert.Equal(2, read.Count);
            var alpha = read[0];
            Assert.Equal(("Alpha", "Arma", "alpha.test", "2302", "2303", "Online"),
                (alpha.Name, alpha.Game, alpha.Host, alpha.GamePort, alpha.QueryPort, alpha.Status));
            // PingMs, Players, MaxPlayers and LastChecked are set before writing yet read back as
            // -1 and DateTime.MinValue, so these values are expected not to be carried through the
            // XML.
            Assert.Equal((-1, -1, -1, DateTime.MinValue), (alpha.PingMs, alpha.Players, alpha.MaxPlayers, alpha.LastChecked));
            Assert.Equal(("—", "—", "—"), (alpha.PingText, alpha.PlayersText, alpha.LastCheckedText));
            // Beta never set Game or Status, so this checks a fresh entry's defaults: an empty
            // Game and the "Wird geprüft" status.
            Assert.Equal(("Beta", "", "Wird geprüft"), (read[1].Name, read[1].Game, read[1].Status));
        }

        [Fact]
        public void TextPropertiesShowMeasuredValuesAndDashOtherwise()
        {
            // Zero ping and zero players count as real measurements, so they must be shown as
            // numbers, not the dash.
            var entry = new ServerEntry { Host = "alpha.test", GamePort = "2302", PingMs = 0, Players = 0, MaxPlayers = 32,
                                          LastChecked = new DateTime(2026, 12, 13, 19, 5, 9) };

            Assert.Equal("0 ms", entry.PingText);
            Assert.Equal("0 / 32", entry.PlayersText);
            Assert.Equal("19:05:09", entry.LastCheckedText);
            Assert.Equal("alpha.test:2302", entry.Address);

            // PlayersText needs both Players and MaxPlayers measured; either one at -1 gives the
            // dash.
            entry.MaxPlayers = -1;
            Assert.Equal("—", entry.PlayersText);
            entry.MaxPlayers = 32;
            entry.Players = -1;
            Assert.Equal("—", entry.PlayersText);
            // A new entry has no measured ping, so PingText is the dash.
            Assert.Equal("—", new ServerEntry().PingText);
        }
    }
}
