using System;
using System.IO;
using System.Runtime.CompilerServices;

internal sealed class ResourceStreamHelper
{
	internal static Stream OpenDecrypted(Stream stream)
	{
		if (stream == null)
		{
			throw new InvalidOperationException("babel e2");
		}
		return qntmf.amlmo(stream);
	}
}
