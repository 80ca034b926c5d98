/*
 * Declares platform-invoke bindings to user32 and gdi32 for finding windows, reading device
 * contexts and sending messages, plus the standard Windows values of the constants passed to them.
 * The class holds no state, and each call goes straight to the operating system.
 */
using System;
using System.Runtime.InteropServices;

namespace CalvoTia.RTF
{
	/// <summary>
	/// The user32.dll and gdi32.dll functions that Rcn calls, with the Windows values of the
	/// constants it passes to them.
	/// </summary>
	internal class Win32
	{
		internal const int LOGPIXELSX = 88;
		internal const int LOGPIXELSY = 90;
		internal const int GW_CHILD = 5;
		internal const int WM_KEYDOWN = 0x0100;
		internal const int WM_LBUTTONDBLCLK = 0x0203;
		internal const int EM_REPLACESEL = 0x00C2;
		internal const int VK_END = 0x23;

		[DllImport("user32.dll")]
		internal static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("user32.dll")]
		internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("gdi32.dll")]
		internal static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

		[DllImport("user32.dll")]
		internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("user32.dll")]
		internal static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);

		[DllImport("user32.dll")]
		internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// This overload marshals lParam as a string, for messages such as EM_REPLACESEL that take
		/// text there; the IntPtr form serves numeric or handle values.
		/// </summary>
		[DllImport("user32.dll")]
		internal static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, string lParam);
	}
}
