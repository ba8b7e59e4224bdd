// Stand-in for the Compact Framework's Microsoft.WindowsCE.Forms assembly, which is not served
// here: a message-only window with a unique handle, and SendMessage that delivers a message
// synchronously to the window that owns the handle.
using System;
using System.Collections.Generic;

namespace Microsoft.WindowsCE.Forms
{
	public class MessageWindow
	{
		private static readonly Dictionary<IntPtr, MessageWindow> windows = new Dictionary<IntPtr, MessageWindow>();
		private static int lastHandle;

		public MessageWindow()
		{
			lock (windows)
			{
				Hwnd = new IntPtr(++lastHandle);
				windows[Hwnd] = this;
			}
		}

		public IntPtr Hwnd { get; private set; }

		public string Text { get; set; }

		protected virtual void WndProc(ref Message m)
		{
		}

		/// <summary>
		/// Calls the WndProc of the window whose handle is m.HWnd; m.Result stays zero when no window has it.
		/// </summary>
		public static void SendMessage(ref Message m)
		{
			MessageWindow target;
			lock (windows)
			{
				windows.TryGetValue(m.HWnd, out target);
			}
			if (target != null)
				target.WndProc(ref m);
		}
	}

	public struct Message
	{
		public IntPtr HWnd { get; set; }
		public int Msg { get; set; }
		public IntPtr WParam { get; set; }
		public IntPtr LParam { get; set; }
		public IntPtr Result { get; set; }

		public static Message Create(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam)
		{
			Message m = new Message();
			m.HWnd = hWnd;
			m.Msg = msg;
			m.WParam = wparam;
			m.LParam = lparam;
			return m;
		}
	}
}
