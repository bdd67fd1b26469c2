/*
 * Decompresses a block-structured, Huffman-coded bit stream from one stream into another.
 * Decompress pulls 81920-byte chunks from Decoder.Read until it returns zero. Decoder reads each
 * block header through BitReader, then fills the caller's buffer either with raw bytes or by
 * walking code trees to literal bytes and back-references. Every output byte is also written to
 * OutputWindow so that later back-references can copy from it. State survives across Read calls:
 * blockType -1 means a header is due, and matchLength carries an unfinished copy into the next
 * call.
 */
using System;
using System.IO;
internal sealed class DeflateDecoder
{
    public static void Decompress(Stream source, Stream destination)
    {byte[] buffer = new byte[81920];
        Decoder decoder = new Decoder(source);
        // Read returns fewer bytes than asked only once the last block is used up, so a zero
        // result marks the end.
        while(true)
        {int read = decoder.Read(buffer, 0, buffer.Length);
            if(read <= 0)
            {
                break;
            }
            destination.Write(buffer, 0, read);
        }
    }
    public sealed class Decoder
    {private BitReader input;
        /// <summary>
        /// Trees for the current block; null while a raw block is being copied.
        /// </summary>
        private yawod tables;
        private bool lastBlock;
        /// <summary>
        /// -1 means the next Read must parse a block header before producing data.
        /// </summary>
        private int blockType=-1;
        /// <summary>
        /// matchDistance and matchLength describe a back-reference that may be only partly copied
        /// when the caller's buffer fills.
        /// </summary>
        private int matchDistance=-1;
        private int storedRemaining;
        private long bitPosition;
        private long blockStart;
        private bool finished;
        private int matchLength;
        /// <summary>
        /// True once symbol 256 has been decoded, or from the start of a raw block, so the symbol
        /// loop is skipped.
        /// </summary>
        private bool blockEnd;
        private OutputWindow window=new OutputWindow(32768 + 1);
        public Decoder(Stream source)
        {
            input=new BitReader(source);
        }

        public int Read(byte[] buffer, int offset, int count)
        {if(count == 0 || finished)
            {
                return 0;
            }
            int total = 0;
            while(total < count)
            {while(blockType < 0 && !finished)
                {finished = !ReadBlockHeader();
                }
                if(finished)
                {
                    break;
                }
                int read = ReadBlockData(buffer, offset + total, count - total);
                // A block yields zero when it is exhausted (no raw bytes left, or end symbol
                // seen), so blockType is reset and the loop reads the next header.
                if(read <= 0)
                {blockType = -1;
                }
                else
                {total += read;
                }
            }
            return total;
        }
        private bool ReadBlockHeader()
        {if(lastBlock)
            {
                return false;
            }
            blockStart = input.position;
            // The first bit read is the last-block flag and the next three are the block type.
            lastBlock = input.ReadBits(1) > 0;
            blockType = input.ReadBits(3);
            if(blockType == 3)
            {input.AlignToByte();
                storedRemaining = input.ReadBits(16) ^ 65041;
                tables = null;
                blockEnd = true;
            }
            else if(blockType == 4)
            {storedRemaining = 0;
                // Type 4 uses the shared yawnz.hxgfg tables, while type 6 builds its own from
                // lengths stored in the stream.
                tables = yawnz.hxgfg;
                blockEnd = false;
            }
            else if(blockType == 6)
            {yawob[] literals, distances;
                ReadDynamicTables(input, out literals, out distances);
                storedRemaining = 0;
                tables = yawnz.otcyd(literals, distances);
                blockEnd = false;
            }
            bitPosition=input.position;
            return true;
        }
        /// <summary>
        /// Returns the number of bytes placed in buffer; zero tells Read that the block is
        /// finished.
        /// </summary>
        private int ReadBlockData(byte[] buffer, int offset, int count)
        {int start=offset;
            if(blockType == 3)
            {if(storedRemaining > 0)
                {int length=Math.Min(count, storedRemaining);
                    // The stream may return fewer bytes than requested, and the remainder stays in
                    // storedRemaining for the next call.
                    length = input.ReadBytes(buffer, offset, length);
                    window.Write(buffer, offset, length);
                    storedRemaining -= length;
                    count -= length;
                    offset += length;
                }
            }
            else if(!blockEnd)
            {if(matchLength > 0)
                {CopyMatch(buffer, ref offset, ref count);
                }
                if(count > 0)
                {
                    do
                    {int symbol = DecodeSymbol(input, tables.hxgem);
                        blockEnd = symbol == 256;
                        if(blockEnd)
                        {break;
                        }
                        if(symbol < 256)
                        {buffer[offset++]=(byte)symbol;
                            window.WriteByte((byte)symbol);
                            --count;
                            continue;
                        }
                        if(symbol <= 285)
                        {int length = ReadLength(input, symbol);
                            matchDistance=ReadDistance(input, tables.hxgen);
                            matchLength=length;
                            // If count runs out mid-match, the rest stays in matchLength and is
                            // resumed by the next call.
                            CopyMatch(buffer, ref offset, ref count);
                        }
                    } while(count > 0);
                }
            }
            bitPosition = input.position;
            return offset - start;
        }
        /// <summary>
        /// Only min(length, distance) bytes exist behind the cursor, so that chunk is fetched once
        /// and repeated. Example: window ends "ab", distance 2, length 5. The chunk "ab" is written
        /// twice, then "a", giving "ababa".
        /// </summary>
        private void CopyMatch(byte[] buffer, ref int offset, ref int count)
        {int length = Math.Min(matchLength, count);
            matchLength -= length;
            count = count - length;
            byte[] bytes = window.GetBytes(matchDistance, Math.Min(length, matchDistance));
            while(length > bytes.Length)
            {Array.Copy(bytes, 0, buffer, offset, bytes.Length);
                length -= bytes.Length;
                offset = offset + bytes.Length;
                // Each repeat is added to the window as well, so a resumed match reads the bytes
                // it has just produced.
                window.Write(bytes, 0, bytes.Length);
            }
            Array.Copy(bytes, 0, buffer, offset, length);
            window.Write(bytes, 0, length);
            offset = offset + length;
        }

        /// <summary>
        /// Discards up to count output bytes in 1024-byte pieces and returns true only if all of
        /// them were produced.
        /// </summary>
        public bool Skip(int count)
        {byte[] buffer = new byte[1024];
            while(count > 0)
            {int read = Read(buffer, 0, Math.Min(1024, count));
                if(read <= 0)
                {
                    break;
                }
                count -= read;
            }
            return count <= 0;
        }

        public void SkipToEnd()
        {byte[] buffer = new byte[1024];
            while(Read(buffer, 0, 1024) > 0)
            {}
        }

        /// <summary>
        /// Starts at the root and follows hxgep on a 1 bit and hxgeo on a 0 bit until it reaches a
        /// node whose hxgem flag is set.
        /// </summary>
        private static int DecodeSymbol(BitReader reader, yawoc node)
        {while(node != null && !node.hxgem)
            {node = reader.ReadBits(1) > 0 ? node.hxgep : node.hxgeo;
            }
            return node.hxgen;
        }
        /// <summary>
        /// yawnz.otcyg gives the base length and the number of extra bits, and the value of those
        /// bits is added to the base.
        /// </summary>
        private static int ReadLength(BitReader reader, int symbol)
        {yawnz.otcyg(symbol, out int baseLength, out int extraBits);
            if(extraBits > 0)
            {return baseLength + reader.ReadBits(extraBits);
            }
            return baseLength;
        }
        private static int ReadDistance(BitReader reader, yawoc tree)
        {int symbol = DecodeSymbol(reader, tree);
            int baseDistance=yawnz.hxgfl[symbol];
            int extraBits = yawnz.hxgfm[symbol];
            if(extraBits > 0)
            {return baseDistance + reader.ReadBits(extraBits);
            }
            return baseDistance;
        }
        private void ReadDynamicTables(BitReader reader, out yawob[] literals, out yawob[] distances)
        {int literalCount = reader.ReadBits(5) + 257;
            int distanceCount = reader.ReadBits(5) + 1;
            int codeLengthCount = reader.ReadBits(4) + 4;
            int[] order = yawnz.hxgfh;
            int[] codeLengths = new int[19];
            for(int i=0; i < codeLengthCount; i++)
            {codeLengths[order[i]] = reader.ReadBits(3);
            }

            yawoc codeTree = yawnz.otcye(yawnz.otcyb(codeLengths));
            // Both length sets are read as one sequence, so a repeat run can cross from literals
            // into distances before the split below.
            int[] lengths = ReadCodeLengths(reader, codeTree, literalCount + distanceCount);
            literals=new yawob[literalCount];
            for(int i=0; i < literalCount; i++)
            {literals[i].hxgen = lengths[i];
            }

            yawnz.otcyc(literals);
            distances=new yawob[distanceCount];
            for(int i=0; i < distanceCount; i++)
            {distances[i].hxgen=lengths[i + literalCount];
            }

            yawnz.otcyc(distances);
        }
        /// <summary>
        /// Symbols 0 to 15 are lengths themselves. 16 repeats the previous length 3 to 6 times. 17
        /// and 18 skip 3 to 10 and 11 to 138 entries, which stay zero from the array's initial
        /// value. Example: 18 followed by extra bits 127 gives 138 zeros.
        /// </summary>
        private static int[] ReadCodeLengths(BitReader reader, yawoc tree, int count)
        {int[] lengths = new int[count];
            for(int index=0; index < count; )
            {int symbol=DecodeSymbol(reader, tree);
                if(symbol >= 16)
                {
                    if(symbol == 16)
                    {int repeat=reader.ReadBits(2) + 3;
                        while(repeat != 0)
                        {lengths[index] = lengths[index - 1];
                            index++;
                            --repeat;
                        }
                    }
                    else if(symbol == 17)
                    {
                        int zeros=reader.ReadBits(3) + 3;
                        index += zeros;
                    }
                    else if(symbol == 18)
                    {
                        int zeros=reader.ReadBits(7) + 11;
                        index += zeros;
                    }
                }
                else
                {lengths[index] = symbol;
                    index++;
                }
            }

            return lengths;
        }
    }

    /// <summary>
    /// bitBuffer holds loaded bits, with bitCount bits loaded and bitOffset of them already
    /// consumed. position counts all bits consumed.
    /// </summary>
    private sealed class BitReader
    {private uint bitBuffer;
        private int bitOffset;
        private int bitCount;
        private Stream stream;
        internal long position;
        internal BitReader(Stream source)
        {
            stream=source;
        }
        /// <summary>
        /// Loads whole bytes, each placed above the bits already held, until count unconsumed bits
        /// exist. Then it takes them lowest first. Example: on an empty buffer, ReadBits(3) loads
        /// one byte and returns its low 3 bits. A following ReadBits(1) loads nothing and returns
        /// bit 3.
        /// </summary>
        internal int ReadBits(int count)
        {position += count;
            for (int missing=count - (bitCount - bitOffset); missing > 0; missing -=8)
            {bitBuffer|= checked((uint)stream.ReadByte()) << bitCount;
                bitCount += 8;
            }

            int value=(int)bitBuffer >>> bitOffset & (1 << count) - 1;
            bitOffset+=count;
            if(bitCount == bitOffset)
            {bitCount=bitOffset=0;
                bitBuffer=0;
                return value;
            }
            // Consumed whole bytes are shifted out so bitCount stays small.
            if(bitOffset >=8)
            {bitBuffer >>= bitOffset;
                bitCount -= bitOffset;
                bitOffset=0;
            }
            return value;
        }
        internal void AlignToByte()
        {if(bitCount != bitOffset)
            {position += bitCount - bitOffset;
            }
            bitCount=bitOffset=0;
            bitBuffer=0;
        }
        internal int ReadBytes(byte[] buffer, int offset, int count)
        {int read=stream.Read(buffer, offset, count);
            // Bytes read here bypass the bit buffer, so this must follow AlignToByte.
            position += read << 3;
            return read;
        }
    }
    /// <summary>
    /// A circular buffer holding the most recent output. position is the next write index and total
    /// counts every byte ever written.
    /// </summary>
    private sealed class OutputWindow
    {private byte[] buffer;
        private int position;
        internal int size;
        internal long total;
        internal OutputWindow(int capacity)
        {size=capacity;
            buffer=new byte[capacity];
        }
        internal void WriteByte(byte value)
        {buffer[position++]=value;
            if(position >= size)
            {position=0;
            }
            total++;
        }
        internal void Write(byte[] source, int offset, int count)
        {total += count;
            // A write at least as long as the buffer keeps only its last size bytes, oldest at
            // index 0.
            if(count >= size)
            {int start=offset + count - size;
                Array.Copy(source, start, buffer, 0, size);
                position=0;
                return;
            }
            // Example with size 32769, position 32760 and count 20: 9 bytes fill the end, 11 go to
            // the start, and position becomes 11.
            if(position + count > size)
            {int first=size - position;
                Array.Copy(source, offset, buffer, position, first);
                Array.Copy(source, offset + first, buffer, 0, count - first);
                position=count - first;
            }
            else
            {Array.Copy(source, offset, buffer, position, count);
                position+=count;
                if(position == size)
                {position=0;
                }
            }
        }
        /// <summary>
        /// Copies length bytes starting distance bytes behind position, wrapping around the end
        /// when distance exceeds position. Example: position 5, distance 8 and length 6 give back
        /// 3. Three bytes come from the end and three from index 0. CopyMatch keeps length at or
        /// below distance.
        /// </summary>
        internal byte[] GetBytes(int distance, int length)
        {byte[] result=new byte[length];
            if(position >= distance)
            {Array.Copy(buffer, position - distance, result, 0, length);
                return result;
            }
            int back=distance - position;
            if(back < length)
            {Array.Copy(buffer, size - back, result, 0, back);
                Array.Copy(buffer, 0, result, back, length - back);
            }
            else
            {Array.Copy(buffer, size - back, result, 0, length);
            }

            return result;
        }
    }
}
