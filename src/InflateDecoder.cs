/*
 * Decompresses a deflate-like bit stream into an output stream. Decompress pulls chunks through
 * InflateStream.Read, which alternates between reading a block header and decoding that block's
 * data until the final-block flag has been seen and its block is drained. Block type 3 is a
 * byte-aligned stored block whose 16-bit length is XOR-masked, type 1 uses the prebuilt
 * pdjgr.iwlux tables, and type 2 reads dynamic code lengths. Every emitted byte is also written to
 * a 32769-byte circular window so back-references can copy from it. A match longer than the
 * caller's buffer is resumed on the next Read through pendingLength and distance.
 */
using System;
using System.IO;

#nullable disable
internal sealed class InflateDecoder
{
  public static void Decompress(Stream input, Stream output)
  {
    // The loop stops at the first Read that returns 0, which happens once the final block is
    // exhausted.
    byte[] buffer = new byte[81920 /*0x014000*/];
    InflateDecoder.InflateStream inflateStream = new InflateDecoder.InflateStream(input);
    int count;
    while ((count = inflateStream.Read(buffer, 0, buffer.Length)) > 0)
      output.Write(buffer, 0, count);
  }

  public sealed class InflateStream
  {
    private InflateDecoder.SlidingWindow window = new InflateDecoder.SlidingWindow(32769 /*0x8001*/);
    private InflateDecoder.BitReader bitReader;
    private pdjgv tables;
    /// <summary>
    /// -1 means no block is active: Read calls ReadBlockHeader while it is negative, and resets it
    /// to -1 when ReadBlockData yields nothing.
    /// </summary>
    private int blockType = -1;
    private int distance = -1;
    private bool isFinalBlock;
    private int storedRemaining;
    private long blockStartBits;
    private long bitPosition;
    private bool endOfStream;
    /// <summary>
    /// Bytes of the current match still owed to the caller, carried across Read calls together with
    /// distance.
    /// </summary>
    private int pendingLength;
    /// <summary>
    /// Set when symbol 256 ends a coded block; stored blocks set it at header time because their
    /// end is governed by storedRemaining instead.
    /// </summary>
    private bool blockDone;

    public InflateStream(Stream input) => this.bitReader = new InflateDecoder.BitReader(input);

    public int Read(byte[] buffer, int offset, int count)
    {
      if (count == 0 || this.endOfStream)
        return 0;
      int dstOffset = 0;
      while (dstOffset < count)
      {
        // ReadBlockHeader returns false after the final block, which becomes endOfStream and makes
        // every later Read return 0.
        while (this.blockType < 0 && !this.endOfStream)
          this.endOfStream = !this.ReadBlockHeader();
        if (this.endOfStream)
          break;
        // A zero result means the block has nothing more to give. Example: count 100 and a stored
        // block with 40 bytes left yields 40, then 0 on the next pass, then the next header is
        // read.
        int length = this.ReadBlockData(buffer, offset + dstOffset, count - dstOffset);
        if (length > 0)
          dstOffset += length;
        else
          this.blockType = -1;
      }
      return dstOffset;
    }

    /// <summary>
    /// Types other than 1, 2 or 3 leave the previous block's tables and flags in place.
    /// </summary>
    private bool ReadBlockHeader()
    {
      if (this.isFinalBlock)
        return false;
      this.blockStartBits = this.bitReader.totalBits;
      this.isFinalBlock = this.bitReader.ReadBits(1) > 0;
      this.blockType = this.bitReader.ReadBits(3);
      if (this.blockType == 3)
      {
        // Stored data starts on a byte boundary, so the unread bits of the current byte are
        // dropped before the length is read.
        this.bitReader.AlignToByte();
        this.storedRemaining = this.bitReader.ReadBits(16 /*0x10*/) ^ 52156;
        this.tables = null;
        // Marks the coded branch of ReadBlockData as finished; the block ends when storedRemaining
        // reaches zero.
        this.blockDone = true;
      }
      else if (this.blockType == 1)
      {
        this.storedRemaining = 0;
        this.tables = pdjgr.iwlux;
        this.blockDone = false;
      }
      else if (this.blockType == 2)
      {
        pdjgt[] literalTreeTable;
        pdjgt[] distanceTreeTable;
        this.ReadDynamicTables(this.bitReader, out literalTreeTable, out distanceTreeTable);
        this.storedRemaining = 0;
        this.tables = pdjgr.vnnjk(literalTreeTable, distanceTreeTable);
        this.blockDone = false;
      }
      this.bitPosition = this.bitReader.totalBits;
      return true;
    }

    /// <summary>
    /// Returns the number of bytes written, and 0 when the block is exhausted. Stored blocks copy
    /// raw bytes from the stream. Coded blocks first finish any pending match, then decode symbols
    /// until count runs out or symbol 256 ends the block.
    /// </summary>
    private int ReadBlockData(byte[] buffer, int offset, int count)
    {
      int start = offset;
      if (this.blockType == 3)
      {
        if (this.storedRemaining > 0)
        {
          int length = Math.Min(count, this.storedRemaining);
          // The stream may deliver fewer bytes than asked, so only what arrived is recorded in the
          // window and subtracted.
          length = this.bitReader.ReadBytes(buffer, offset, length);
          this.window.Write(buffer, offset, length);
          this.storedRemaining -= length;
          count -= length;
          offset += length;
        }
      }
      else if (!this.blockDone)
      {
        // Completes a match that the previous call's buffer end cut short.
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
              buffer[offset++] = (byte) symbol;
              this.window.WriteByte((byte) symbol);
              --count;
            }
            else if (symbol <= 285)
            {
              // Symbols 257 to 285 give a length plus extra bits, followed by a distance from the
              // distance tree. Symbols above 285 are consumed and emit nothing.
              int length = InflateDecoder.InflateStream.DecodeLength(this.bitReader, symbol);
              this.distance = InflateDecoder.InflateStream.DecodeDistance(this.bitReader, this.tables.iwlue);
              this.pendingLength = length;
              // If count is smaller than the match, only part is written and the rest stays in
              // pendingLength.
              this.CopyMatch(buffer, ref offset, ref count);
            }
          }
          while (count > 0);
        }
      }
      this.bitPosition = this.bitReader.totalBits;
      return offset - start;
    }

    /// <summary>
    /// Copies min(pendingLength, count) bytes. ReadBack takes at most distance bytes because a
    /// match may overlap its own output, so the loop repeats that slice and feeds each copy back to
    /// the window. Example: distance 2, length 5, window ending in AB writes AB, AB, then A, giving
    /// ABABA.
    /// </summary>
    private void CopyMatch(byte[] buffer, ref int offset, ref int count)
    {
      int length = Math.Min(this.pendingLength, count);
      byte[] buff = this.window.ReadBack(this.distance, Math.Min(length, this.distance));
      count -= length;
      this.pendingLength -= length;
      for (; length > buff.Length; length -= buff.Length)
      {
        Array.Copy(buff, 0, buffer, offset, buff.Length);
        offset += buff.Length;
        this.window.Write(buff, 0, buff.Length);
      }
      Array.Copy(buff, 0, buffer, offset, length);
      offset += length;
      this.window.Write(buff, 0, length);
    }

    /// <summary>
    /// Discards up to skip decoded bytes in 1024-byte chunks; returns false if the stream ended
    /// first.
    /// </summary>
    public bool Skip(int skip)
    {
      byte[] buffer = new byte[1024];
      while (skip > 0)
      {
        int read = this.Read(buffer, 0, Math.Min(1024, skip));
        if (read > 0)
          skip -= read;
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
    /// Reads one bit per step, taking iwlug on 1 and iwluf on 0, until it reaches a node whose
    /// iwlud flag is set, then returns its iwlue.
    /// </summary>
    private static int DecodeSymbol(InflateDecoder.BitReader bitIn, pdjgu node)
    {
      while (node != null && !node.iwlud)
        node = bitIn.ReadBits(1) > 0 ? node.iwlug : node.iwluf;
      return node.iwlue;
    }

    private static int DecodeLength(InflateDecoder.BitReader bitIn, int symbol)
    {
      int baseLength;
      int extraBits;
      // pdjgr.vnnjn maps the symbol to a base length and a count of extra bits, which are added to
      // the base.
      pdjgr.vnnjn(symbol, out baseLength, out extraBits);
      if (extraBits > 0)
        return baseLength + bitIn.ReadBits(extraBits);
      return baseLength;
    }

    /// <summary>
    /// The symbol indexes pdjgr.iwlvc for the base distance and pdjgr.iwlvd for the number of extra
    /// bits added to it.
    /// </summary>
    private static int DecodeDistance(InflateDecoder.BitReader bitIn, pdjgu tree)
    {
      int symbol = InflateDecoder.InflateStream.DecodeSymbol(bitIn, tree);
      int distLookup = pdjgr.iwlvc[symbol];
      int distanceExtraBits = pdjgr.iwlvd[symbol];
      if (distanceExtraBits <= 0)
        return distLookup;
      return distLookup + bitIn.ReadBits(distanceExtraBits);
    }

    /// <summary>
    /// The header fields give 257 to 288 literal lengths, 1 to 32 distance lengths and 4 to 19
    /// code-length lengths. Code lengths arrive in pdjgr.iwluy order, and unlisted ones stay 0.
    /// They build a tree that decodes the combined length list, which is split at literalCount.
    /// </summary>
    private void ReadDynamicTables(
      InflateDecoder.BitReader bitIn,
      out pdjgt[] literalTreeTable,
      out pdjgt[] distanceTreeTable)
    {
      int literalCount = bitIn.ReadBits(5) + 257;
      int distanceCount = bitIn.ReadBits(5) + 1;
      int codeLengthCount = bitIn.ReadBits(4) + 4;
      int[] codeLengthOrder = pdjgr.iwluy;
      int[] codeLengthArray = new int[19];
      for (int index = 0; index < codeLengthCount; ++index)
        codeLengthArray[codeLengthOrder[index]] = bitIn.ReadBits(3);
      pdjgu codeLengthTree = pdjgr.vnnjl(pdjgr.vnnji(codeLengthArray));
      int[] lengths = InflateDecoder.InflateStream.ReadCodeLengths(bitIn, codeLengthTree, literalCount + distanceCount);
      literalTreeTable = new pdjgt[literalCount];
      for (int index = 0; index < literalCount; ++index)
        literalTreeTable[index].iwlue = lengths[index];
      pdjgr.vnnjj(literalTreeTable);
      distanceTreeTable = new pdjgt[distanceCount];
      for (int index = 0; index < distanceCount; ++index)
        distanceTreeTable[index].iwlue = lengths[index + literalCount];
      pdjgr.vnnjj(distanceTreeTable);
    }

    /// <summary>
    /// Below 16 is a literal length. 16 repeats the previous length 3 to 6 times, 17 gives 3 to 10
    /// zeros and 18 gives 11 to 138 zeros. Zeros come from the array's initial value, so only
    /// position moves.
    /// </summary>
    private static int[] ReadCodeLengths(InflateDecoder.BitReader bitIn, pdjgu tree, int alphabetSize)
    {
      int[] codeLengthArray = new int[alphabetSize];
      int position = 0;
      while (position < alphabetSize)
      {
        int symbol = InflateDecoder.InflateStream.DecodeSymbol(bitIn, tree);
        if (symbol < 16 /*0x10*/)
        {
          codeLengthArray[position] = symbol;
        }
        else if (symbol == 16 /*0x10*/)
        {
          int repeat = bitIn.ReadBits(2) + 3;
          for (int index = 0; index < repeat; ++index)
            codeLengthArray[position + index] = codeLengthArray[position - 1];
          // The -1 offsets the shared ++position below.
          position += repeat - 1;
        }
        else if (symbol == 17)
        {
          position += bitIn.ReadBits(3) + 3 - 1;
        }
        else if (symbol == 18)
        {
          position += bitIn.ReadBits(7) + 11 - 1;
        }
        ++position;
      }
      return codeLengthArray;
    }
  }

  /// <summary>
  /// Serves bits least-significant first from a uint filled one byte at a time, counting every bit
  /// handed out in totalBits.
  /// </summary>
  private sealed class BitReader
  {
    private uint bitBuffer;
    private int bitsConsumed;
    private int bitsAvailable;
    private Stream stream;
    internal long totalBits;

    internal BitReader(Stream input) => this.stream = input;

    internal int ReadBits(int numBits)
    {
      this.totalBits += numBits;
      // Bytes are appended above the unread bits, of which there are always fewer than 8 between
      // calls, so reads of up to 16 bits fit in 32. At end of stream ReadByte gives -1 and the
      // checked cast throws OverflowException.
      for (int missing = numBits - (this.bitsAvailable - this.bitsConsumed); missing > 0; missing -= 8)
      {
        this.bitBuffer |= checked ((uint) this.stream.ReadByte()) << this.bitsAvailable;
        this.bitsAvailable += 8;
      }
      // Example: buffer 0b10110110, bitsConsumed 2, numBits 3: shifting gives 0b101101, and
      // masking with 0b111 gives 5.
      int value = (int) (this.bitBuffer >> this.bitsConsumed) & ((1 << numBits) - 1);
      this.bitsConsumed += numBits;
      if (this.bitsAvailable == this.bitsConsumed)
      {
        this.bitsAvailable = this.bitsConsumed = 0;
        this.bitBuffer = 0U;
      }
      else if (this.bitsConsumed >= 8)
      {
        // A fully consumed byte is shifted out, keeping bitsConsumed below 8.
        this.bitBuffer >>= this.bitsConsumed;
        this.bitsAvailable -= this.bitsConsumed;
        this.bitsConsumed = 0;
      }
      return value;
    }

    internal void AlignToByte()
    {
      if (this.bitsAvailable != this.bitsConsumed)
        this.totalBits += this.bitsAvailable - this.bitsConsumed;
      this.bitsAvailable = this.bitsConsumed = 0;
      this.bitBuffer = 0U;
    }

    /// <summary>
    /// Reads straight from the stream, bypassing the bit buffer; ReadBlockHeader empties that
    /// buffer with AlignToByte before stored data.
    /// </summary>
    internal int ReadBytes(byte[] buff, int offset, int count)
    {
      int read = this.stream.Read(buff, offset, count);
      this.totalBits += read << 3;
      return read;
    }
  }

  /// <summary>
  /// Ring of recent output: position is the next write slot, it wraps to 0 at size, and ReadBack
  /// counts distance backwards from it.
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

    /// <summary>
    /// A run of at least size bytes keeps only its last size bytes, starting at slot 0. Example:
    /// size 10, position 8, count 5 puts two bytes in slots 8 and 9 and three in slots 0 to 2,
    /// leaving position 3.
    /// </summary>
    internal void Write(byte[] buff, int offset, int count)
    {
      this.totalWritten += count;
      if (count >= this.size)
      {
        Array.Copy(buff, offset + count - this.size, this.buffer, 0, this.size);
        this.position = 0;
      }
      else if (this.position + count > this.size)
      {
        int length = this.size - this.position;
        Array.Copy(buff, offset, this.buffer, this.position, length);
        int wrapped = this.position + count - this.size;
        Array.Copy(buff, offset + length, this.buffer, 0, wrapped);
        this.position = wrapped;
      }
      else
      {
        Array.Copy(buff, offset, this.buffer, this.position, count);
        this.position += count;
        if (this.position != this.size)
          return;
        this.position = 0;
      }
    }

    /// <summary>
    /// Example: size 10, position 2, distance 4, length 3: wrapped is 2, so slots 8 and 9 are
    /// copied, then slot 0.
    /// </summary>
    internal byte[] ReadBack(int distance, int length)
    {
      byte[] destinationArray = new byte[length];
      if (this.position >= distance)
      {
        Array.Copy(this.buffer, this.position - distance, destinationArray, 0, length);
      }
      else
      {
        int wrapped = distance - this.position;
        if (wrapped < length)
        {
          Array.Copy(this.buffer, this.size - wrapped, destinationArray, 0, wrapped);
          Array.Copy(this.buffer, 0, destinationArray, wrapped, length - wrapped);
        }
        else
          Array.Copy(this.buffer, this.size - wrapped, destinationArray, 0, length);
      }
      return destinationArray;
    }
  }
}
