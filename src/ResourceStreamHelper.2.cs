using System;
using System.IO;

internal sealed class ResourceStreamHelper
{
	internal static Stream Open(Stream resourceStream)
	{
		// A missing manifest resource arrives as null; failing here gives a clear error before
		// decoding.
		if (resourceStream == null)
		{
			throw new InvalidOperationException("babel e2");
		}
		return ResourceDecoder.Decode(resourceStream);
	}
}
