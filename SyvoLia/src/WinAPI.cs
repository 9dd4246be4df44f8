/*
 * Declares user32 imports that register and unregister a system-wide hotkey for a window, by id.
 */
using System;
using System.Runtime.InteropServices;

namespace SyvoLia
{
	public static class WinAPI
	{
		[DllImport("user32.dll")]
		public static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);

		[DllImport("user32.dll")]
		public static extern bool UnregisterHotKey(IntPtr hWnd, int id);
	}
}
