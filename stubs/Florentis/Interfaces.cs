// STAND-IN: the signature pad SDK's interfaces that the first commit's Florentis files derive from
// or take, with the members the stand-in classes need.
using System.Runtime.InteropServices;

namespace Florentis
{
	[Guid("6A2B5C10-3E7D-4F21-9C0B-1D2E3F405161")]
	[ComImport]
	[TypeIdentifier]
	public interface IWizCtl
	{
	}

	[Guid("6A2B5C10-3E7D-4F21-9C0B-1D2E3F405162")]
	[ComImport]
	[TypeIdentifier]
	public interface IDynamicCapture2
	{
	}

	[Guid("6A2B5C10-3E7D-4F21-9C0B-1D2E3F405163")]
	[ComImport]
	[TypeIdentifier]
	public interface ISigCtl2
	{
		object Licence { get; set; }
		object Signature { get; set; }
	}
}
