// STAND-IN for the signature pad SDK's wizard control and the pad's screen. PadConnect holds the
// pad until PadDisconnect. Display shows the objects added since Reset; the signer (Signer.cs) then
// ticks the checkboxes and presses the button the signer's first word names, through the
// registered WizardCallback.
using stdole;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Florentis
{
	public class WizCtl : IWizCtl2
	{
		private readonly List<KeyValuePair<string, ObjectType>> _objects = new List<KeyValuePair<string, ObjectType>>();
		private WizardCallback _handler;

		public IFontDisp Font { get; set; } = new WizFont();

		public short PadWidth { get; set; } = 800;

		public object Licence { get; set; }

		/// <summary>The wizard that holds the pad, if any: a capture can't use the pad meanwhile.</summary>
		internal static WizCtl Holder;

		public bool PadConnect()
		{
			Holder = this;
			return true;
		}

		public void PadDisconnect()
		{
			if (Holder == this)
				Holder = null;
		}

		public void Reset()
		{
			_objects.Clear();
		}

		public void AddObject(ObjectType ObjType, string id, object X, object Y, object ObjData, object Options)
		{
			_objects.Add(new KeyValuePair<string, ObjectType>(id, ObjType));
		}

		public void SetEventHandler(object Handler)
		{
			_handler = (WizardCallback)Handler;
		}

		public void Display()
		{
			var action = Signer.ConfirmAction;
			var handler = _handler?.EventHandler;
			var button = _objects.FirstOrDefault(o => o.Value == ObjectType.ObjectButton && string.Equals(o.Key, action, StringComparison.OrdinalIgnoreCase)).Key;
			if (handler == null || button == null)
				return;

			var checkboxes = _objects.Where(o => o.Value == ObjectType.ObjectCheckbox).Select(o => o.Key).ToList();
			new Thread(() =>
			{
				foreach (var checkbox in checkboxes)
					handler(this, checkbox, 2);
				handler(this, button, 0);
			}).Start();
		}

		private class WizFont : IFontDisp
		{
			public decimal Size { get; set; }
		}
	}

	public class WizardCallback
	{
		public delegate void Handler(object ctl, object id, object type);

		public Handler EventHandler { get; set; }
	}

	public class ObjectOptions
	{
		private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

		public void SetProperty(string name, object value)
		{
			_properties[name] = value;
		}
	}
}
