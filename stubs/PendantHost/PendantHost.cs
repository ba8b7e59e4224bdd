// Stand-in for the pendant host window, which runs only on the pendant. It receives what the
// SDK sends through coredll's SendMessage, records every WM_COPYDATA (command, payload), learns
// the SDK window from CREATE, answers KEYPAD_CALL with the text its operator typed, and sends
// pendant commands to the SDK window.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.WindowsCE.Forms;
using NorbeVel.PP_SDK;
using PP_Controls;

namespace Stubs
{
	public class PendantHost : MessageWindow
	{
		public class CopyData
		{
			public uint Command;
			public byte[] Payload;
		}

		/// <summary>Every WM_COPYDATA received, oldest first.</summary>
		public readonly List<CopyData> Received = new List<CopyData>();

		/// <summary>The SDK window, learnt from CREATE.</summary>
		public IntPtr SdkWindow;

		/// <summary>What the operator types on the keypad that KEYPAD_CALL opens.</summary>
		public string TypedText = "";

		private delegate IntPtr Receiver(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

		private static readonly Receiver receiver = Deliver;

		[DllImport("coredll.dll")]
		private static extern void SetReceiver(Receiver receiver);

		public PendantHost()
		{
			SetReceiver(receiver);
		}

		private static IntPtr Deliver(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam)
		{
			Message m = Message.Create(hwnd, (int)msg, wParam, lParam);
			MessageWindow.SendMessage(ref m);
			return m.Result;
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg != Win32Defs.WM_COPYDATA)
				return;
			PP_Interface.CopyDataStruct data = (PP_Interface.CopyDataStruct)
				Marshal.PtrToStructure(m.LParam, typeof(PP_Interface.CopyDataStruct));
			CopyData copy = new CopyData { Command = data.dwData, Payload = new byte[data.cbData] };
			if (data.cbData > 0)
				Marshal.Copy(data.lpData, copy.Payload, 0, copy.Payload.Length);
			lock (Received)
				Received.Add(copy);

			if (data.dwData == (uint)Win32Defs.UIF2PPCommand.CREATE)
				SdkWindow = Marshal.ReadIntPtr(data.lpData);
			else if (data.dwData == (uint)Win32Defs.UIF2PPCommand.KEYPAD_CALL)
			{
				// status 0 (entered), then the typed text in UTF-16 with its terminator
				byte[] answer = new byte[2 + 2 * (TypedText.Length + 1)];
				Encoding.Unicode.GetBytes(TypedText, 0, TypedText.Length, answer, 2);
				Send(Win32Defs.PP2UIFCommand.STRING_MESSAGE_SEND, answer);
			}
			m.Result = (IntPtr)1;
		}

		/// <summary>
		/// Sends a pendant command with its payload to the SDK window as WM_COPYDATA; returns the
		/// window's result.
		/// </summary>
		public IntPtr Send(Win32Defs.PP2UIFCommand command, byte[] payload)
		{
			PP_Interface.CopyDataStruct data = new PP_Interface.CopyDataStruct();
			data.dwData = (uint)command;
			data.cbData = (uint)payload.Length;
			data.lpData = Marshal.AllocHGlobal(Math.Max(1, payload.Length));
			Marshal.Copy(payload, 0, data.lpData, payload.Length);
			IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(data));
			Marshal.StructureToPtr(data, lParam, false);
			Message m = Message.Create(SdkWindow, Win32Defs.WM_COPYDATA, Hwnd, lParam);
			try
			{
				MessageWindow.SendMessage(ref m);
			}
			finally
			{
				Marshal.FreeHGlobal(lParam);
				Marshal.FreeHGlobal(data.lpData);
			}
			return m.Result;
		}
	}
}
