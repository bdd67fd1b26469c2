/*
 * Stand-in for the System.Drawing.Common package, kept to what this project calls.
 * The real package is Windows-only since .NET 7, and 6.0 on libgdiplus cannot lock
 * a 16-bit RGB565 bitmap; this one keeps pixels in managed memory and encodes PNG.
 */

namespace System.Drawing.Imaging;

/// <summary>How LockBits exposes the pixels.</summary>
public enum ImageLockMode
{
	ReadOnly = 1,
	WriteOnly = 2,
	ReadWrite = 3,
	UserInputBuffer = 4,
}
