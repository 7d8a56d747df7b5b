/*
 * Third level of the signature object chain. It again redeclares SigText with new under DispId 0,
 * so the property appears in this interface's own member list.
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
	[Guid("4FCEFD0C-1054-47F0-AF82-4BD571D50A88")]
	[DefaultMember("SigText")]
	[ComImport]
	[TypeIdentifier]
	public interface ISigObj3 : ISigObj2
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
	}
}
