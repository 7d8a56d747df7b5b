/*
 * Result codes that a COM signature capture call returns.
 */
namespace Florentis
{
	[global::System.Runtime.InteropServices.TypeIdentifier("A3A5C7D3-0D07-40F6-905F-B0C501538CB6", "Florentis.DynamicCaptureResult")]
	public enum DynamicCaptureResult
	{
		DynCaptOK = 0,
		DynCaptCancel = 1,
		DynCaptPadError = 100,
		DynCaptError = 101,
		DynCaptNotLicensed = 103,
		DynCaptAbort = 200,
		/// <summary>
		/// Declared last but numbered 102, between DynCaptError and DynCaptNotLicensed.
		/// </summary>
		DynCaptIntegrityKeyInvalid = 102
	}
}
