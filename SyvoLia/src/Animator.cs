using System;
using System.Windows.Forms;

namespace SyvoLia.Animator
{
	public static class Animator
	{
		private const int FadeSteps = 20;

		/// <summary>
		/// Steps the form's opacity from one value to the other on a timer, then calls done.
		/// </summary>
		public static void FadeInOut(Form form, double from, double to, Action done)
		{
			Timer timer = new Timer();
			int step = 0;
			timer.Interval = 25;
			timer.Tick += (sender, e) =>
			{
				step++;
				form.Opacity = from + (to - from) * step / FadeSteps;
				if (step == FadeSteps)
				{
					timer.Stop();
					timer.Dispose();
					done();
				}
			};
			timer.Start();
		}

		/// <summary>
		/// Windows Vista and later have major version 6 or more.
		/// </summary>
		public static bool IsHigherWinXP()
		{
			return Environment.OSVersion.Version.Major >= 6;
		}
	}

	public static class ControlExtensions
	{
		/// <summary>
		/// Runs the action once, on the UI thread, after the delay, unless the control is gone by then.
		/// </summary>
		public static void DelayRun(this Control control, int milliseconds, Action action)
		{
			Timer timer = new Timer();
			timer.Interval = milliseconds;
			timer.Tick += (sender, e) =>
			{
				timer.Stop();
				timer.Dispose();
				if (!control.IsDisposed)
					action();
			};
			timer.Start();
		}
	}
}
