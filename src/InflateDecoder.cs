/*
 * Decompresses a DEFLATE-style bit stream from one stream into another. Decompress pulls chunks
 * from an InflateStream and writes them out until a read returns zero. InflateStream reads block
 * headers through a BitReader that serves bits least-significant first. It then emits stored
 * bytes, literals or back-references, and every produced byte also goes into a SlidingWindow so
 * later matches can copy from it. Block types are numbered differently from standard DEFLATE: 3 is
 * a stored block with a masked length, 1 uses the fixed tables from pdjgr and 2 reads dynamic
 * tables from the stream.
 */
using System;
using System.IO;

#nullable disable
internal sealed class InflateDecoder
{
  public static void Decompress(Stream input, Stream output)
  {
    // An 81920-byte chunk is reused for every pass. A truncated input makes BitReader throw
    // OverflowException instead of ending the loop.
    byte[] buffer = new byte[81920 /*0x014000*/];
    InflateDecoder.InflateStream inflateStream = new InflateDecoder.InflateStream(input);
    int count;
    while ((count = inflateStream.Read(buffer, 0, buffer.Length)) > 0)
      output.Write(buffer, 0, count);
  }

  public sealed class InflateStream
  {
    /// <summary>
    /// One byte larger than 32768, so a back-reference of any distance up to the window size can be
    /// read back from it.
    /// </summary>
    private InflateDecoder.SlidingWindow window = new InflateDecoder.SlidingWindow(32769 /*0x8001*/);
    private InflateDecoder.BitReader bitReader;
    private pdjgv tables;
    /// <summary>
    /// -1 means no block is open, which makes Read parse the next header before producing data.
    /// </summary>
    private int blockType = -1;
    private int distance = -1;
    private bool isFinalBlock;
    private int storedRemaining;
    private long blockStartBits;
    private long bitPosition;
    private bool endOfStream;
    /// <summary>
    /// Part of a match that did not fit in the caller's buffer; it is copied first on the next call
    /// so output order is kept.
    /// </summary>
    private int pendingLength;
    /// <summary>
    /// Set when the end-of-block symbol 256 is decoded; stored blocks set it at once because they
    /// are counted by storedRemaining instead.
    /// </summary>
    private bool blockDone;

    public InflateStream(Stream input) => this.bitReader = new InflateDecoder.BitReader(input);

    /// <summary>
    /// Fills up to count bytes, crossing block boundaries as needed, and returns fewer only once
    /// the final block is exhausted. A zero count returns 0 without touching the input.
    /// </summary>
    public int Read(byte[] buffer, int offset, int count)
    {
      if (count == 0 || this.endOfStream)
        return 0;
      int dstOffset = 0;
      while (dstOffset < count)
      {
        // ReadBlockHeader returns false only after the final block has been consumed, so this loop
        // either opens a block or marks the end.
        while (this.blockType < 0 && !this.endOfStream)
          this.endOfStream = !this.ReadBlockHeader();
        if (this.endOfStream)
          break;
        // A zero result means the open block is exhausted. For example, a Huffman block returns
        // its last 60 bytes, and the next call returns 0 because blockDone is set, so the
        // following pass reads a new header.
        int length = this.ReadBlockData(buffer, offset + dstOffset, count - dstOffset);
        if (length > 0)
          dstOffset += length;
        else
          this.blockType = -1;
      }
      return dstOffset;
    }

    private bool ReadBlockHeader()
    {
      if (this.isFinalBlock)
        return false;
      this.blockStartBits = this.bitReader.totalBits;
      // One final-block bit is followed by three type bits rather than two.
      this.isFinalBlock = this.bitReader.ReadBits(1) > 0;
      this.blockType = this.bitReader.ReadBits(3);
      // A stored block starts on a byte boundary. Its 16-bit length is XORed with a fixed constant
      // to recover the byte count.
      if (this.blockType == 3)
      {
        this.bitReader.AlignToByte();
        int num = this.bitReader.ReadBits(16 /*0x10*/) ^ 52156;
        this.storedRemaining = num;
        this.tables = (pdjgv) null;
        this.blockDone = true;
      }
      else if (this.blockType == 1)
      {
        this.storedRemaining = 0;
        // Fixed tables are shared from pdjgr rather than built per block.
        this.tables = pdjgr.iwlux;
        this.blockDone = false;
      }
      else if (this.blockType == 2)
      {
        pdjgt[] literalTreeTable;
        pdjgt[] distanceTreeTable;
        // Dynamic tables are rebuilt for every type-2 block, and tables is replaced before any
        // symbol of the block is decoded.
        this.ReadDynamicTables(this.bitReader, out literalTreeTable, out distanceTreeTable);
        this.storedRemaining = 0;
        this.tables = pdjgr.vnnjk(literalTreeTable, distanceTreeTable);
        this.blockDone = false;
      }
      this.bitPosition = this.bitReader.totalBits;
      return true;
    }

    private int ReadBlockData(byte[] buffer, int offset, int count)
    {
      int num1 = offset;
      if (this.blockType == 3)
      {
        if (this.storedRemaining > 0)
        {
          int count1 = Math.Min(count, this.storedRemaining);
          // The stream may return fewer bytes than asked, so only the bytes actually read are
          // recorded and subtracted. A later call returns 0 once storedRemaining reaches zero.
          count1 = this.bitReader.ReadBytes(buffer, offset, count1);
          this.window.Write(buffer, offset, count1);
          this.storedRemaining -= count1;
          count -= count1;
          offset += count1;
        }
      }
      else if (!this.blockDone)
      {
        // Leftover match bytes must come out before any new symbol is decoded.
        if (this.pendingLength > 0)
          this.CopyMatch(buffer, ref offset, ref count);
        if (count > 0)
        {
          do
          {
            int symbol = InflateDecoder.InflateStream.DecodeSymbol(this.bitReader, this.tables.iwlud);
            this.blockDone = symbol == 256 /*0x0100*/;
            if (this.blockDone)
              break;
            if (symbol < 256 /*0x0100*/)
            {
              // Each literal goes to both the output and the window so later matches can refer
              // back to it.
              buffer[offset++] = (byte) symbol;
              this.window.WriteByte((byte) symbol);
              --count;
            }
            else if (symbol <= 285)
            {
              // Symbols 257 to 285 give a length, and a distance code always follows them in the
              // stream.
              int num2 = InflateDecoder.InflateStream.DecodeLength(this.bitReader, symbol);
              this.distance = InflateDecoder.InflateStream.DecodeDistance(this.bitReader, this.tables.iwlue);
              this.pendingLength = num2;
              // Copies as much of the match as fits; the rest waits in pendingLength for the next
              // call.
              this.CopyMatch(buffer, ref offset, ref count);
            }
          }
          while (count > 0);
        }
      }
      this.bitPosition = this.bitReader.totalBits;
      return offset - num1;
    }

    /// <summary>
    /// Reads back at most distance bytes, because a longer match repeats that pattern. For example,
    /// after a byte 'a' with distance 1 and length 5, buff holds one 'a'; the loop copies it four
    /// times and the final copy adds the fifth. Each chunk is also written to the window to keep it
    /// in step with the output.
    /// </summary>
    private void CopyMatch(byte[] buffer, ref int offset, ref int count)
    {
      int count1 = Math.Min(this.pendingLength, count);
      byte[] buff = this.window.ReadBack(this.distance, Math.Min(count1, this.distance));
      count -= count1;
      this.pendingLength -= count1;
      for (; count1 > buff.Length; count1 -= buff.Length)
      {
        Array.Copy((Array) buff, 0, (Array) buffer, offset, buff.Length);
        offset += buff.Length;
        this.window.Write(buff, 0, buff.Length);
      }
      Array.Copy((Array) buff, 0, (Array) buffer, offset, count1);
      offset += count1;
      this.window.Write(buff, 0, count1);
    }

    /// <summary>
    /// Returns true only if all requested bytes were consumed, and false if the stream ended first.
    /// </summary>
    public bool Skip(int skip)
    {
      byte[] buffer = new byte[1024];
      while (skip > 0)
      {
        int num = this.Read(buffer, 0, Math.Min(1024, skip));
        if (num > 0)
          skip -= num;
        else
          break;
      }
      return skip <= 0;
    }

    public void SkipToEnd()
    {
      byte[] buffer = new byte[1024];
      while (this.Read(buffer, 0, 1024) > 0)
        ;
    }

    /// <summary>
    /// Walks the tree one bit per level, taking iwlug on a 1 bit and iwluf on a 0 bit, until it
    /// reaches a node whose iwlud flag is set. That node's iwlue is the symbol.
    /// </summary>
    private static int DecodeSymbol(InflateDecoder.BitReader bitIn, pdjgu hoffTree)
    {
      while (hoffTree != null && !hoffTree.iwlud)
        hoffTree = bitIn.ReadBits(1) > 0 ? hoffTree.iwlug : hoffTree.iwluf;
      return hoffTree.iwlue;
    }

    private static int DecodeLength(InflateDecoder.BitReader bitIn, int symbol)
    {
      int lengthExtraBits;
      int lengthCode;
      // Whatever their names, the first out value is used as the base length and the second as the
      // number of extra bits to read and add.
      pdjgr.vnnjn(symbol, out lengthExtraBits, out lengthCode);
      if (lengthCode > 0)
        return lengthExtraBits + bitIn.ReadBits(lengthCode);
      return lengthExtraBits;
    }

    private static int DecodeDistance(InflateDecoder.BitReader bitIn, pdjgu hoffTree)
    {
      int symbol = InflateDecoder.InflateStream.DecodeSymbol(bitIn, hoffTree);
      // The symbol indexes a base distance in iwlvc and an extra-bit count in iwlvd.
      int distLookup = pdjgr.iwlvc[symbol];
      int distanceExtraBits = pdjgr.iwlvd[symbol];
      if (distanceExtraBits <= 0)
        return distLookup;
      int num = bitIn.ReadBits(distanceExtraBits);
      return distLookup + num;
    }

    private void ReadDynamicTables(
      InflateDecoder.BitReader bitIn,
      out pdjgt[] literalTreeTable,
      out pdjgt[] distanceTreeTable)
    {
      // The header gives 257 to 288 literal/length codes, 1 to 32 distance codes and 4 to 19
      // code-length codes. The code-length codes arrive in the order given by iwluy, and unlisted
      // entries stay zero.
      int literalCount = bitIn.ReadBits(5) + 257;
      int distanceCount = bitIn.ReadBits(5) + 1;
      int num1 = bitIn.ReadBits(4) + 4;
      int[] codeLengthOrder = pdjgr.iwluy;
      int[] codeLengthArray = new int[19];
      for (int index = 0; index < num1; ++index)
        codeLengthArray[codeLengthOrder[index]] = bitIn.ReadBits(3);
      pdjgu hoffTree = pdjgr.vnnjl(pdjgr.vnnji(codeLengthArray));
      // Both alphabets are read as one run so that repeat codes can cross from literal lengths
      // into distance lengths, and the run is then split at literalCount.
      int[] numArray = InflateDecoder.InflateStream.ReadCodeLengths(bitIn, hoffTree, literalCount + distanceCount);
      literalTreeTable = new pdjgt[literalCount];
      for (int index = 0; index < literalCount; ++index)
        literalTreeTable[index].iwlue = numArray[index];
      pdjgr.vnnjj(literalTreeTable);
      distanceTreeTable = new pdjgt[distanceCount];
      for (int index = 0; index < distanceCount; ++index)
        distanceTreeTable[index].iwlue = numArray[index + literalCount];
      pdjgr.vnnjj(distanceTreeTable);
    }

    private static int[] ReadCodeLengths(InflateDecoder.BitReader bitIn, pdjgu tree, int alphabetSize)
    {
      int[] codeLengthArray = new int[alphabetSize];
      int num1 = 0;
      while (num1 < alphabetSize)
      {
        // Symbols 0 to 15 are lengths. Symbol 16 repeats the previous length 3 to 6 times, 17
        // skips 3 to 10 zeros and 18 skips 11 to 138 zeros; the array already holds zeros. Each
        // subtracts 1 because of the shared increment below. For example, symbol 16 at index 5
        // with extra bits 2 fills indexes 5 to 9, and num1 ends at 10.
        int symbol = InflateDecoder.InflateStream.DecodeSymbol(bitIn, tree);
        if (symbol < 16 /*0x10*/)
        {
          codeLengthArray[num1] = symbol;
        }
        else if (symbol == 16 /*0x10*/)
        {
          int num2 = bitIn.ReadBits(2) + 3;
          for (int index = 0; index < num2; ++index)
            codeLengthArray[num1 + index] = codeLengthArray[num1 - 1];
          num1 += num2 - 1;
        }
        else if (symbol == 17)
        {
          num1 += bitIn.ReadBits(3) + 3 - 1;
        }
        else if (symbol == 18)
        {
          num1 += bitIn.ReadBits(7) + 11 - 1;
        }
        ++num1;
      }
      return codeLengthArray;
    }
  }

  private sealed class BitReader
  {
    private uint bitBuffer;
    private int bitsConsumed;
    private int bitsAvailable;
    private Stream stream;
    internal long totalBits;

    internal BitReader(Stream input) => this.stream = input;

    /// <summary>
    /// Loads whole bytes above the unread bits until enough are buffered, then masks the low
    /// numBits. Once eight or more bits are consumed, the buffer is shifted down so the 32-bit word
    /// keeps room for new bytes.
    /// </summary>
    internal int ReadBits(int numBits)
    {
      this.totalBits += (long) numBits;
      for (int num = numBits - (this.bitsAvailable - this.bitsConsumed); num > 0; num -= 8)
      {
        this.bitBuffer |= checked ((uint) this.stream.ReadByte()) << this.bitsAvailable;
        this.bitsAvailable += 8;
      }
      int num1 = (int) (this.bitBuffer >> this.bitsConsumed) & ((1 << numBits) - 1);
      this.bitsConsumed += numBits;
      if (this.bitsAvailable == this.bitsConsumed)
      {
        this.bitsAvailable = this.bitsConsumed = 0;
        this.bitBuffer = 0U;
      }
      else if (this.bitsConsumed >= 8)
      {
        this.bitBuffer >>= this.bitsConsumed;
        this.bitsAvailable -= this.bitsConsumed;
        this.bitsConsumed = 0;
      }
      return num1;
    }

    /// <summary>
    /// Drops the unread bits of the current byte but still adds them to totalBits, so the count
    /// keeps matching the stream position.
    /// </summary>
    internal void AlignToByte()
    {
      if (this.bitsAvailable != this.bitsConsumed)
        this.totalBits += (long) (this.bitsAvailable - this.bitsConsumed);
      this.bitsAvailable = this.bitsConsumed = 0;
      this.bitBuffer = 0U;
    }

    /// <summary>
    /// Reads bytes straight from the stream, bypassing the bit buffer, so the buffer must be empty
    /// first. The stored-block path ensures this by calling AlignToByte and then ReadBits(16).
    /// </summary>
    internal int ReadBytes(byte[] buff, int offset, int count)
    {
      int num = this.stream.Read(buff, offset, count);
      this.totalBits += (long) (num << 3);
      return num;
    }
  }

  /// <summary>
  /// A circular buffer where position is the next slot to write and totalWritten counts every byte
  /// ever stored.
  /// </summary>
  private sealed class SlidingWindow
  {
    private byte[] buffer;
    private int position;
    internal int size;
    internal long totalWritten;

    internal SlidingWindow(int dictSize)
    {
      this.size = dictSize;
      this.buffer = new byte[dictSize];
    }

    internal void WriteByte(byte b)
    {
      this.buffer[this.position++] = b;
      if (this.position >= this.size)
        this.position = 0;
      ++this.totalWritten;
    }

    internal void Write(byte[] buff, int offset, int count)
    {
      this.totalWritten += (long) count;
      // When a write is at least as large as the window, only its last size bytes are kept.
      if (count >= this.size)
      {
        Array.Copy((Array) buff, offset + count - this.size, (Array) this.buffer, 0, this.size);
        this.position = 0;
      }
      else if (this.position + count > this.size)
      {
        int length = this.size - this.position;
        Array.Copy((Array) buff, offset, (Array) this.buffer, this.position, length);
        int num = this.position + count - this.size;
        Array.Copy((Array) buff, offset + length, (Array) this.buffer, 0, num);
        this.position = num;
      }
      else
      {
        Array.Copy((Array) buff, offset, (Array) this.buffer, this.position, count);
        this.position += count;
        if (this.position != this.size)
          return;
        this.position = 0;
      }
    }

    /// <summary>
    /// Needs length no greater than distance, which CopyMatch ensures. For example, with size 10,
    /// position 3, distance 5 and length 4, num is 2, so it copies buffer[8..9] and then
    /// buffer[0..1].
    /// </summary>
    internal byte[] ReadBack(int distance, int length)
    {
      byte[] destinationArray = new byte[length];
      if (this.position >= distance)
      {
        Array.Copy((Array) this.buffer, this.position - distance, (Array) destinationArray, 0, length);
      }
      else
      {
        int num = distance - this.position;
        if (num < length)
        {
          Array.Copy((Array) this.buffer, this.size - num, (Array) destinationArray, 0, num);
          Array.Copy((Array) this.buffer, 0, (Array) destinationArray, num, length - num);
        }
        else
          Array.Copy((Array) this.buffer, this.size - num, (Array) destinationArray, 0, length);
      }
      return destinationArray;
    }
  }
}
