/*
 * Stand-in for the System.Drawing.Common package, kept to what this project calls.
 * The real package is Windows-only since .NET 7, and 6.0 on libgdiplus cannot lock
 * a 16-bit RGB565 bitmap; this one keeps pixels in managed memory and encodes PNG.
 */

namespace System.Drawing.Imaging;

/// <summary>A file format, told apart by its GDI+ GUID; only PNG is offered.</summary>
public sealed class ImageFormat
{
	private ImageFormat(Guid guid)
	{
		Guid = guid;
	}

	public static ImageFormat Png { get; } = new ImageFormat(new Guid("b96b3caf-0728-11d3-9d7b-0000f81ef32e"));

	public Guid Guid { get; }
}
