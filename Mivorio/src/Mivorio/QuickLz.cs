using System;

namespace Mivorio
{
    /// <summary>
    /// Decompression of QuickLZ level 1 data, the form downloaded asset bundles come in.
    /// A block starts with a header: a flag byte (bit 0 compressed, bit 1 nine-byte header,
    /// bits 2-3 the level), then the compressed and the decompressed size (one byte each in the
    /// three-byte header, four little-endian bytes each in the nine-byte one). A compressed body
    /// is 32-bit control words, each followed by the items its bits tell apart: 0 a literal byte,
    /// 1 a match (12-bit hash of the three bytes it starts with, and its length). Both sides keep
    /// the same table from that hash to the last place those bytes were seen.
    /// </summary>
    public static class QuickLz
    {
        private const int HashValues = 4096;
        private const int UnconditionalMatchLength = 6;
        private const int UncompressedEnd = 4;
        private const int CwordLength = 4;

        public static byte[] Decompress(byte[] source)
        {
            var headerLength = (source[0] & 2) == 2 ? 9 : 3;
            var size = headerLength == 9 ? (int)ReadUInt32(source, 5) : source[2];
            var level = (source[0] >> 2) & 3;
            var destination = new byte[size];

            if ((source[0] & 1) == 0)
            {
                Array.Copy(source, headerLength, destination, 0, size);
                return destination;
            }
            if (level != 1)
                throw new NotSupportedException("QuickLZ level " + level);

            var hashTable = new int[HashValues];
            var src = headerLength;
            var dst = 0;
            var lastMatchStart = size - UnconditionalMatchLength - UncompressedEnd - 1;
            var lastHashed = -1;
            uint cword = 1;
            uint fetch = 0;

            for (;;)
            {
                if (cword == 1)
                {
                    cword = ReadUInt32(source, src);
                    src += CwordLength;
                    if (dst <= lastMatchStart)
                        fetch = Read24(source, src);
                }

                if ((cword & 1) == 1)
                {
                    cword >>= 1;
                    var offset = hashTable[(fetch >> 4) & 0xfff];
                    int matchLength;
                    if ((fetch & 0xf) != 0)
                    {
                        matchLength = (int)(fetch & 0xf) + 2;
                        src += 2;
                    }
                    else
                    {
                        matchLength = source[src + 2];
                        src += 3;
                    }

                    // Byte by byte: a match may overlap the bytes it is writing.
                    for (var i = 0; i < matchLength; i++)
                        destination[dst + i] = destination[offset + i];
                    dst += matchLength;

                    fetch = Read24(destination, lastHashed + 1);
                    while (lastHashed < dst - matchLength)
                    {
                        lastHashed++;
                        hashTable[((fetch >> 12) ^ fetch) & 0xfff] = lastHashed;
                        fetch = ((fetch >> 8) & 0xffff) | ((uint)destination[lastHashed + 3] << 16);
                    }
                    fetch = Read24(source, src);
                    lastHashed = dst - 1;
                }
                else if (dst <= lastMatchStart)
                {
                    destination[dst++] = source[src++];
                    cword >>= 1;
                    while (lastHashed < dst - 3)
                    {
                        lastHashed++;
                        var bytes = Read24(destination, lastHashed);
                        hashTable[((bytes >> 12) ^ bytes) & 0xfff] = lastHashed;
                    }
                    fetch = ((fetch >> 8) & 0xffff) | ((uint)source[src + 2] << 16);
                }
                else
                {
                    // The last bytes are all literals.
                    while (dst < size)
                    {
                        if (cword == 1)
                        {
                            src += CwordLength;
                            cword = 0x80000000;
                        }
                        destination[dst++] = source[src++];
                        cword >>= 1;
                    }
                    return destination;
                }
            }
        }

        private static uint ReadUInt32(byte[] buffer, int index)
        {
            return buffer[index] | (uint)buffer[index + 1] << 8 | (uint)buffer[index + 2] << 16 | (uint)buffer[index + 3] << 24;
        }

        private static uint Read24(byte[] buffer, int index)
        {
            return buffer[index] | (uint)buffer[index + 1] << 8 | (uint)buffer[index + 2] << 16;
        }
    }
}
