/*
 * Builds and applies the DEFLATE Huffman tables: the fixed codes, the base and extra-bit tables
 * for lengths and distances, canonical code assignment, code trees, length-limited code lengths
 * and run-length coding of code-length lists. Symbol frequencies go through ComputeCodeLengths to
 * get per-symbol lengths. BuildCodes turns those lengths into canonical codes, and BuildTrees
 * turns the codes into binary trees that are walked one bit at a time. The static constructor
 * fills all the shared static tables once, and builds FixedTrees last from the two fixed code
 * arrays.
 */
using System;

internal sealed class DeflateHuffman
{
    /// <summary>
    /// Each entry pairs a code value in yfboo with its bit length in yfbop, as the static
    /// constructor and AssignCanonicalCodes fill them.
    /// </summary>
    internal static knecs[] FixedLiteralCodes;
    internal static knecs[] FixedDistanceCodes;
    internal static HuffmanTrees FixedTrees;
    internal static readonly int[] CodeLengthOrder;
    /// <summary>
    /// LengthBase[i] is the smallest match length for symbol 257 + i; EncodeLength binary-searches
    /// it, so it must stay sorted ascending.
    /// </summary>
    internal static readonly int[] LengthBase;
    internal static readonly int[] LengthExtraBits;
    internal static readonly int[] DistanceBase;
    internal static readonly int[] DistanceExtraBits;

    static DeflateHuffman()
    {
        FixedLiteralCodes = new knecs[288];
        FixedDistanceCodes = new knecs[32];

        CodeLengthOrder = new int[] { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

        LengthBase = new int[]
        {
            3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
            35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258
        };

        // Indices 0-7 and 28 stay 0; the count rises at each multiple of 4, so 8-11 get one extra
        // bit, 12-15 two, up to 24-27 with five.
        LengthExtraBits = new int[29];
        int lengthBits = 0;
        for (int index = 8; index < 28; ++index)
        {
            if (index % 4 == 0)
                ++lengthBits;
            LengthExtraBits[index] = lengthBits;
        }

        DistanceBase = new int[]
        {
            1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
            257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577
        };

        // Indices 0-3 stay 0; the count rises at each even index, so 4-5 get 1 bit, 6-7 get 2, up
        // to 28-29 with 13.
        DistanceExtraBits = new int[30];
        int distanceBits = 0;
        for (int index = 4; index < 30; ++index)
        {
            if (index % 2 == 0)
                ++distanceBits;
            DistanceExtraBits[index] = distanceBits;
        }

        // Fixed literal/length code: 0-143 take 8-bit codes from 48, 144-255 take 9-bit codes from
        // 400, 256-279 take 7-bit codes from 0, 280-287 take 8-bit codes from 192.
        for (int index = 0; index <= 143; ++index)
        {
            FixedLiteralCodes[index].yfboo = 48 + index;
            FixedLiteralCodes[index].yfbop = 8;
        }
        for (int index = 144; index <= 255; ++index)
        {
            FixedLiteralCodes[index].yfboo = 400 + index - 144;
            FixedLiteralCodes[index].yfbop = 9;
        }
        for (int index = 256; index <= 279; ++index)
        {
            FixedLiteralCodes[index].yfboo = index - 256;
            FixedLiteralCodes[index].yfbop = 7;
        }
        for (int index = 280; index <= 287; ++index)
        {
            FixedLiteralCodes[index].yfboo = 192 + index - 280;
            FixedLiteralCodes[index].yfbop = 8;
        }
        for (int index = 0; index <= 31; ++index)
        {
            FixedDistanceCodes[index].yfboo = index;
            FixedDistanceCodes[index].yfbop = 5;
        }
        FixedTrees = BuildTrees(FixedLiteralCodes, FixedDistanceCodes);
    }

    internal static int WeightedSum(int[] values, int[] weights)
    {
        int sum = 0;
        for (int index = 0; index < values.Length; ++index)
            sum += values[index] * weights[index];
        return sum;
    }

    /// <summary>
    /// Bit cost of symbol counts under the fixed codes; literalCounts may have at most 288 entries
    /// and distanceCounts at most 32, the sizes of the fixed arrays.
    /// </summary>
    internal static int FixedBitCount(int[] literalCounts, int[] distanceCounts)
    {
        int sum = 0;
        for (int index = 0; index < literalCounts.Length; ++index)
            sum += literalCounts[index] * FixedLiteralCodes[index].yfbop;
        for (int index = 0; index < distanceCounts.Length; ++index)
            sum += distanceCounts[index] * FixedDistanceCodes[index].yfbop;
        return sum;
    }

    /// <summary>
    /// Lengths are cast to a byte; a length of zero marks an unused symbol, and that symbol gets no
    /// code.
    /// </summary>
    internal static knecs[] BuildCodes(int[] lengths)
    {
        knecs[] codes = new knecs[lengths.Length];
        for (int index = 0; index < lengths.Length; ++index)
            codes[index].yfbop = (byte)lengths[index];
        AssignCanonicalCodes(codes);
        return codes;
    }

    /// <summary>
    /// Codes of one length are consecutive in symbol order, and the first code of each length
    /// depends on how many shorter codes exist. Example: lengths {2,1,3,3} give the first codes 0,
    /// 2 and 6 for lengths 1, 2 and 3. The symbols then get 10, 0, 110 and 111. The array must not
    /// be empty, because codes[0] seeds the maximum length.
    /// </summary>
    internal static void AssignCanonicalCodes(knecs[] codes)
    {
        int maxLength = codes[0].yfbop;
        for (int index = 1; index < codes.Length; ++index)
        {
            if (maxLength < codes[index].yfbop)
                maxLength = codes[index].yfbop;
        }

        int[] lengthCounts = new int[maxLength + 1];
        for (int index = 0; index < codes.Length; ++index)
            lengthCounts[codes[index].yfbop]++;

        int[] nextCodes = new int[maxLength + 1];
        int code = 0;
        // Unused symbols were counted at length 0; clearing that count stops them from shifting
        // the length-1 codes.
        lengthCounts[0] = 0;
        for (int bits = 1; bits <= maxLength; ++bits)
        {
            code = (code + lengthCounts[bits - 1]) << 1;
            nextCodes[bits] = code;
        }

        for (int index = 0; index < codes.Length; ++index)
        {
            int length = codes[index].yfbop;
            if (length != 0)
            {
                codes[index].yfboo = nextCodes[length];
                nextCodes[length]++;
            }
        }
    }

    internal static HuffmanTrees BuildTrees(knecs[] literalCodes, knecs[] distanceCodes)
    {
        HuffmanTrees trees = new HuffmanTrees();
        trees.LiteralTree = BuildTree(literalCodes);
        trees.DistanceTree = BuildTree(distanceCodes);
        return trees;
    }

    /// <summary>
    /// Only symbols with a nonzero length enter the tree, and each keeps its array index as its
    /// symbol number.
    /// </summary>
    internal static HuffmanNode BuildTree(knecs[] codes)
    {
        SymbolCode[] entries = new SymbolCode[codes.Length];
        int count = 0;
        for (int index = 0; index < codes.Length; ++index)
        {
            if (codes[index].yfbop <= 0)
                continue;
            SymbolCode entry = new SymbolCode();
            entry.Code = codes[index];
            entry.Symbol = (ushort)index;
            entries[count++] = entry;
        }
        return BuildNode(entries, count, 0, 0);
    }

    /// <summary>
    /// At a given depth, an entry whose length equals depth and whose code equals prefix makes this
    /// node a leaf. Every other entry goes to the Zero or One child by its next bit, read from the
    /// most significant end. A leaf gets no children, and a side with no entries stays null.
    /// </summary>
    private static HuffmanNode BuildNode(SymbolCode[] entries, int count, int prefix, int depth)
    {
        SymbolCode[] zeros = new SymbolCode[count];
        SymbolCode[] ones = new SymbolCode[count];
        HuffmanNode node = new HuffmanNode();
        node.IsLeaf = false;

        int oneCount = 0;
        int zeroCount = 0;
        for (int index = 0; index < count; ++index)
        {
            SymbolCode entry = entries[index];
            if (entry.Code.yfbop == depth && entry.Code.yfboo == prefix)
            {
                node.IsLeaf = true;
                node.Symbol = entry.Symbol;
                continue;
            }
            // Shifting by length - depth - 1 picks the bit just below the prefix already matched;
            // for the 3-bit code 110 at depth 1, this is the middle bit, a one.
            if ((entry.Code.yfboo >> entry.Code.yfbop - depth - 1 & 1) != 0)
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

    /// <summary>
    /// The symbol must be a length symbol from 257 to 285.
    /// </summary>
    internal static void GetLengthInfo(int symbol, out int baseLength, out int extraBits)
    {
        baseLength = LengthBase[symbol - 257];
        extraBits = LengthExtraBits[symbol - 257];
    }

    internal static void EncodeLength(int length, out int symbol, out int extraValue, out int extraBits)
    {
        // An exact hit returns its own index. A miss returns the complement of the insertion
        // point, and one less than that point is the largest base not above length. Example: 20
        // lies between 19 and 23, giving index 12, symbol 269 and extra value 1 in 2 bits. Length
        // must be 3 to 258; 258 hits index 28 exactly, so it gets symbol 285 and no extra bits.
        int index = Array.BinarySearch<int>(LengthBase, length);

        if (index < 0)
            index = ~index - 1;

        symbol = index + 257;
        extraValue = length - LengthBase[index];
        extraBits = LengthExtraBits[index];
    }

    internal static void EncodeDistance(int distance, out int symbol, out int extraValue, out int extraBits)
    {
        // Same search as EncodeLength, for a distance from 1 to 32768; example: 100 lies between
        // 97 and 129, giving symbol 13 and extra value 3 in 5 bits.
        int index = Array.BinarySearch<int>(DistanceBase, distance);

        if (index < 0)
            index = ~index - 1;

        symbol = index;
        extraValue = distance - DistanceBase[index];
        extraBits = DistanceExtraBits[index];
    }

    internal static int[] ComputeCodeLengths(int[] frequencies, int maxBits)
    {
        // maxBits is the number of package-merge levels, and each level adds at most one bit per
        // symbol, so no length exceeds it.
        return DeflateHuffman.PackageMerge.Compute(frequencies, maxBits);
    }

    internal static int[] ComputeCodeLengths(int[] frequencies)
    {
        return DeflateHuffman.PackageMerge.Compute(frequencies, 15);
    }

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
    /// Writes lengths[offset .. offset+count) as a flat list; symbols 16, 17 and 18 are each
    /// followed by their extra value, and any other entry is a literal length.
    /// </summary>
    internal static int[] EncodeCodeLengths(int[] lengths, int offset, int count)
    {
        IntList output = new IntList();
        int index = 0;

        while (index < count)
        {
            if (lengths[offset + index] == 0)
            {
                // Zero runs stop at 138, the most that symbol 18 can express with 7 extra bits (11
                // + 127).
                int run = 0;
                do
                {
                    ++run;
                }
                while (index + run < count && run < 138 && lengths[offset + index + run] == 0);

                // Runs of 1 or 2 zeros are written as literal zeros. Runs of 3-10 use 17 and runs
                // of 11-138 use 18, each storing the run minus its minimum. Example: 20 zeros
                // become 18, 9.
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
                index += run;
            }
            else
            {
                // A nonzero length is always written once as a literal; up to 6 following copies
                // of it may then fold into symbol 16.
                int value = lengths[offset + index++];
                output.Add(value);

                int repeat = 0;
                while (index + repeat < count && repeat < 6 && lengths[offset + index + repeat] == value)
                    ++repeat;

                // Fewer than 3 copies are left to later passes, which write them one at a time.
                // Example: five 5s give 5, 16, 1, and three 8s give 8, 8, 8.
                if (repeat >= 3)
                {
                    output.Add(16);
                    output.Add(repeat - 3);
                    index += repeat;
                }
            }
        }
        return output.ToArray();
    }

    private struct SymbolCode
    {
        internal knecs Code;
        internal ushort Symbol;
    }

    private sealed class PackageMerge
    {
        /// <summary>
        /// Sorts the frequencies while carrying their original indexes, drops the zeros, and maps
        /// the lengths back so that result[i] belongs to frequencies[i]. Unused symbols get 0, and
        /// a single used symbol gets length 1.
        /// </summary>
        internal static int[] Compute(int[] frequencies, int maxBits)
        {
            int[] order = new int[frequencies.Length];
            for (int index = 0; index < order.Length; ++index)
                order[index] = index;

            int[] sorted = new int[frequencies.Length];
            Array.Copy(frequencies, sorted, frequencies.Length);
            Array.Sort<int, int>(sorted, order);

            int first = 0;
            while (first < sorted.Length && sorted[first] == 0)
                ++first;

            int[] weights = new int[sorted.Length - first];
            Array.Copy(sorted, first, weights, 0, weights.Length);

            int[] lengths;
            if (weights.Length == 0)
                lengths = new int[0];
            else if (weights.Length == 1)
                lengths = new int[] { 1 };
            else
                lengths = Build(weights, maxBits);

            int[] result = new int[frequencies.Length];
            for (int index = 0; index < lengths.Length; ++index)
                result[order[index + first]] = lengths[index];
            return result;
        }

        /// <summary>
        /// Level 0 holds the sorted weights. Each higher level merges those weights with sums of
        /// adjacent pairs from the level below. Walking down from the top level, the first 2(n-1)
        /// items are chosen. Each chosen original weight adds a bit to its symbol, and the chosen
        /// packages set how many items are taken from the next level down. Example: weights
        /// {1,1,2,4} with maxBits 3 give lengths {3,3,2,1}.
        /// </summary>
        private static int[] Build(int[] weights, int maxBits)
        {
            int count = weights.Length;
            int[][] levels = new int[maxBits][];
            levels[0] = weights;

            int[] packages = new int[weights.Length / 2];
            for (int index = 0; index < packages.Length; ++index)
                packages[index] = weights[index * 2] + weights[index * 2 + 1];

            for (int level = 1; level < maxBits; ++level)
            {
                int[] merged = Merge(packages, weights);
                levels[level] = merged;
                packages = new int[merged.Length / 2];
                for (int index = 0; index < packages.Length; ++index)
                    packages[index] = merged[index * 2] + merged[index * 2 + 1];
            }

            int[] lengths = new int[count];
            int active = count - 1;
            for (int level = maxBits - 1; level >= 0; --level)
            {
                int[] row = levels[level];
                int packageCount = 0;
                int symbol = 0;
                for (int index = 0; index < active * 2; ++index)
                {
                    // Weights are used up in ascending order, so an item equal to the next unused
                    // weight counts as that symbol; Merge puts a weight before an equal package,
                    // which keeps this test in step with the row.
                    if (symbol < weights.Length && weights[symbol] == row[index])
                    {
                        lengths[symbol]++;
                        ++symbol;
                    }
                    else
                    {
                        ++packageCount;
                    }
                }
                active = packageCount;
            }
            return lengths;
        }

        private static int[] Merge(int[] left, int[] right)
        {
            int[] merged = new int[left.Length + right.Length];
            int leftIndex = 0;
            int rightIndex = 0;
            int outIndex = 0;

            while (leftIndex < left.Length && rightIndex < right.Length)
            {
                // On a tie the right element goes first; Build passes the weights as right, so
                // they come before equal package sums.
                if (left[leftIndex] < right[rightIndex])
                    merged[outIndex++] = left[leftIndex++];
                else
                    merged[outIndex++] = right[rightIndex++];
            }
            while (leftIndex < left.Length)
                merged[outIndex++] = left[leftIndex++];
            while (rightIndex < right.Length)
                merged[outIndex++] = right[rightIndex++];
            return merged;
        }
    }
}

/// <summary>
/// Growable int list that starts with 16 slots and doubles when full; Add returns the new item's
/// index.
/// </summary>
internal class IntList
{
    private int[] items;
    private int count;
    public int Count { get { return count; } }
    public int this[int index] { get { return items[index]; } }

    public IntList()
    {
        items = new int[16];
    }

    public int Add(int value)
    {
        if (count == items.Length)
        {
            int[] destinationArray = new int[count * 2];
            Array.Copy(items, 0, destinationArray, 0, count);
            items = destinationArray;
        }
        items[count] = value;
        return count++;
    }

    public int[] ToArray()
    {
        int[] destinationArray = new int[count];
        Array.Copy(items, 0, destinationArray, 0, count);
        return destinationArray;
    }
}

/// <summary>
/// Zero and One are the subtrees for the next bit; Symbol has meaning only where IsLeaf is set.
/// </summary>
internal sealed class HuffmanNode
{
    internal bool IsLeaf;
    internal ushort Symbol;
    internal HuffmanNode Zero;
    internal HuffmanNode One;
}

internal sealed class HuffmanTrees
{
    internal HuffmanNode LiteralTree;
    internal HuffmanNode DistanceTree;
}
