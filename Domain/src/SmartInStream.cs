using System;
using System.IO;

namespace Domain
{
    /// <summary>
    /// Reads a buffer packed by SmartOutStream. Raw bodies are read; compressed or encrypted ones
    /// are refused, as the original's schemes for them are not written.
    /// </summary>
    public class SmartInStream : MemoryStream
    {
        // The capacity is the body's length, so GetBuffer gives exactly the body.
        public SmartInStream(byte[] packed)
            : base(Math.Max(0, packed.Length - 2))
        {
            if (packed.Length < 2 || packed[0] != SmartStream.SsHeader)
                throw new InvalidDataException("SmartInStream: no SmartStream header");
            if (packed[1] != 0)
                throw new NotSupportedException("SmartInStream: packing flags " + packed[1] + " are not available");

            Write(packed, 2, packed.Length - 2);
            Position = 0;
        }
    }
}
