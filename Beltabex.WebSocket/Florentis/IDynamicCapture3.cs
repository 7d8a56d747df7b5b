/*
 * COM interface for capturing a signature. Capture takes a signature control and four optional
 * VARIANT arguments, and returns a DynamicCaptureResult code. When a caller omits an optional
 * argument, C# passes Type.Missing in its place.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Florentis
{
	[Guid("048EF18C-9066-4516-BCCA-C7057B73BEDE")]
	[ComImport]
	[TypeIdentifier]
	public interface IDynamicCapture3 : IDynamicCapture2
	{
		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		DynamicCaptureResult Capture([In][MarshalAs(UnmanagedType.Interface)] ISigCtl2 SigCtl, [In][MarshalAs(UnmanagedType.Struct)][Optional] object Who, [In][MarshalAs(UnmanagedType.Struct)][Optional] object Why, [In][MarshalAs(UnmanagedType.Struct)][Optional] object What, [In][MarshalAs(UnmanagedType.Struct)][Optional] object Key);
	}
}
