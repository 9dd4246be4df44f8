using System;
using System.Windows.Forms;

namespace SyvoLia
{
	static class Program
	{
		/// <summary>
		/// True once a keyboard hook is installed. No part of the program installs one, so it stays false.
		/// </summary>
		public static bool InitKeyhook;

		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
		}
	}
}
