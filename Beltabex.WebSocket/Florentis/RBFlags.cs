/*
 * Options for ISigObj4.RenderBitmap. Each value is a distinct single bit, so values can be
 * combined with bitwise OR; for example, RenderOutputBase64 | RenderColor32BPP gives 0x82000.
 */
namespace Florentis
{
	[global::System.Runtime.InteropServices.TypeIdentifier("B0452E4E-DB2A-472D-91EA-9F77C9885A39", "Florentis.RBFlags")]
	public enum RBFlags
	{
		RenderOutputBinary = 0x800,
		RenderOutputFilename = 0x1000,
		RenderOutputPicture = 0x200000,
		RenderOutputBase64 = 0x2000,
		RenderBackgroundTransparent = 0x10000,
		RenderColor1BPP = 0x20000,
		RenderColor24BPP = 0x40000,
		RenderColor32BPP = 0x80000,
		RenderColorAntiAlias = 0x100000,
		RenderEncodeData = 0x400000,
		RenderWatermark = 0x800000,
		RenderClipped = 0x1000000,
		RenderRelative = 0x2000000
	}
}
