using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringTable
{
	public static string Get(int key)
	{
		return StringTable.Table.Instance.Lookup(key);
	}

	public static string DecodeResourceName(int seed)
	{
		// Each char is XORed with 126 and the seed, so seed 0 yields the resource name.
		char[] array = "\u0016:\n\u000E".ToCharArray();
		int num = array.Length;
		while ((num -= 1) >= 0)
		{
			array[num] = (char)(array[num] ^ 126 ^ seed);
		}
		return new string(array);
	}

	private delegate string StringDecoder(int seed);

	private sealed class Table
	{
		static Table()
		{
			Table.resourceNameDecoder = new StringTable.StringDecoder(StringTable.DecodeResourceName);
			Table.Instance = new StringTable.Table();
		}

		/// <summary>
		/// Reads length-prefixed strings until the end of the stream, keying each by its start
		/// offset: key = (offset + 72) ^ 13598, e.g. offset 0 gives 13670.
		/// </summary>
		private Table()
		{
			Stream stream = ResourceDecoder.Decode(Assembly.GetExecutingAssembly().GetManifestResourceStream(Table.resourceNameDecoder(0)));
			long length = stream.Length;
			BinaryReader binaryReader = new BinaryReader(stream);
			this.strings = new Dictionary<int, string>();
			while (stream.Position < length)
			{
				this.strings.Add(unchecked(((int)stream.Position + 72) ^ 13598), binaryReader.ReadString());
			}
		}

		public string Lookup(int key)
		{
			// Throws KeyNotFoundException for a key that is not the start of a string.
			return this.strings[key];
		}

		private static readonly StringTable.StringDecoder resourceNameDecoder;

		public static readonly StringTable.Table Instance;

		private Dictionary<int, string> strings;
	}
}
