using System;
using System.IO;

internal sealed class ResourceStreamDecoder
{
	internal static Stream Decode(Stream stream)
	{
		if (stream == null)
		{
			throw new InvalidOperationException("babel e2");
		}
		return rjqfa.fockq(stream);
	}
}
