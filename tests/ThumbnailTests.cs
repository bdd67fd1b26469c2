using System;
using System.Buffers.Binary;
using Xunit;

namespace DraroTec.ManagementEndpoint.Module.HyperV.Tests;

public class ThumbnailTests
{
	private static (int Width, int Height) PngSize(string base64)
	{
		byte[] png = Convert.FromBase64String(base64);
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
		return (BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
	}

	[Fact]
	public void ReturnsABase64PngOfTheRequestedSize()
	{
		TestHost.Write(TestHost.Vm(TestHost.Web, "web", 2));

		var (builder, error) = TestHost.Run("hyperv-getthumbnail", TestHost.HostName, "instancename=" + TestHost.Web, "width=64", "height=48", "token=t1");

		Assert.Null(error);
		object[] row = Assert.Single(builder.Rows);
		Assert.Equal(TestHost.Web, row[0]);
		Assert.Equal((64, 48), PngSize((string)row[1]));
		Assert.Equal("t1", row[2]);
		Assert.Empty(builder.Errors);
	}

	[Fact]
	public void WidthAndHeightDefaultTo240And320()
	{
		TestHost.Write(TestHost.Vm(TestHost.Web, "web", 3));

		var (builder, _) = TestHost.Run("hyperv-getthumbnail", TestHost.HostName, "instancename=" + TestHost.Web);

		Assert.Equal((240, 320), PngSize((string)builder.Rows[0][1]));
	}

	[Fact]
	public void UnknownVmYieldsAnEmptyImageAfterTryingV2ThenV1()
	{
		TestHost.Write(TestHost.Vm(TestHost.Web, "web", 2));

		var (builder, error) = TestHost.Run("hyperv-getthumbnail", TestHost.HostName, "instancename=" + TestHost.Sql);

		Assert.Null(error);
		Assert.Equal("", Assert.Single(builder.Rows)[1]);
		Assert.Equal(2, builder.Errors.Count);
		Assert.Contains("fallback to IMS1", builder.Errors[0]);
	}
}
