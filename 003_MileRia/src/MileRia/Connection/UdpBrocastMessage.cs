using System;

namespace MileRia.Connection
{
    /// <summary>
    /// One printer announcement on UDP port 5090 ("WTIP:.. WTNAME:.. WTTYPE:.. WTID:.."). Two
    /// messages are equal when all four fields are, so a repeated announcement changes nothing.
    /// </summary>
    public class UdpBrocastMessage
    {
        public string IP { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string WTID { get; set; }

        public override bool Equals(object obj)
        {
            return obj is UdpBrocastMessage other
                && IP == other.IP && Name == other.Name && Type == other.Type && WTID == other.WTID;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(IP, Name, Type, WTID);
        }
    }
}
