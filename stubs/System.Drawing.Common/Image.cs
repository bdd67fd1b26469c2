/*
 * Stand-in for the System.Drawing.Common package, kept to what this project calls.
 * The real package is Windows-only since .NET 7, and 6.0 on libgdiplus cannot lock
 * a 16-bit RGB565 bitmap; this one keeps pixels in managed memory and encodes PNG.
 */

using System.Drawing.Imaging;
using System.IO;

namespace System.Drawing;

/// <summary>Base of the image types; the stand-in has only Bitmap.</summary>
public abstract class Image : IDisposable
{
	public abstract int Width { get; }
	public abstract int Height { get; }

	public void Save(Stream stream, ImageFormat format)
	{
		ArgumentNullException.ThrowIfNull(stream);
		ArgumentNullException.ThrowIfNull(format);
		if (format.Guid != ImageFormat.Png.Guid)
		{
			throw new NotSupportedException("This System.Drawing.Common stand-in encodes PNG only, not " + format + ".");
		}
		SavePng(stream);
	}

	private protected abstract void SavePng(Stream stream);

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
	}
}
