using System;

/// <summary>
/// Huffman coding helpers and tables for the Deflate format
/// </summary>
internal sealed class DeflateHuffman {
    internal static HuffmanCode[] FixedLiteralCodes;
    internal static HuffmanCode[] FixedDistanceCodes;
    internal static HuffmanTrees FixedTrees;
    internal static readonly int[] CodeLengthOrder;
    internal static readonly int[] LengthBase;
    internal static readonly int[] LengthExtraBits;
    internal static readonly int[] DistanceBase;
    internal static readonly int[] DistanceExtraBits;

    /// <summary>
    /// Builds the RFC 1951 tables once; FixedTrees is built last because it reads the fixed code
    /// arrays filled above it.
    /// </summary>
    static DeflateHuffman() {
        FixedLiteralCodes = new HuffmanCode[288];
        FixedDistanceCodes = new HuffmanCode[32];

        // Order in which code-length-code lengths are written in a dynamic block header.
        CodeLengthOrder = new int[] { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

        LengthBase = new int[] {
            3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
            35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258
        };

        // Length symbols 257..264 and 285 (indexes 0..7 and 28) have no extra bits. The loop gives
        // 1 bit to indexes 8..11, 2 bits to 12..15, and so on up to 5 bits for 24..27.
        LengthExtraBits = new int[29];
        int lengthBits = 0;
        for (int i = 8; i < 28; i++) {
            if (i % 4 == 0) {
                lengthBits++;
            }
            LengthExtraBits[i] = lengthBits;
        }

        DistanceBase = new int[] {
            1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
            257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577
        };

        // Distance codes 0..3 have no extra bits. Each later pair gains one bit: 4 and 5 get 1
        // bit, up to 13 bits for 28 and 29.
        DistanceExtraBits = new int[30];
        int distanceBits = 0;
        for (int i = 4; i < 30; i++) {
            if (i % 2 == 0) {
                distanceBits++;
            }
            DistanceExtraBits[i] = distanceBits;
        }

        // Fixed literal/length code: 0..143 use 8 bits from 00110000, 144..255 use 9 bits from
        // 110010000, 256..279 use 7 bits from 0, and 280..287 use 8 bits from 11000000.
        for (int i = 0; i <= 143; i++) {
            FixedLiteralCodes[i].Code = 48 + i;
            FixedLiteralCodes[i].Length = 8;
        }
        for (int i = 144; i <= 255; i++) {
            FixedLiteralCodes[i].Code = 400 + i - 144;
            FixedLiteralCodes[i].Length = 9;
        }
        for (int i = 256; i <= 279; i++) {
            FixedLiteralCodes[i].Code = i - 256;
            FixedLiteralCodes[i].Length = 7;
        }
        for (int i = 280; i <= 287; i++) {
            FixedLiteralCodes[i].Code = 192 + i - 280;
            FixedLiteralCodes[i].Length = 8;
        }
        // All 32 fixed distance codes are 5 bits long and equal to their index, including 30 and
        // 31, which never occur in data.
        for (int i = 0; i <= 31; i++) {
            FixedDistanceCodes[i].Code = i;
            FixedDistanceCodes[i].Length = 5;
        }

        FixedTrees = BuildTrees(FixedLiteralCodes, FixedDistanceCodes);
    }

    /// <summary>
    /// Sums the element-wise products of two arrays
    /// </summary>
    internal static int SumOfProducts(int[] values, int[] weights) {
        int sum = 0;
        for (int i = 0; i < values.Length; i++) {
            sum += values[i] * weights[i];
        }
        return sum;
    }

    /// <summary>
    /// Gets the number of bits needed to encode the given frequencies with the fixed codes
    /// </summary>
    internal static int GetFixedCodesBitLength(int[] literalFrequencies, int[] distanceFrequencies) {
        int bits = 0;
        for (int i = 0; i < literalFrequencies.Length; i++) {
            bits += literalFrequencies[i] * FixedLiteralCodes[i].Length;
        }
        for (int i = 0; i < distanceFrequencies.Length; i++) {
            bits += distanceFrequencies[i] * FixedDistanceCodes[i].Length;
        }
        return bits;
    }

    /// <summary>
    /// Creates canonical codes for the given code lengths
    /// </summary>
    internal static HuffmanCode[] CreateCodes(int[] lengths) {
        HuffmanCode[] codes = new HuffmanCode[lengths.Length];
        for (int i = 0; i < lengths.Length; i++) {
            codes[i].Length = lengths[i];
        }
        AssignCanonicalCodes(codes);
        return codes;
    }

    /// <summary>
    /// Assigns canonical code values based on the code lengths
    /// </summary>
    internal static void AssignCanonicalCodes(HuffmanCode[] codes) {
        // Reads codes[0], so the array must not be empty.
        int maxLength = codes[0].Length;
        for (int i = 1; i < codes.Length; i++) {
            if (maxLength < codes[i].Length) {
                maxLength = codes[i].Length;
            }
        }

        int[] lengthCounts = new int[maxLength + 1];
        for (int i = 0; i < codes.Length; i++) {
            lengthCounts[codes[i].Length]++;
        }

        int[] nextCode = new int[maxLength + 1];
        int code = 0;
        // Zero-length (unused) symbols must not take up code space, so their count is cleared
        // before the first code of each length is computed.
        lengthCounts[0] = 0;
        for (int bits = 1; bits <= maxLength; bits++) {
            // Parsed as (code + count) << 1, the RFC 1951 rule for the first code of each length.
            // Example: lengths {2,1,3,3} give starting codes 0, 2 and 6, so the codes are 10, 0,
            // 110 and 111.
            code = code + lengthCounts[bits - 1] << 1;
            nextCode[bits] = code;
        }

        // Equal-length codes are handed out in increasing symbol order, which keeps the result
        // canonical.
        for (int i = 0; i < codes.Length; i++) {
            int length = codes[i].Length;
            if (length != 0) {
                codes[i].Code = nextCode[length];
                nextCode[length]++;
            }
        }
    }

    /// <summary>
    /// Builds the decoding trees for literal/length and distance codes
    /// </summary>
    internal static HuffmanTrees BuildTrees(HuffmanCode[] literalCodes, HuffmanCode[] distanceCodes) {
        return new HuffmanTrees() { Literal = BuildTree(literalCodes), Distance = BuildTree(distanceCodes) };
    }

    /// <summary>
    /// Builds a decoding tree for the given codes
    /// </summary>
    internal static HuffmanNode BuildTree(HuffmanCode[] codes) {
        // Only symbols with a nonzero length take part; a tree with no used symbols is a single
        // non-leaf node with no children.
        SymbolCode[] entries = new SymbolCode[codes.Length];
        int count = 0;
        for (int i = 0; i < codes.Length; i++) {
            if (codes[i].Length > 0) {
                SymbolCode entry = default(SymbolCode);
                entry.Code = codes[i];
                entry.Symbol = (ushort)i;
                entries[count++] = entry;
            }
        }
        return BuildNode(entries, count, 0, 0);
    }

    /// <summary>
    /// Splits entries on the bit just below depth, taking the most significant bit first, which
    /// matches Deflate's Huffman bit order. A node becomes a leaf once an entry's full code equals
    /// the path taken so far.
    /// </summary>
    private static HuffmanNode BuildNode(SymbolCode[] entries, int count, int prefix, int depth) {
        SymbolCode[] zeros = new SymbolCode[count];
        SymbolCode[] ones = new SymbolCode[count];
        HuffmanNode node = new HuffmanNode();
        node.IsLeaf = false;
        int onesCount = 0;
        int zerosCount = 0;

        for (int i = 0; i < count; i++) {
            SymbolCode entry = entries[i];
            if (entry.Code.Length == depth && entry.Code.Code == prefix) {
                node.IsLeaf = true;
                node.Symbol = entry.Symbol;
                continue;
            }
            // Parsed as (Code >> (Length - depth - 1)) & 1, which is the next bit of this code on
            // the way down.
            if ((entry.Code.Code >> entry.Code.Length - depth - 1 & 1) != 0) {
                ones[onesCount++] = entry;
            } else {
                zeros[zerosCount++] = entry;
            }
        }

        if (!node.IsLeaf) {
            if (zerosCount > 0) {
                node.Zero = BuildNode(zeros, zerosCount, prefix << 1, depth + 1);
            }
            if (onesCount > 0) {
                node.One = BuildNode(ones, onesCount, prefix << 1 | 1, depth + 1);
            }
        }
        return node;
    }

    /// <summary>
    /// Gets the base length and extra bits of a length symbol
    /// </summary>
    internal static void GetLengthSymbolInfo(int symbol, out int baseLength, out int extraBits) {
        // symbol must be in 257..285.
        baseLength = LengthBase[symbol - 257];
        extraBits = LengthExtraBits[symbol - 257];
    }

    /// <summary>
    /// Gets the symbol, extra value and extra bits for a match length
    /// </summary>
    internal static void GetLengthSymbol(int length, out int symbol, out int extraValue, out int extraBits) {
        // If the length is not found, the complement of the insertion point minus one gives the
        // largest base not above it. Example: 12 gives index 8 (base 11), so symbol 265, extra
        // value 1, 1 extra bit. A length of 258 matches exactly and gives symbol 285.
        int index = Array.BinarySearch<int>(LengthBase, length);
        if (index < 0) {
            index = ~index - 1;
        }
        symbol = index + 257;
        extraValue = length - LengthBase[index];
        extraBits = LengthExtraBits[index];
    }

    /// <summary>
    /// Gets the symbol, extra value and extra bits for a match distance
    /// </summary>
    internal static void GetDistanceSymbol(int distance, out int symbol, out int extraValue, out int extraBits) {
        // Same floor search as for lengths. Example: distance 100 gives index 13 (base 97), extra
        // value 3, 5 extra bits.
        int index = Array.BinarySearch<int>(DistanceBase, distance);
        if (index < 0) {
            index = ~index - 1;
        }
        symbol = index;
        extraValue = distance - DistanceBase[index];
        extraBits = DistanceExtraBits[index];
    }

    /// <summary>
    /// Computes code lengths limited to the given number of bits
    /// </summary>
    internal static int[] GetCodeLengths(int[] frequencies, int maxBits) {
        return CodeLengthBuilder.Build(frequencies, maxBits);
    }

    /// <summary>
    /// Computes code lengths limited to 15 bits
    /// </summary>
    internal static int[] GetCodeLengths(int[] frequencies) {
        return CodeLengthBuilder.Build(frequencies, 15);
    }

    /// <summary>
    /// Gets the number of extra bits of a code length symbol
    /// </summary>
    internal static int GetCodeLengthExtraBits(int symbol) {
        // Repeat codes: 16 repeats the previous length 3..6 times, 17 writes 3..10 zeros, and 18
        // writes 11..138 zeros.
        switch (symbol) {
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
    /// Run-length encodes a sequence of code lengths
    /// </summary>
    internal static int[] EncodeCodeLengths(int[] lengths, int offset, int count) {
        // The output mixes symbols with the extra values that follow 16, 17 and 18. A reader must
        // use GetCodeLengthExtraBits to tell them apart; lengths are at most 15, so they never
        // look like repeat symbols.
        IntList output = new IntList();
        int position = 0;
        while (position < count) {
            if (lengths[offset + position] == 0) {
                int run = 0;
                do {
                    run++;
                } while (position + run < count && run < 138 && lengths[offset + position + run] == 0);

                // One or two zeros are cheaper written as plain zeros than as a repeat code.
                if (run < 3) {
                    if (run >= 1) {
                        output.Add(0);
                    }
                    if (run >= 2) {
                        output.Add(0);
                    }
                } else if (run < 11) {
                    output.Add(17);
                    output.Add(run - 3);
                } else {
                    output.Add(18);
                    output.Add(run - 11);
                }
                position += run;
            } else {
                // The value is always written once first, because 16 can only repeat a length that
                // came before it.
                int value = lengths[offset + position++];
                output.Add(value);
                int repeat = 0;
                while (position + repeat < count && repeat < 6 && lengths[offset + position + repeat] == value) {
                    repeat++;
                }
                // Fewer than three repeats are left in place and written one by one on later
                // passes. Runs longer than six start a new round with the value written again.
                if (repeat >= 3) {
                    output.Add(16);
                    output.Add(repeat - 3);
                    position += repeat;
                }
            }
        }
        return output.ToArray();
    }

    private sealed class CodeLengthBuilder {
        internal static int[] Build(int[] frequencies, int maxBits) {
            // order is sorted together with the frequencies, so it maps each sorted slot back to
            // its original symbol index.
            int[] order = new int[frequencies.Length];
            int[] sorted = new int[frequencies.Length];
            for (int i = 0; i < order.Length; i++) {
                order[i] = i;
            }
            Array.Copy(frequencies, sorted, frequencies.Length);
            Array.Sort<int, int>(sorted, order);

            int first = 0;
            while (first < sorted.Length && sorted[first] == 0) {
                first++;
            }

            int[] used = new int[sorted.Length - first];
            Array.Copy(sorted, first, used, 0, used.Length);

            int[] lengths;
            if (used.Length == 0) {
                lengths = new int[0];
            } else if (used.Length == 1) {
                // A single used symbol still gets a 1-bit code, because Deflate cannot encode a
                // zero-length code.
                lengths = new int[] { 1 };
            } else {
                lengths = PackageMerge(used, maxBits);
            }

            int[] result = new int[frequencies.Length];
            for (int i = 0; i < lengths.Length; i++) {
                result[order[i + first]] = lengths[i];
            }
            return result;
        }

        /// <summary>
        /// Package-merge over ascending weights; it needs 2^maxBits &gt;= weights.Length. Each
        /// level merges paired packages from the level below with the original weights.
        /// </summary>
        private static int[] PackageMerge(int[] weights, int maxBits) {
            int symbolCount = weights.Length;
            int[][] levels = new int[maxBits][];
            levels[0] = weights;

            int[] packages = new int[weights.Length / 2];
            for (int i = 0; i < packages.Length; i++) {
                packages[i] = weights[i * 2] + weights[i * 2 + 1];
            }

            for (int level = 1; level < maxBits; level++) {
                int[] merged = Merge(packages, weights);
                levels[level] = merged;
                packages = new int[merged.Length / 2];
                for (int i = 0; i < packages.Length; i++) {
                    packages[i] = merged[i * 2] + merged[i * 2 + 1];
                }
            }

            int[] lengths = new int[symbolCount];
            // The top level selects 2n-2 items for n symbols. Each level below is reached through
            // the packages picked above it.
            int active = symbolCount - 1;
            for (int level = maxBits - 1; level >= 0; level--) {
                int[] row = levels[level];
                int packagesUsed = 0;
                int symbol = 0;
                for (int i = 0; i < active * 2; i++) {
                    // A weight taken at a level adds one bit to that symbol's length. Symbols are
                    // matched in ascending order against the row, and all other entries count as
                    // packages.
                    if (symbol < weights.Length && weights[symbol] == row[i]) {
                        lengths[symbol]++;
                        symbol++;
                    } else {
                        packagesUsed++;
                    }
                }
                active = packagesUsed;
            }
            return lengths;
        }

        private static int[] Merge(int[] first, int[] second) {
            int[] result = new int[first.Length + second.Length];
            int i = 0;
            int j = 0;
            int k = 0;
            while (i < first.Length && j < second.Length) {
                // On a tie the plain weight comes first; the backtrack above depends on this to
                // recognise symbols.
                if (first[i] < second[j]) {
                    result[k++] = first[i++];
                } else {
                    result[k++] = second[j++];
                }
            }
            while (i < first.Length) {
                result[k++] = first[i++];
            }
            while (j < second.Length) {
                result[k++] = second[j++];
            }
            return result;
        }
    }

    private struct SymbolCode {
        internal HuffmanCode Code;
        internal ushort Symbol;
    }
}

/// <summary>
/// Growable list of integers
/// </summary>
internal class IntList {
    private int[] items;
    private int count;

    public int Count {
        get {
            return count;
        }
    }

    public int this[int index] {
        get {
            return items[index];
        }
    }

    public IntList() {
        items = new int[16];
    }

    /// <summary>
    /// Capacity starts at 16 and doubles when full. The return value is the index of the added
    /// item.
    /// </summary>
    public int Add(int value) {
        if (count == items.Length) {
            int[] grown = new int[count * 2];
            Array.Copy(items, 0, grown, 0, count);
            items = grown;
        }
        items[count] = value;
        int index = count;
        count = index + 1;
        return index;
    }

    public int[] ToArray() {
        int[] result = new int[count];
        Array.Copy(items, 0, result, 0, count);
        return result;
    }
}

/// <summary>
/// Node of a Huffman decoding tree
/// </summary>
internal sealed class HuffmanNode {
    internal bool IsLeaf;
    internal ushort Symbol;
    internal HuffmanNode Zero;
    internal HuffmanNode One;
}

/// <summary>
/// Literal/length and distance decoding trees
/// </summary>
internal sealed class HuffmanTrees {
    internal HuffmanNode Literal;
    internal HuffmanNode Distance;
}
