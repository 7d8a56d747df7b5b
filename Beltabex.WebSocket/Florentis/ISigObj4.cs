/*
 * Fourth level of the signature object chain. It redeclares SigText, adds a string-keyed ExtraData
 * property and adds bitmap rendering; all strings cross as BSTRs.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Florentis
{
	[Guid("20000093-228C-4784-B8BF-97B3A840E1D0")]
	[ComImport]
	[TypeIdentifier]
	public interface ISigObj4 : ISigObj3
	{
		[DispId(0)]
		new string SigText
		{
			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Other languages see this indexer as the ExtraData property. A key string reads or writes
		/// one associated string value, and both accessors use DispId 12.
		/// </summary>
		[IndexerName("ExtraData")]
		[DispId(12)]
		string this[[In][MarshalAs(UnmanagedType.BStr)] string Key]
		{
			[DispId(12)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(12)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Renders the signature as an image. Flags is a combination of RBFlags bits, the two
		/// colours are passed as unsigned 32-bit values, and the result comes back as a VARIANT
		/// object.
		/// </summary>
		[DispId(27)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object RenderBitmap([In][MarshalAs(UnmanagedType.BStr)] string OutputFilename, [In] int DimensionX, [In] int DimensionY, [In][MarshalAs(UnmanagedType.BStr)] string MimeType, [In] float InkWidth, [In] uint InkColor, [In] uint BackgroundColor, [In] float PaddingX, [In] float PaddingY, [In] RBFlags Flags);
	}
}
