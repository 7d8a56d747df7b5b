// STAND-IN for the signature pad SDK's capture: SigCtl, DynamicCapture and SigObj. Capture
// answers DynCaptNotLicensed unless a test's own call sets DynamicCapture.Licensed (no licence key
// is accepted), and DynCaptPadError while a wizard holds the pad; then it waits for the signer
// (Signer.cs), who signs or cancels. SigObj holds the strokes drawn and RenderBitmap draws them into
// a real image.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;

namespace Florentis
{
	public class SigCtl : ISigCtl2
	{
		public object Licence { get; set; }

		public object Signature { get; set; }
	}

	public class DynamicCapture : IDynamicCapture3
	{
		/// <summary>Only a test's own call may set it.</summary>
		public static bool Licensed;

		public DynamicCaptureResult Capture(ISigCtl2 SigCtl, object Who, object Why, object What, object Key)
		{
			if (!Licensed)
				return DynamicCaptureResult.DynCaptNotLicensed;
			if (WizCtl.Holder != null)
				return DynamicCaptureResult.DynCaptPadError;

			string action;
			while ((action = Signer.CaptureAction) == null)
				Thread.Sleep(200);
			if (action != "sign")
				return DynamicCaptureResult.DynCaptCancel;

			SigCtl.Signature = new SigObj($"{Who}", $"{Why}");
			return DynamicCaptureResult.DynCaptOK;
		}
	}

	public class SigObj : ISigObj4
	{
		private readonly Dictionary<string, string> _extraData = new Dictionary<string, string>();
		private readonly List<PointF> _stroke = new List<PointF>();

		public SigObj(string who, string why)
		{
			SigText = who + " - " + why;
			// The signer writes the name as a wave, one loop per letter, its height from the letter.
			var name = string.IsNullOrEmpty(who) ? "X" : who;
			for (int i = 0; i < name.Length * 8; i++)
				_stroke.Add(new PointF(i, (float)Math.Sin(i * Math.PI / 4) * (name[i / 8] % 16 + 4)));
		}

		public string SigText { get; set; }

		public string this[string Key]
		{
			get { return _extraData.TryGetValue(Key, out var value) ? value : null; }
			set { _extraData[Key] = value; }
		}

		/// <summary>
		/// Draws the stroke scaled into the image (a negative size is taken as its absolute value)
		/// and returns the encoded bytes when RenderOutputBinary is set, else writes OutputFilename.
		/// </summary>
		public object RenderBitmap(string OutputFilename, int DimensionX, int DimensionY, string MimeType, float InkWidth, uint InkColor, uint BackgroundColor, float PaddingX, float PaddingY, RBFlags Flags)
		{
			int width = Math.Abs(DimensionX), height = Math.Abs(DimensionY);
			float minX = _stroke.Min(p => p.X), maxX = _stroke.Max(p => p.X), minY = _stroke.Min(p => p.Y), maxY = _stroke.Max(p => p.Y);
			float scale = Math.Min((width - 2 * PaddingX) / Math.Max(1, maxX - minX), (height - 2 * PaddingY) / Math.Max(1, maxY - minY));
			var points = _stroke.Select(p => new PointF(PaddingX + (p.X - minX) * scale, PaddingY + (p.Y - minY) * scale)).ToArray();

			using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
			using (var graphics = Graphics.FromImage(bitmap))
			using (var pen = new Pen(ToColor(InkColor), Math.Max(1f, InkWidth * 4)))
			using (var stream = new MemoryStream())
			{
				graphics.Clear(ToColor(BackgroundColor));
				graphics.DrawLines(pen, points);
				var format = ImageCodecInfo.GetImageEncoders().First(e => e.MimeType == MimeType).FormatID;
				bitmap.Save(stream, new ImageFormat(format));
				if ((Flags & RBFlags.RenderOutputBinary) != 0)
					return stream.ToArray();
				File.WriteAllBytes(OutputFilename, stream.ToArray());
				return null;
			}
		}

		private static Color ToColor(uint rgb)
		{
			return Color.FromArgb((int)(rgb >> 16) & 0xFF, (int)(rgb >> 8) & 0xFF, (int)rgb & 0xFF);
		}
	}
}
