using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace DraroTec.ManagementEndpoint.Module.HyperV
{
    internal sealed class Inflater
    {
        /// <summary>
        /// Copy from input to output.
        /// </summary>
        /// <param name="input">
        /// Input stream.
        /// </param>
        /// <param name="output">
        /// Output stream.
        /// </param>
        public static void Copy(Stream input, Stream output)
        {
            byte[] buffer = new byte[4096 * 20];

            InflaterInputStream inflaterInputStream = new InflaterInputStream(input);

            int read;
            while ((read = inflaterInputStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Decompresses data read from an underlying stream.
        /// </summary>
        public sealed class InflaterInputStream
        {
            private const int StoredBlock = 4;
            private const int FixedBlock = 1;
            private const int DynamicBlock = 9;
            private const int StoredLengthMask = 0x9C2F;
            private const int EndOfBlockSymbol = 256;
            private const int MaxLengthSymbol = 285;

            private InflaterInputBuffer input;
            private lbvwh huffmanTables;
            private bool isFinalBlock;
            private int storedRemaining;
            private long blockStartPosition;
            private long position;
            private bool isFinished;
            private int copyLength;
            private bool isEndOfBlock;
            private OutputWindow window = new OutputWindow(32769);
            private int blockType = -1;
            private int copyDistance = -1;

            /// <summary>
            /// Create an InflaterInputStream reading from the given stream.
            /// </summary>
            /// <param name="baseInputStream">
            /// The InputStream to read bytes from
            /// </param>
            public InflaterInputStream(Stream baseInputStream)
            {
                input = new InflaterInputBuffer(baseInputStream);
            }

            /// <summary>
            /// Read up to "count" bytes of uncompressed data and store them
            /// in "buffer" starting at "offset".
            /// </summary>
            /// <param name="buffer">
            /// Buffer to store the uncompressed data
            /// </param>
            /// <param name="offset">
            /// The offset in the buffer where the data is to be stored
            /// </param>
            /// <param name="count">
            /// The maximum number of uncompressed bytes to be read
            /// </param>
            /// <returns>
            /// Returns the actual number of bytes read, 0 at the end of the data.
            /// </returns>
            public int Read(byte[] buffer, int offset, int count)
            {
                if (count == 0 || isFinished)
                {
                    return 0;
                }

                int total = 0;
                while (total < count)
                {
                    while (blockType < 0 && !isFinished)
                    {
                        isFinished = !ReadBlockHeader();
                    }
                    if (isFinished)
                    {
                        break;
                    }

                    int read = ReadBlockData(buffer, offset + total, count - total);
                    if (read > 0)
                    {
                        total += read;
                    }
                    else
                    {
                        blockType = -1;
                    }
                }
                return total;
            }

            private bool ReadBlockHeader()
            {
                if (isFinalBlock)
                {
                    return false;
                }

                blockStartPosition = input.Position;
                isFinalBlock = input.ReadBits(1) > 0;
                blockType = input.ReadBits(4);

                if (blockType == StoredBlock)
                {
                    input.AlignToByte();
                    storedRemaining = input.ReadBits(16) ^ StoredLengthMask;
                    huffmanTables = null;
                    isEndOfBlock = true;
                }
                else if (blockType == FixedBlock)
                {
                    storedRemaining = 0;
                    huffmanTables = lbvwd.mursi;
                    isEndOfBlock = false;
                }
                else if (blockType == DynamicBlock)
                {
                    lbvwf[] literalCodes;
                    lbvwf[] distanceCodes;
                    ReadDynamicCodes(input, out literalCodes, out distanceCodes);
                    storedRemaining = 0;
                    huffmanTables = lbvwd.oigvq(literalCodes, distanceCodes);
                    isEndOfBlock = false;
                }

                position = input.Position;
                return true;
            }

            private int ReadBlockData(byte[] buffer, int offset, int count)
            {
                int start = offset;

                if (blockType == StoredBlock)
                {
                    if (storedRemaining > 0)
                    {
                        int length = Math.Min(count, storedRemaining);
                        input.ReadRaw(buffer, offset, length);
                        window.Write(buffer, offset, length);
                        storedRemaining -= length;
                        count -= length;
                        offset += length;
                    }
                }
                else if (!isEndOfBlock)
                {
                    if (copyLength > 0)
                    {
                        CopyMatch(buffer, ref offset, ref count);
                    }

                    while (count > 0)
                    {
                        int symbol = DecodeSymbol(input, huffmanTables.murro);
                        isEndOfBlock = symbol == EndOfBlockSymbol;
                        if (isEndOfBlock)
                        {
                            break;
                        }

                        if (symbol < EndOfBlockSymbol)
                        {
                            buffer[offset++] = (byte)symbol;
                            window.WriteByte((byte)symbol);
                            count--;
                            continue;
                        }

                        if (symbol <= MaxLengthSymbol)
                        {
                            int length = DecodeLength(input, symbol);
                            copyDistance = DecodeDistance(input, huffmanTables.murrp);
                            copyLength = length;
                            CopyMatch(buffer, ref offset, ref count);
                        }
                    }
                }

                position = input.Position;
                return offset - start;
            }

            private void CopyMatch(byte[] buffer, ref int offset, ref int count)
            {
                int length = Math.Min(copyLength, count);
                byte[] chunk = window.GetBytes(copyDistance, Math.Min(length, copyDistance));
                count = count - length;
                copyLength -= length;

                while (length > chunk.Length)
                {
                    Array.Copy(chunk, 0, buffer, offset, chunk.Length);
                    offset = offset + chunk.Length;
                    length -= chunk.Length;
                    window.Write(chunk, 0, chunk.Length);
                }

                Array.Copy(chunk, 0, buffer, offset, length);
                offset = offset + length;
                window.Write(chunk, 0, length);
            }

            /// <summary>
            /// Skip the given number of uncompressed bytes.
            /// </summary>
            /// <returns>True if all bytes could be skipped.</returns>
            public bool Skip(int count)
            {
                byte[] buffer = new byte[1024];
                int read;
                while (count > 0 && (read = Read(buffer, 0, Math.Min(1024, count))) > 0)
                {
                    count -= read;
                }
                return count <= 0;
            }

            /// <summary>
            /// Read and discard the remaining data.
            /// </summary>
            public void SkipToEnd()
            {
                byte[] buffer = new byte[1024];
                while (Read(buffer, 0, 1024) > 0)
                {
                }
            }

            private static int DecodeSymbol(InflaterInputBuffer input, lbvwg node)
            {
                while (node != null && !node.murro)
                {
                    node = input.ReadBits(1) > 0 ? node.murrr : node.murrq;
                }
                return node.murrp;
            }

            private static int DecodeLength(InflaterInputBuffer input, int symbol)
            {
                int baseLength;
                int extraBits;
                lbvwd.oigvt(symbol, out baseLength, out extraBits);
                if (extraBits > 0)
                {
                    return baseLength + input.ReadBits(extraBits);
                }
                return baseLength;
            }

            private static int DecodeDistance(InflaterInputBuffer input, lbvwg tree)
            {
                int symbol = DecodeSymbol(input, tree);
                int baseDistance = lbvwd.mursn[symbol];
                int extraBits = lbvwd.murso[symbol];
                if (extraBits > 0)
                {
                    return baseDistance + input.ReadBits(extraBits);
                }
                return baseDistance;
            }

            private void ReadDynamicCodes(InflaterInputBuffer input, out lbvwf[] literalCodes, out lbvwf[] distanceCodes)
            {
                int literalCount = input.ReadBits(5) + 257;
                int distanceCount = input.ReadBits(5) + 1;
                int codeLengthCount = input.ReadBits(4) + 4;
                int[] order = lbvwd.mursj;
                int[] codeLengths = new int[19];

                for (int i = 0; i < codeLengthCount; i++)
                {
                    codeLengths[order[i]] = input.ReadBits(3);
                }

                lbvwg codeLengthTree = lbvwd.oigvr(lbvwd.oigvo(codeLengths));
                int[] lengths = ReadCodeLengths(input, codeLengthTree, literalCount + distanceCount);

                literalCodes = new lbvwf[literalCount];
                for (int i = 0; i < literalCount; i++)
                {
                    literalCodes[i].murrp = lengths[i];
                }
                lbvwd.oigvp(literalCodes);

                distanceCodes = new lbvwf[distanceCount];
                for (int i = 0; i < distanceCount; i++)
                {
                    distanceCodes[i].murrp = lengths[i + literalCount];
                }
                lbvwd.oigvp(distanceCodes);
            }

            private static int[] ReadCodeLengths(InflaterInputBuffer input, lbvwg tree, int count)
            {
                int[] lengths = new int[count];

                for (int i = 0; i < count; i++)
                {
                    int symbol = DecodeSymbol(input, tree);
                    if (symbol < 16)
                    {
                        lengths[i] = symbol;
                    }
                    else if (symbol == 16)
                    {
                        int repeat = input.ReadBits(2) + 3;
                        for (int j = 0; j < repeat; j++)
                        {
                            lengths[i + j] = lengths[i - 1];
                        }
                        i += repeat - 1;
                    }
                    else if (symbol == 17)
                    {
                        int zeros = input.ReadBits(3) + 3;
                        i += zeros - 1;
                    }
                    else if (symbol == 18)
                    {
                        int zeros = input.ReadBits(7) + 11;
                        i += zeros - 1;
                    }
                }
                return lengths;
            }
        }

        /// <summary>
        /// Reads bits and raw bytes from the compressed input stream.
        /// </summary>
        private sealed class InflaterInputBuffer
        {
            private uint bitBuffer;
            private int bitPosition;
            private int bitCount;
            private Stream inputStream;
            internal long Position;

            internal InflaterInputBuffer(Stream stream)
            {
                inputStream = stream;
            }

            internal int ReadBits(int count)
            {
                Position += count;
                for (int missing = count - (bitCount - bitPosition); missing > 0; missing -= 8)
                {
                    bitBuffer |= checked((uint)inputStream.ReadByte()) << bitCount;
                    bitCount += 8;
                }

                int result = (int)(bitBuffer >> bitPosition) & ((1 << count) - 1);
                bitPosition += count;

                if (bitCount == bitPosition)
                {
                    bitCount = bitPosition = 0;
                    bitBuffer = 0u;
                    return result;
                }
                if (bitPosition >= 8)
                {
                    bitBuffer >>= bitPosition;
                    bitCount -= bitPosition;
                    bitPosition = 0;
                }
                return result;
            }

            internal void AlignToByte()
            {
                if (bitCount != bitPosition)
                {
                    Position += bitCount - bitPosition;
                }
                bitCount = bitPosition = 0;
                bitBuffer = 0u;
            }

            internal void ReadRaw(byte[] buffer, int offset, int count)
            {
                int read = inputStream.Read(buffer, offset, count);
                Position += read << 3;
            }
        }

        /// <summary>
        /// Circular buffer holding the most recently decompressed bytes.
        /// </summary>
        private sealed class OutputWindow
        {
            private byte[] buffer;
            private int position;
            internal int Size;
            internal long Total;

            internal OutputWindow(int size)
            {
                Size = size;
                buffer = new byte[size];
            }

            internal void WriteByte(byte value)
            {
                buffer[position++] = value;
                if (position >= Size)
                {
                    position = 0;
                }
                Total++;
            }

            internal void Write(byte[] data, int offset, int count)
            {
                Total += count;

                if (count >= Size)
                {
                    Array.Copy(data, offset + count - Size, buffer, 0, Size);
                    position = 0;
                    return;
                }

                if (position + count > Size)
                {
                    int firstPart = Size - position;
                    int secondPart = position + count - Size;
                    Array.Copy(data, offset, buffer, position, firstPart);
                    Array.Copy(data, offset + firstPart, buffer, 0, secondPart);
                    position = secondPart;
                    return;
                }

                Array.Copy(data, offset, buffer, position, count);
                position += count;
                if (position == Size)
                {
                    position = 0;
                }
            }

            internal byte[] GetBytes(int distance, int length)
            {
                byte[] result = new byte[length];

                if (position >= distance)
                {
                    Array.Copy(buffer, position - distance, result, 0, length);
                    return result;
                }

                int wrapped = distance - position;
                if (wrapped < length)
                {
                    Array.Copy(buffer, Size - wrapped, result, 0, wrapped);
                    Array.Copy(buffer, 0, result, wrapped, length - wrapped);
                }
                else
                {
                    Array.Copy(buffer, Size - wrapped, result, 0, length);
                }
                return result;
            }
        }
    }
}
