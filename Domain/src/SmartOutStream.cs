using System;
using System.IO;

namespace Domain
{
    /// <summary>
    /// Packs written bytes behind the SmartStream header: the header byte, the flag byte, then the
    /// body. Only raw packing is done here; encryption is the original's hidden scheme and is not
    /// written, so a key set on the stream makes packing refuse.
    /// </summary>
    public class SmartOutStream : MemoryStream
    {
        public uint EncryptionKey { get; set; }

        public byte[] GetPackedBuffer()
        {
            if (EncryptionKey != 0)
                throw new NotSupportedException("SmartOutStream: encryption is not available");

            var body = ToArray();
            var packed = new byte[body.Length + 2];
            packed[0] = SmartStream.SsHeader;
            packed[1] = 0;
            Buffer.BlockCopy(body, 0, packed, 2, body.Length);
            return packed;
        }
    }
}
