namespace MileRia.Connection
{
    /// <summary>
    /// Decodes PayloadStruct frames one byte at a time. Command and Data() give the last frame
    /// that arrived whole with a matching checksum; before that Command is 0 and Data() is empty.
    /// </summary>
    public class Packet
    {
        private int position;
        private int length;
        private byte command;
        private byte[] buffer;
        private int checksum;
        private byte[] data = new byte[0];

        public byte Command { get; private set; }

        public void Receiver(byte value)
        {
            int index = position++ - PayloadStruct.HeaderLength;
            if (index == -3)
            {
                length = value << 8;
            }
            else if (index == -2)
            {
                length |= value;
                buffer = new byte[length];
            }
            else if (index == -1)
            {
                command = value;
            }
            else if (index < length)
            {
                buffer[index] = value;
            }
            else if (index == length)
            {
                checksum = value << 8;
            }
            else
            {
                checksum |= value;
                position = 0;
                if (checksum == PayloadStruct.Checksum(command, buffer))
                {
                    Command = command;
                    data = buffer;
                }
            }
        }

        public byte[] Data()
        {
            return data;
        }
    }
}
