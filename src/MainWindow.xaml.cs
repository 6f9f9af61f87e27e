/*
 * Holds one server's settings and the result of its last check, with read-only text properties
 * that format values for display. Only the six string properties are written by XML serialization.
 */
using System;
using System.Xml.Serialization;

namespace OSIRIS
{
    public class ServerEntry
    {
        public string Name { get; set; } = "";
        public string Game { get; set; } = "";
        public string Host { get; set; } = "";
        public string GamePort { get; set; } = "";
        public string QueryPort { get; set; } = "";
        public string Status { get; set; } = "Wird geprüft";
        /// <summary>
        /// The -1 defaults mean the value is unknown, and PingText and PlayersText then show a
        /// dash. For example, Players 3 with MaxPlayers -1 still shows a dash.
        /// </summary>
        [XmlIgnore] public int PingMs { get; set; } = -1;
        [XmlIgnore] public int Players { get; set; } = -1;
        [XmlIgnore] public int MaxPlayers { get; set; } = -1;
        [XmlIgnore] public DateTime LastChecked { get; set; } = DateTime.MinValue;

        [XmlIgnore] public string PingText => PingMs < 0 ? "—" : $"{PingMs} ms";
        [XmlIgnore] public string PlayersText => Players < 0 || MaxPlayers < 0 ? "—" : $"{Players} / {MaxPlayers}";
        [XmlIgnore] public string LastCheckedText => LastChecked == DateTime.MinValue ? "—" : LastChecked.ToString("HH:mm:ss");
        [XmlIgnore] public string Address => $"{Host}:{GamePort}";
    }
}
