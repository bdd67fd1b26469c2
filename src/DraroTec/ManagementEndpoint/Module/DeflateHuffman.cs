/*
 * Implements the Huffman coding side of the DEFLATE format: the fixed literal/length and distance
 * codes, canonical code assignment, bit-by-bit code trees, length-limited code lengths from symbol
 * frequencies, and the tables that map match lengths and distances to symbols plus extra bits. A
 * typical path is frequencies into ComputeCodeLengths, the resulting lengths into BuildCodes, and
 * the codes into BuildTree or BuildTrees. RunLengthEncode turns a lengths array into the 0–18
 * code-length alphabet. FixedEncodedSize and WeightedSum give the bit cost of the Huffman codes
 * alone, so a fixed and a computed code can be compared. The static constructor fills every shared
 * table before any member runs.
 */
using System;

namespace DraroTec.ManagementEndpoint.Module
{
    internal sealed class DeflateHuffman
    {
        /// <summary>
        /// Indexed by literal/length symbol 0–287; each entry holds the code value and bit length
        /// of the fixed code.
        /// </summary>
        internal static HuffmanCode[] FixedLiteralCodes;

        internal static HuffmanCode[] FixedDistanceCodes;

        internal static HuffmanTreePair FixedTrees;

        /// <summary>
        /// Order in which the lengths of the code-length alphabet's symbols are listed in a dynamic
        /// block header.
        /// </summary>
        internal static readonly int[] CodeLengthOrder;

        /// <summary>
        /// Indexed by length symbol minus 257. Entry 28 is the single value 258, which takes no
        /// extra bits.
        /// </summary>
        internal static readonly int[] LengthBase;

        internal static readonly int[] LengthExtraBits;

        internal static readonly int[] DistanceBase;

        internal static readonly int[] DistanceExtraBits;

        static DeflateHuffman()
        {
            FixedLiteralCodes = new HuffmanCode[288];
            FixedDistanceCodes = new HuffmanCode[32];

            CodeLengthOrder = new int[] { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

            // The base tables are ascending because GetLengthSymbol and GetDistanceCode
            // binary-search them.
            LengthBase = new int[]
            {
                3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
                35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258
            };

            // Indices 0–7 stay 0, each group of four from 8 to 27 gets one more bit (1 to 5), and
            // index 28 stays 0 for length 258.
            LengthExtraBits = new int[29];
            int extra = 0;
            for (int i = 8; i < 28; i++)
            {
                if (i % 4 == 0)
                    extra++;
                LengthExtraBits[i] = extra;
            }

            DistanceBase = new int[]
            {
                1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
                257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577
            };

            // Indices 0–3 stay 0, then each pair gets one more bit, so indices 28 and 29 take 13
            // extra bits.
            DistanceExtraBits = new int[30];
            extra = 0;
            for (int i = 4; i < 30; i++)
            {
                if (i % 2 == 0)
                    extra++;
                DistanceExtraBits[i] = extra;
            }

            // Literals 0–143 take 8-bit codes starting at 48, so literal 0 is 00110000 and literal
            // 143 is 10111111.
            for (int i = 0; i <= 143; i++)
            {
                FixedLiteralCodes[i].Code = 48 + i;
                FixedLiteralCodes[i].Length = 8;
            }

            for (int i = 144; i <= 255; i++)
            {
                FixedLiteralCodes[i].Code = 400 + i - 144;
                FixedLiteralCodes[i].Length = 9;
            }

            // End-of-block (256) and lengths up to 279 take the shortest codes, 7 bits from 0.
            for (int i = 256; i <= 279; i++)
            {
                FixedLiteralCodes[i].Code = i - 256;
                FixedLiteralCodes[i].Length = 7;
            }

            for (int i = 280; i <= 287; i++)
            {
                FixedLiteralCodes[i].Code = 192 + i - 280;
                FixedLiteralCodes[i].Length = 8;
            }

            for (int i = 0; i <= 31; i++)
            {
                FixedDistanceCodes[i].Code = i;
                FixedDistanceCodes[i].Length = 5;
            }

            // Built last because BuildTrees needs both fixed code arrays already filled.
            FixedTrees = BuildTrees(FixedLiteralCodes, FixedDistanceCodes);
        }

        /// <summary>
        /// Expects lengths to be at least as long as counts. The result is the total bits the coded
        /// symbols take, without extra bits.
        /// </summary>
        internal static int WeightedSum(int[] counts, int[] lengths)
        {
            int total = 0;
            for (int i = 0; i < counts.Length; i++)
                total += counts[i] * lengths[i];
            return total;
        }

        /// <summary>
        /// Counts only the fixed code bits, not length or distance extra bits; the arrays may be at
        /// most 288 and 32 long.
        /// </summary>
        internal static int FixedEncodedSize(int[] literalCounts, int[] distanceCounts)
        {
            int total = 0;
            for (int i = 0; i < literalCounts.Length; i++)
                total += literalCounts[i] * FixedLiteralCodes[i].Length;
            for (int i = 0; i < distanceCounts.Length; i++)
                total += distanceCounts[i] * FixedDistanceCodes[i].Length;
            return total;
        }

        internal static HuffmanCode[] BuildCodes(int[] lengths)
        {
            HuffmanCode[] codes = new HuffmanCode[lengths.Length];
            for (int i = 0; i < lengths.Length; i++)
                codes[i].Length = lengths[i];
            AssignCodes(codes);
            return codes;
        }

        /// <summary>
        /// Assigns canonical codes in place. Within one length, codes rise with symbol index, and
        /// shorter lengths take numerically smaller code prefixes. codes must not be empty, since
        /// codes[0] seeds the maximum.
        /// </summary>
        internal static void AssignCodes(HuffmanCode[] codes)
        {
            int maxLength = codes[0].Length;
            for (int i = 1; i < codes.Length; i++)
            {
                if (maxLength < codes[i].Length)
                    maxLength = codes[i].Length;
            }

            int[] lengthCounts = new int[maxLength + 1];
            for (int i = 0; i < codes.Length; i++)
                lengthCounts[codes[i].Length]++;

            int[] nextCode = new int[maxLength + 1];
            int code = 0;
            // Zero-length (unused) symbols must not reserve code space, so their count is cleared
            // before the start codes are derived.
            lengthCounts[0] = 0;
            for (int bits = 1; bits <= maxLength; bits++)
            {
                // Addition binds before the shift, so this is (code + count) << 1. For lengths
                // {2,1,3,3} the start codes are 0, 2 and 6 for lengths 1, 2 and 3, giving 0, 10,
                // 110 and 111.
                code = code + lengthCounts[bits - 1] << 1;
                nextCode[bits] = code;
            }

            for (int i = 0; i < codes.Length; i++)
            {
                int length = codes[i].Length;
                if (length != 0)
                {
                    codes[i].Code = nextCode[length];
                    nextCode[length]++;
                }
            }
        }

        internal static HuffmanTreePair BuildTrees(HuffmanCode[] literalCodes, HuffmanCode[] distanceCodes)
        {
            return new HuffmanTreePair { Literals = BuildTree(literalCodes), Distances = BuildTree(distanceCodes) };
        }

        /// <summary>
        /// Only symbols with a nonzero length enter the tree. If none do, the root is a non-leaf
        /// node with no children.
        /// </summary>
        internal static HuffmanNode BuildTree(HuffmanCode[] codes)
        {
            SymbolEntry[] entries = new SymbolEntry[codes.Length];
            int count = 0;
            for (int i = 0; i < codes.Length; i++)
            {
                if (codes[i].Length > 0)
                {
                    SymbolEntry entry = default(SymbolEntry);
                    entry.Code = codes[i];
                    entry.Symbol = (ushort)i;
                    entries[count++] = entry;
                }
            }
            return BuildNode(entries, count, 0, 0);
        }

        /// <summary>
        /// Splits the entries by their next bit, reading each code from its most significant bit;
        /// prefix and depth are the bits already consumed. Each call allocates two arrays the size
        /// of count.
        /// </summary>
        private static HuffmanNode BuildNode(SymbolEntry[] entries, int count, int prefix, int depth)
        {
            SymbolEntry[] zeros = new SymbolEntry[count];
            SymbolEntry[] ones = new SymbolEntry[count];
            HuffmanNode node = new HuffmanNode();
            node.IsLeaf = false;
            int oneCount = 0;
            int zeroCount = 0;

            for (int i = 0; i < count; i++)
            {
                SymbolEntry entry = entries[i];
                // An entry whose full code equals the path so far ends the walk here. The other
                // entries are still sorted, but a leaf gets no children.
                if (entry.Code.Length == depth && entry.Code.Code == prefix)
                {
                    node.IsLeaf = true;
                    node.Symbol = entry.Symbol;
                    continue;
                }

                // Selects bit (length − depth − 1), which for depth 0 is the top bit of the code.
                if ((entry.Code.Code >> entry.Code.Length - depth - 1 & 1) != 0)
                    ones[oneCount++] = entry;
                else
                    zeros[zeroCount++] = entry;
            }

            if (!node.IsLeaf)
            {
                if (zeroCount > 0)
                    node.Zero = BuildNode(zeros, zeroCount, prefix << 1, depth + 1);
                if (oneCount > 0)
                    node.One = BuildNode(ones, oneCount, prefix << 1 | 1, depth + 1);
            }
            return node;
        }

        internal static void GetLengthInfo(int symbol, out int baseLength, out int extraBits)
        {
            baseLength = LengthBase[symbol - 257];
            extraBits = LengthExtraBits[symbol - 257];
        }

        /// <summary>
        /// Expects a length from 3 to 258. A missing key gives the complement of the insertion
        /// point, and minus one selects the largest base not above length. Length 20 falls between
        /// 19 and 23, giving index 12, symbol 269, extra value 1 and 2 extra bits.
        /// </summary>
        internal static void GetLengthSymbol(int length, out int symbol, out int extraValue, out int extraBits)
        {
            int index = Array.BinarySearch(LengthBase, length);
            if (index < 0)
                index = ~index - 1;
            symbol = index + 257;
            extraValue = length - LengthBase[index];
            extraBits = LengthExtraBits[index];
        }

        /// <summary>
        /// Same search over distances. Distance 100 lies between 97 and 129, giving code 13, extra
        /// value 3 and 5 extra bits.
        /// </summary>
        internal static void GetDistanceCode(int distance, out int code, out int extraValue, out int extraBits)
        {
            int index = Array.BinarySearch(DistanceBase, distance);
            if (index < 0)
                index = ~index - 1;
            code = index;
            extraValue = distance - DistanceBase[index];
            extraBits = DistanceExtraBits[index];
        }

        internal static int[] ComputeCodeLengths(int[] frequencies, int maxBits)
        {
            return LengthLimiter.ComputeLengths(frequencies, maxBits);
        }

        /// <summary>
        /// 15 is the longest code length DEFLATE allows for literal/length and distance codes.
        /// </summary>
        internal static int[] ComputeCodeLengths(int[] frequencies)
        {
            return LengthLimiter.ComputeLengths(frequencies, 15);
        }

        /// <summary>
        /// The 16, 17 and 18 repeat codes carry 2, 3 and 7 extra bits; every plain length has none.
        /// </summary>
        internal static int GetCodeLengthExtraBits(int symbol)
        {
            switch (symbol)
            {
                case 16:
                    return 2;
                case 17:
                    return 3;
                case 18:
                    return 7;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Each repeat symbol (16, 17, 18) is followed at once by its extra value in the same
        /// output. A reader must therefore go by position, not by value, since an extra value can
        /// itself be 16 or more.
        /// </summary>
        internal static int[] RunLengthEncode(int[] lengths, int offset, int count)
        {
            IntList output = new IntList();
            int pos = 0;
            while (pos < count)
            {
                if (lengths[offset + pos] == 0)
                {
                    int run = 1;
                    // Zero runs stop at 138, the most that symbol 18 can express (11 + 127).
                    while (pos + run < count && run < 138 && lengths[offset + pos + run] == 0)
                        run++;

                    // Runs of one or two zeros cost less as plain zeros than as a repeat code.
                    if (run < 3)
                    {
                        if (run >= 1)
                            output.Add(0);
                        if (run >= 2)
                            output.Add(0);
                    }
                    else if (run < 11)
                    {
                        output.Add(17);
                        output.Add(run - 3);
                    }
                    else
                    {
                        output.Add(18);
                        output.Add(run - 11);
                    }
                    pos += run;
                }
                else
                {
                    // A nonzero length is written once itself, then up to six following copies may
                    // use symbol 16.
                    int value = lengths[offset + pos++];
                    output.Add(value);

                    int run = 0;
                    while (pos + run < count && run < 6 && lengths[offset + pos + run] == value)
                        run++;

                    // With fewer than three copies, the copies are left for later iterations, each
                    // written as a plain value. For 5,5,5,5,5 the output is 5, 16, 1.
                    if (run >= 3)
                    {
                        output.Add(16);
                        output.Add(run - 3);
                        pos += run;
                    }
                }
            }
            return output.ToArray();
        }

        private sealed class LengthLimiter
        {
            /// <summary>
            /// Sorts a copy of the frequencies with a parallel index array so lengths can be put
            /// back on the original symbols. Zero frequencies get length 0. A single used symbol
            /// gets length 1, so a code still exists.
            /// </summary>
            internal static int[] ComputeLengths(int[] frequencies, int maxBits)
            {
                int[] indices = new int[frequencies.Length];
                for (int i = 0; i < indices.Length; i++)
                    indices[i] = i;

                int[] sorted = new int[frequencies.Length];
                Array.Copy(frequencies, sorted, frequencies.Length);
                Array.Sort(sorted, indices);

                int skip = 0;
                while (skip < sorted.Length && sorted[skip] == 0)
                    skip++;

                int[] weights = new int[sorted.Length - skip];
                Array.Copy(sorted, skip, weights, 0, weights.Length);

                int[] lengths;
                if (weights.Length == 0)
                    lengths = new int[0];
                else if (weights.Length == 1)
                    lengths = new int[] { 1 };
                else
                    lengths = PackageMerge(weights, maxBits);

                int[] result = new int[frequencies.Length];
                for (int i = 0; i < lengths.Length; i++)
                    result[indices[i + skip]] = lengths[i];
                return result;
            }

            /// <summary>
            /// Package-merge over weights sorted ascending. levels[L] holds the original weights
            /// merged with packages, where a package is the sum of adjacent pairs from level L − 1.
            /// With maxBits levels, no length can exceed maxBits.
            /// </summary>
            private static int[] PackageMerge(int[] weights, int maxBits)
            {
                int symbolCount = weights.Length;
                int[][] levels = new int[maxBits][];
                levels[0] = weights;

                int[] packages = new int[weights.Length / 2];
                for (int i = 0; i < packages.Length; i++)
                    packages[i] = weights[i * 2] + weights[i * 2 + 1];

                for (int level = 1; level < maxBits; level++)
                {
                    int[] merged = Merge(packages, weights);
                    levels[level] = merged;
                    packages = new int[merged.Length / 2];
                    for (int i = 0; i < packages.Length; i++)
                        packages[i] = merged[i * 2] + merged[i * 2 + 1];
                }

                int[] lengths = new int[symbolCount];
                // Extraction starts by taking 2n − 2 items from the top level. Each original
                // weight met adds one bit to that symbol. Each package met means two items must be
                // taken from the level below.
                int take = symbolCount - 1;
                for (int level = maxBits - 1; level >= 0; level--)
                {
                    int[] row = levels[level];
                    int packagesUsed = 0;
                    int symbol = 0;
                    for (int j = 0; j < take * 2; j++)
                    {
                        // Items are told apart by value, which works because Merge puts a weight
                        // before an equal package. Weights 1,1,2,4 with maxBits 3 yield lengths
                        // 3,3,2,1.
                        if (symbol < weights.Length && weights[symbol] == row[j])
                        {
                            lengths[symbol]++;
                            symbol++;
                        }
                        else
                        {
                            packagesUsed++;
                        }
                    }
                    take = packagesUsed;
                }
                return lengths;
            }

            /// <summary>
            /// Stable two-way merge of ascending arrays. On a tie the weight goes first, which
            /// PackageMerge's extraction relies on.
            /// </summary>
            private static int[] Merge(int[] packages, int[] weights)
            {
                int[] result = new int[packages.Length + weights.Length];
                int i = 0;
                int j = 0;
                int k = 0;
                while (i < packages.Length && j < weights.Length)
                {
                    if (packages[i] < weights[j])
                        result[k++] = packages[i++];
                    else
                        result[k++] = weights[j++];
                }
                while (i < packages.Length)
                    result[k++] = packages[i++];
                while (j < weights.Length)
                    result[k++] = weights[j++];
                return result;
            }
        }

        private struct SymbolEntry
        {
            internal HuffmanCode Code;

            internal ushort Symbol;
        }
    }

    /// <summary>
    /// Append-only int buffer that doubles its array when full, starting at 16 slots.
    /// </summary>
    internal class IntList
    {
        private int[] items;

        private int count;

        public int Count
        {
            get
            {
                return count;
            }
        }

        public int this[int index]
        {
            get
            {
                return items[index];
            }
        }

        public IntList()
        {
            items = new int[16];
        }

        /// <summary>
        /// Returns the index at which value was stored.
        /// </summary>
        public int Add(int value)
        {
            if (count == items.Length)
            {
                int[] grown = new int[count * 2];
                Array.Copy(items, 0, grown, 0, count);
                items = grown;
            }

            items[count] = value;
            int index = count;
            count = index + 1;
            return index;
        }

        public int[] ToArray()
        {
            int[] result = new int[count];
            Array.Copy(items, 0, result, 0, count);
            return result;
        }
    }

    /// <summary>
    /// Tree node for one code-prefix bit: Zero and One follow bits 0 and 1, and Symbol is
    /// meaningful only when IsLeaf is set.
    /// </summary>
    internal sealed class HuffmanNode
    {
        internal bool IsLeaf;

        internal ushort Symbol;

        internal HuffmanNode Zero;

        internal HuffmanNode One;
    }

    internal sealed class HuffmanTreePair
    {
        internal HuffmanNode Literals;

        internal HuffmanNode Distances;
    }

    /// <summary>
    /// Code holds the bits right-aligned; Length is the bit count, and 0 marks an unused symbol.
    /// </summary>
    internal struct HuffmanCode
    {
        internal int Code;

        internal int Length;
    }
}
