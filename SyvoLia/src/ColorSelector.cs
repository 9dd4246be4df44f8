using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SyvoLia
{
	/// <summary>
	/// The box of crayons: each letter and digit key picks one of them.
	/// </summary>
	public class ColorSelector
	{
		public static readonly ColorSelector Instance = new ColorSelector();

		private const int CursorSize = 32;
		private const int CursorTip = 10;
		private readonly Color[] _palette = new Color[]
		{
			Color.Red, Color.Orange, Color.Gold, Color.Green, Color.DodgerBlue, Color.Purple, Color.SaddleBrown, Color.Black
		};
		private Color _current;

		private ColorSelector()
		{
			_current = _palette[0];
		}

		public Color GetColor()
		{
			return _current;
		}

		/// <summary>
		/// The colour of a letter or digit key; any other key keeps the current colour.
		/// </summary>
		public Color GetColor(KeyEventArgs e)
		{
			bool letter = e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z;
			bool digit = e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9;
			if (letter || digit)
				return _palette[(int)e.KeyCode % _palette.Length];
			return _current;
		}

		public void SetCurrentCursor(KeyEventArgs e)
		{
			_current = GetColor(e);
		}

		/// <summary>
		/// A round crayon tip in the current colour, centred in the cursor.
		/// </summary>
		public Cursor GetCursor(bool drawing_now)
		{
			Bitmap bmp = new Bitmap(CursorSize, CursorSize);
			using (Graphics g = Graphics.FromImage(bmp))
			using (Brush brush = new SolidBrush(_current))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				g.FillEllipse(brush, (CursorSize - CursorTip) / 2, (CursorSize - CursorTip) / 2, CursorTip, CursorTip);
			}
			return new Cursor(bmp.GetHicon());
		}
	}
}
