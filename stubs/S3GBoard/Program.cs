// Stand-in for an S3G printer board (a device that can't be had): reads S3G request packets from a serial port
// (one end of a pseudo-terminal pair) and answers each with a response packet.
//   socat pty,raw,echo=0,link=DIR/a pty,raw,echo=0,link=DIR/b &
//   dotnet run --project stubs/S3GBoard -- DIR/b [EEPROM-IMAGE]      (the driver then opens DIR/a)
// A packet is 0xD5, the payload length, the payload (command or response code first, little-endian values)
// and the iButton CRC-8 of the payload.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace S3GBoard
{
    static class Program
    {
        const byte StartByte = 0xD5;

        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: S3GBoard PORTPATH [eeprom-image-file]");
                return 2;
            }
            var board = new Board(args.Length > 1 ? args[1] : null);
            using var port = new SerialPort(args[0], 115200);
            port.Open();
            Stream link = port.BaseStream;
            Console.WriteLine("S3GBoard ready on " + args[0]);
            bool lastFailed = false;
            try
            {
                while (true)
                {
                    if (Next(link) != StartByte)
                    {
                        board.NoiseByteCount++;
                        continue;
                    }
                    var payload = new byte[Next(link)];
                    for (int i = 0; i < payload.Length; i++)
                    {
                        payload[i] = Next(link);
                    }
                    bool crcOK = Next(link) == Crc(payload);
                    board.PacketCount++;
                    board.PacketRetryCount += lastFailed ? 1 : 0;
                    board.PacketFailureCount += crcOK ? 0 : 1;
                    lastFailed = !crcOK;
                    byte[] reply = !crcOK ? new[] { Reply.CRC_MISMATCH } : payload.Length == 0 ? new[] { Reply.UNSUPPORTED } : board.Handle(payload);
                    var packet = new List<byte> { StartByte, (byte)reply.Length };
                    packet.AddRange(reply);
                    packet.Add(Crc(reply));
                    link.Write(packet.ToArray());
                    link.Flush();
                    board.SentPacketCount++;
                }
            }
            catch (Exception e) when (e is IOException || e is EndOfStreamException || e is InvalidOperationException)
            {
                Console.WriteLine("S3GBoard: port closed");
            }
            return 0;
        }

        static byte Next(Stream link)
        {
            int b = link.ReadByte();
            return b < 0 ? throw new EndOfStreamException() : (byte)b;
        }

        // Dallas/Maxim iButton CRC-8 (reflected polynomial 0x8C, starting at 0).
        public static byte Crc(byte[] data)
        {
            byte crc = 0;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (byte)((crc & 1) != 0 ? (crc >> 1) ^ 0x8C : crc >> 1);
                }
            }
            return crc;
        }
    }

    // Reads a payload's little-endian values in sequence.
    class Reader
    {
        readonly byte[] data;
        int at;

        public Reader(byte[] data)
        {
            this.data = data;
        }

        public bool More => at < data.Length;

        public byte U8()
        {
            return data[at++];
        }

        public int U16()
        {
            return U8() | U8() << 8;
        }

        public long U32()
        {
            return (uint)(U16() | U16() << 16);
        }

        public byte[] Bytes(int count)
        {
            if (at + count > data.Length)
            {
                throw new IndexOutOfRangeException();
            }
            byte[] bytes = data.AsSpan(at, count).ToArray();
            at += count;
            return bytes;
        }

        public string CString()
        {
            int end = Array.IndexOf(data, (byte)0, at);
            string text = Encoding.ASCII.GetString(Bytes((end < 0 ? data.Length : end) - at));
            at = Math.Min(at + 1, data.Length);
            return text;
        }
    }

    // Writes a response payload: the response code, then little-endian values.
    class Writer : List<byte>
    {
        public Writer(byte code)
        {
            Add(code);
        }

        public byte Last => this[Count - 1];

        public void U8(int value)
        {
            Add((byte)value);
        }

        public void U16(int value)
        {
            U8(value);
            U8(value >> 8);
        }

        public void U32(long value)
        {
            U16((int)value);
            U16((int)(value >> 16));
        }

        public void Bytes(byte[] bytes)
        {
            AddRange(bytes);
        }

        public void CString(string text)
        {
            AddRange(Encoding.ASCII.GetBytes(text));
            Add(0);
        }
    }
}
