namespace GDownloader
{
    /// <summary>
    /// The check byte of a frame: the XOR of its header and payload, bytes 0 to 3 + len - 1, where
    /// len is the payload length in bytes 1-2 big-endian. Callers put it at offset 3 + len.
    /// </summary>
    class Crc
    {
        public byte EasyCRC(byte[] frame)
        {
            int len = frame[1] * 256 + frame[2];
            byte crc = 0;
            for (int i = 0; i < 3 + len; i++)
                crc ^= frame[i];
            return crc;
        }
    }
}
