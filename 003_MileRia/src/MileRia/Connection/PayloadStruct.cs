using System.Text;

namespace MileRia.Connection
{
    /// <summary>
    /// One frame of the LAN printer protocol, the same for requests and replies: bytes 0-1 hold the
    /// data length (high byte first), byte 2 the command letter, then come the data and a 16-bit
    /// checksum (high byte first), the sum of the command byte and the data bytes. The printer
    /// acknowledges each upload frame with 5 data bytes, 10 bytes in all: a status ('1' error,
    /// '2' resend, anything else OK) and the count of file bytes it holds (32 bits, high first).
    /// </summary>
    public class PayloadStruct
    {
        public const int HeaderLength = 3;
        public const int ChecksumLength = 2;

        private readonly byte[] data;

        public char Command { get; private set; }

        public PayloadStruct(char command) : this(command, new byte[0])
        {
        }

        public PayloadStruct(char command, string text) : this(command, Encoding.Default.GetBytes(text ?? ""))
        {
        }

        public PayloadStruct(char command, byte[] data)
        {
            Command = command;
            this.data = data ?? new byte[0];
        }

        public int AllByteLength => HeaderLength + data.Length + ChecksumLength;

        public byte[] Buffer()
        {
            var buffer = new byte[AllByteLength];
            buffer[0] = (byte)(data.Length >> 8);
            buffer[1] = (byte)data.Length;
            buffer[2] = (byte)Command;
            data.CopyTo(buffer, HeaderLength);
            int checksum = Checksum((byte)Command, data);
            buffer[buffer.Length - 2] = (byte)(checksum >> 8);
            buffer[buffer.Length - 1] = (byte)checksum;
            return buffer;
        }

        public static int Checksum(byte command, byte[] data)
        {
            int sum = command;
            foreach (var b in data)
            {
                sum += b;
            }
            return sum & 0xFFFF;
        }
    }
}
