// STAND-IN for the person at the signature pad. FLORENTIS_SIGNER tells them what to do, as two
// words: first the confirm screen ("next": tick the box and press Next; "cancel": press Cancel),
// then each capture ("sign" or "cancel"), e.g. "next sign". With the variable unset nobody acts.
using System;

namespace Florentis
{
	internal static class Signer
	{
		public const string VARIABLE = "FLORENTIS_SIGNER";

		public static string ConfirmAction => Word(0);

		public static string CaptureAction => Word(1);

		private static string Word(int index)
		{
			var words = (Environment.GetEnvironmentVariable(VARIABLE) ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
			return words.Length > index ? words[index].ToLowerInvariant() : null;
		}
	}
}
