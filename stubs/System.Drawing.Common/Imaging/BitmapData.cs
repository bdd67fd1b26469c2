/*
 * Stand-in for the System.Drawing.Common package, kept to what this project calls.
 * The real package is Windows-only since .NET 7, and 6.0 on libgdiplus cannot lock
 * a 16-bit RGB565 bitmap; this one keeps pixels in managed memory and encodes PNG.
 */

namespace System.Drawing.Imaging;

/// <summary>A locked rectangle of a bitmap, held in unmanaged memory until UnlockBits.</summary>
public sealed class BitmapData
{
	public int Width { get; set; }
	public int Height { get; set; }
	public int Stride { get; set; }
	public PixelFormat PixelFormat { get; set; }
	public IntPtr Scan0 { get; set; }

	internal Rectangle Rect;
	internal ImageLockMode Mode;
}
