/*
 * Stand-in for the System.Drawing.Common package, kept to what this project calls.
 * The real package is Windows-only since .NET 7, and 6.0 on libgdiplus cannot lock
 * a 16-bit RGB565 bitmap; this one keeps pixels in managed memory and encodes PNG.
 */

namespace System.Drawing.Imaging;

/// <summary>Pixel layouts; only the one the stand-in supports, with its documented value.</summary>
public enum PixelFormat
{
	Format16bppRgb565 = 135173,
}
