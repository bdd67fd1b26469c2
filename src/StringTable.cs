using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

internal sealed class StringTable
{
	private sealed class Table
	{
		private static readonly ResourceNameDecoder resourceNameDecoder;

		public static readonly Table Instance;

		private Dictionary<int, string> strings;

		static Table()
		{
			resourceNameDecoder = new ResourceNameDecoder(StringTable.DecodeResourceName);
			Instance = new Table();
		}

		private Table()
		{
			Stream stream = qntmf.amlmo(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameDecoder(0)));
			long length = stream.Length;
			BinaryReader binaryReader = new BinaryReader(stream);
			strings = new Dictionary<int, string>();
			while (stream.Position < length)
			{
				strings.Add(((int)stream.Position + 94) ^ 18784, binaryReader.ReadString());
			}
		}

		public string Get(int key)
		{
			return strings[key];
		}
	}

	private delegate string ResourceNameDecoder(int key);

	public static string GetString(int key)
	{
		return Table.Instance.Get(key);
	}

	public static string DecodeResourceName(int key)
	{
		char[] array = "!/\u001d\u001d)".ToCharArray();
		int num = array.Length;
		while ((num -= 1) >= 0)
		{
			array[num] = (char)((uint)array[num] ^ 101u ^ (uint)key);
		}
		return new string(array);
	}
}
