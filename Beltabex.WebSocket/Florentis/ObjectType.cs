/*
 * Kinds of object passed to AddObject. Implicit values run from 0 (ObjectText) to 10
 * (ObjectRadioButton).
 */
namespace Florentis
{
	[global::System.Runtime.InteropServices.TypeIdentifier("19A2C3E4-BCB2-4792-8B58-50D133F3A536", "Florentis.ObjectType")]
	public enum ObjectType
	{
		ObjectText,
		ObjectButton,
		ObjectCheckbox,
		ObjectSignature,
		ObjectInput,
		ObjectInputEcho,
		ObjectHash,
		ObjectImage,
		ObjectDisplayAtShutdown,
		ObjectInking,
		ObjectRadioButton
	}
}
