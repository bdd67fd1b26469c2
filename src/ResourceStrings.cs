using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class ResourceStrings
{
	private sealed class Store
	{
		private static readonly NameDecoder nameDecoder;

		public static readonly Store Instance;

		private Dictionary<int, string> strings;

		static Store()
		{
			nameDecoder = new NameDecoder(DecodeResourceName);
			Instance = new Store();
		}

		private Store()
		{
			Stream input = rjqfa.fockq(Assembly.GetExecutingAssembly().GetManifestResourceStream(nameDecoder.Invoke(0)));
			long length = input.Length;
			BinaryReader binaryReader = new BinaryReader(input);
			strings = new Dictionary<int, string>();
			while (input.Position < length)
			{
				int key = ((int)input.Position + 13) ^ 7264;
				strings.Add(key, binaryReader.ReadString());
			}
		}

		public string Get(int id)
		{
			return strings[id];
		}
	}

	private delegate string NameDecoder(int key);

	public static string GetString(int id)
	{
		return Store.Instance.Get(id);
	}

	public static string DecodeResourceName(int key)
	{
		char[] array = "\u0006\u00036>".ToCharArray();
		for (int i = array.Length - 1; i >= 0; i--)
		{
			array[i] = (char)(array[i] ^ 87 ^ key);
		}
		return new string(array);
	}
}
