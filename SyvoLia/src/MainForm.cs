using System;
using System.Drawing;
using System.Windows.Forms;

namespace SyvoLia
{
	/// <summary>
	/// The window the program runs and its taskbar entry. The drawing form is shown over the whole
	/// screen, owned by it.
	/// </summary>
	public class MainForm : Form
	{
		private const int SlideStep = 40;
		private DrawingForm _drawingForm;
		private Timer _slideTimer = new Timer();

		public MainForm()
		{
			Text = "SyvoLia";
			_slideTimer.Interval = 20;
			_slideTimer.Tick += _slideTimer_Tick;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			Rectangle screen = Screen.PrimaryScreen.Bounds;
			_drawingForm = new DrawingForm(screen.Location, screen.Size, this);
			// The drawing form's filter swallows Print Screen.
			Application.AddMessageFilter(_drawingForm);
			_drawingForm.Show(this);
		}

		/// <summary>
		/// Turns to a new page: the sheet slides off the screen, then comes back clean.
		/// </summary>
		public void OnEsc()
		{
			_drawingForm.PrepareSlideOut();
			_slideTimer.Start();
		}

		private void _slideTimer_Tick(object sender, EventArgs e)
		{
			_drawingForm.DrawingPadOffset += SlideStep;
			if (_drawingForm.DrawingPadOffset >= _drawingForm.Width)
			{
				_slideTimer.Stop();
				_drawingForm.CleanAndShowAgain();
			}
		}
	}
}
