/*
 * COM view of a control that builds and shows content on a signature pad. Its properties set the
 * font, pad width and licence. Its methods connect the pad, reset it, add objects, register an
 * event handler and display the content.
 */
using stdole;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Florentis
{
	[Guid("B8DE88A3-43EE-4122-A136-96D8C2B481CF")]
	[ComImport]
	[TypeIdentifier]
	public interface IWizCtl2 : IWizCtl
	{
		/// <summary>
		/// Font is an OLE font object from stdole, passed as a COM interface.
		/// </summary>
		[DispId(-512)]
		IFontDisp Font
		{
			[DispId(-512)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
			[DispId(-512)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
		}

		[DispId(3)]
		short PadWidth
		{
			[DispId(3)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			[DispId(3)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			set;
		}

		[DispId(10)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool PadConnect();

		[DispId(12)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Reset();

		/// <summary>
		/// X, Y, ObjData and Options are VARIANTs, so each can carry a number or a string. Callers
		/// may omit ObjData and Options, in which case Type.Missing is passed.
		/// </summary>
		[DispId(13)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void AddObject([In] ObjectType ObjType, [In][MarshalAs(UnmanagedType.BStr)] string id, [In][MarshalAs(UnmanagedType.Struct)] object X, [In][MarshalAs(UnmanagedType.Struct)] object Y, [In][MarshalAs(UnmanagedType.Struct)][Optional] object ObjData, [In][MarshalAs(UnmanagedType.Struct)][Optional] object Options);

		/// <summary>
		/// Handler is marshalled as IDispatch, so the object must be reachable through that
		/// interface.
		/// </summary>
		[DispId(16)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetEventHandler([In][MarshalAs(UnmanagedType.IDispatch)] object Handler);

		[DispId(17)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Display();

		[DispId(6)]
		object Licence
		{
			[DispId(6)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			[DispId(6)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]
			set;
		}
	}
}
