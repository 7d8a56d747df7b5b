/*
 * COM view of a signature object that exposes its text as SigText, a string marshalled as a BSTR
 * in both directions. DispId 0 makes SigText the default value, which matches the DefaultMember
 * attribute.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Florentis
{
	[Guid("DCB4391F-BA9B-4753-B673-E281F91B9397")]
	[DefaultMember("SigText")]
	[ComImport]
	[TypeIdentifier]
	public interface ISigObj
	{
		[DispId(0)]
		string SigText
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
	}
}
