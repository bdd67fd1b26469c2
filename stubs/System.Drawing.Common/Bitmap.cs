/*
 * Stand-in for the System.Drawing.Common package, kept to what this project calls.
 * The real package is Windows-only since .NET 7, and 6.0 on libgdiplus cannot lock
 * a 16-bit RGB565 bitmap; this one keeps pixels in managed memory and encodes PNG.
 */

using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using StbImageWriteSharp;

namespace System.Drawing;

/// <summary>An RGB565 bitmap whose pixels live in a managed array.</summary>
public sealed class Bitmap : Image
{
	private const int BytesPerPixel = 2;

	private readonly int width;
	private readonly int height;
	private readonly int stride;
	private readonly PixelFormat pixelFormat;
	private byte[] pixels;
	private BitmapData locked;

	public Bitmap(int width, int height, PixelFormat format)
	{
		if (width <= 0 || height <= 0)
		{
			throw new ArgumentException("Width and height must be positive.");
		}
		if (format != PixelFormat.Format16bppRgb565)
		{
			throw new ArgumentException("This stand-in supports Format16bppRgb565 only.", nameof(format));
		}
		this.width = width;
		this.height = height;
		pixelFormat = format;
		// GDI+ pads each row to a multiple of 4 bytes.
		stride = (width * BytesPerPixel + 3) & ~3;
		pixels = new byte[checked(stride * height)];
	}

	public override int Width => width;
	public override int Height => height;

	public BitmapData LockBits(Rectangle rect, ImageLockMode flags, PixelFormat format)
	{
		ObjectDisposedException.ThrowIf(pixels == null, this);
		if (format != pixelFormat)
		{
			throw new ArgumentException("Pixel format " + format + " differs from the bitmap's " + pixelFormat + ".", nameof(format));
		}
		if (rect.Width <= 0 || rect.Height <= 0 || !new Rectangle(0, 0, width, height).Contains(rect))
		{
			throw new ArgumentException("Rectangle " + rect + " is not inside the bitmap.", nameof(rect));
		}
		if (flags < ImageLockMode.ReadOnly || flags > ImageLockMode.ReadWrite)
		{
			throw new ArgumentException("Lock mode " + flags + " is not supported.", nameof(flags));
		}
		if (locked != null)
		{
			throw new InvalidOperationException("Bitmap region is already locked.");
		}
		int lockedStride = (rect.Width * BytesPerPixel + 3) & ~3;
		var data = new BitmapData
		{
			Width = rect.Width,
			Height = rect.Height,
			Stride = lockedStride,
			PixelFormat = format,
			Scan0 = Marshal.AllocHGlobal(lockedStride * rect.Height),
			Rect = rect,
			Mode = flags,
		};
		bool readable = (flags & ImageLockMode.ReadOnly) != 0;
		// Rows start zeroed, so bytes a writer leaves untouched (row padding included) are deterministic.
		var zeros = new byte[lockedStride];
		for (int y = 0; y < rect.Height; y++)
		{
			IntPtr row = data.Scan0 + y * lockedStride;
			Marshal.Copy(zeros, 0, row, lockedStride);
			if (readable)
			{
				Marshal.Copy(pixels, RowOffset(rect, y), row, rect.Width * BytesPerPixel);
			}
		}
		locked = data;
		return data;
	}

	public void UnlockBits(BitmapData bitmapdata)
	{
		ArgumentNullException.ThrowIfNull(bitmapdata);
		if (bitmapdata != locked)
		{
			throw new ArgumentException("This data was not locked from this bitmap.", nameof(bitmapdata));
		}
		if ((bitmapdata.Mode & ImageLockMode.WriteOnly) != 0)
		{
			for (int y = 0; y < bitmapdata.Rect.Height; y++)
			{
				Marshal.Copy(bitmapdata.Scan0 + y * bitmapdata.Stride, pixels, RowOffset(bitmapdata.Rect, y), bitmapdata.Rect.Width * BytesPerPixel);
			}
		}
		Release();
	}

	private int RowOffset(Rectangle rect, int y) => (rect.Y + y) * stride + rect.X * BytesPerPixel;

	private protected override void SavePng(Stream stream)
	{
		ObjectDisposedException.ThrowIf(pixels == null, this);
		var rgb = new byte[width * height * 3];
		int o = 0;
		for (int y = 0; y < height; y++)
		{
			int row = y * stride;
			for (int x = 0; x < width; x++)
			{
				int p = pixels[row + x * 2] | (pixels[row + x * 2 + 1] << 8);
				int r5 = p >> 11, g6 = (p >> 5) & 0x3F, b5 = p & 0x1F;
				rgb[o++] = (byte)((r5 << 3) | (r5 >> 2));
				rgb[o++] = (byte)((g6 << 2) | (g6 >> 4));
				rgb[o++] = (byte)((b5 << 3) | (b5 >> 2));
			}
		}
		new ImageWriter().WritePng(rgb, width, height, ColorComponents.RedGreenBlue, stream);
	}

	private void Release()
	{
		if (locked != null)
		{
			Marshal.FreeHGlobal(locked.Scan0);
			locked.Scan0 = IntPtr.Zero;
			locked = null;
		}
	}

	protected override void Dispose(bool disposing)
	{
		Release();
		pixels = null;
		base.Dispose(disposing);
	}

	~Bitmap()
	{
		Dispose(false);
	}
}
