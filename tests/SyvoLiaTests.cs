/*
 * Drives the painter end to end on the UI thread. Each test starts a MainForm and pumps messages
 * until the drawing form has faded in. It then feeds the form keys, mouse handlers and window
 * messages, and checks what lands on the sheet's bitmap, the screen or a print preview. Protected
 * handlers and private members are reached by reflection, so the tests depend on those names.
 * Parallel runs are off because the tests share DrawingForm.CurrentDrawingForm, ColorSelector's
 * single instance and the clipboard.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SyvoLia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class SyvoLiaTests
	{
		private const int WM_KEYUP = 0x101;

		[Fact]
		public void StartShowsTheSheetOverTheWholeScreen()
		{
			using (MainForm main = Start())
			{
				DrawingForm form = DrawingForm.CurrentDrawingForm;
				Rectangle screen = Screen.PrimaryScreen.Bounds;
				Assert.Same(main, form.Owner);
				// Location plus client size must equal the primary screen's bounds, which is the
				// rectangle MainForm passes when it is shown.
				Assert.Equal(screen, new Rectangle(form.Location, form.ClientSize));
				Assert.Equal(0.99, form.Opacity, 2);
				Assert.Equal(screen.Size, form.DrawingPanel.Image.Size);
				Assert.Equal(screen.Size, form.BackgroundImage.Size);
				Assert.True(form.Controls["_Logo"].Visible);
			}
		}

		[Fact]
		public void DraggingOnTheSheetLeavesAStrokeInTheCurrentColour()
		{
			using (MainForm main = Start())
			{
				Stroke(DrawingForm.CurrentDrawingForm, 200);
				// GetColor() with no key returns the crayon picked so far, which is the first
				// palette entry unless an earlier test's key changed the shared selector.
				Assert.Equal(ColorSelector.Instance.GetColor(), Crayon(DrawingForm.CurrentDrawingForm, 200));
			}
		}

		[Fact]
		public void LetterAndDigitKeysPickTheColourTabAndArrowsKeepIt()
		{
			using (MainForm main = Start())
			{
				DrawingForm form = DrawingForm.CurrentDrawingForm;
				// With the palette of eight, A is key code 65 and 65 % 8 = 1, so it gives Orange.
				Color letter = ColorSelector.Instance.GetColor(new KeyEventArgs(Keys.A));
				Keys digit = Keys.D0;
				// Finds the first digit whose crayon differs from A's; D0 is 48, and 48 % 8 = 0
				// gives Red, so the loop stops at once.
				while (ColorSelector.Instance.GetColor(new KeyEventArgs(digit)).Equals(letter))
					digit++;

				form.SendKeyDown(Keys.A);
				form.SendKeyDown(Keys.Tab);
				form.SendKeyDown(Keys.Left);
				Stroke(form, 200);
				form.SendKeyDown(digit);
				form.SendKeyDown(Keys.Down);
				Stroke(form, 300);

				Assert.Equal(letter, Crayon(form, 200));
				Assert.Equal(ColorSelector.Instance.GetColor(new KeyEventArgs(digit)), Crayon(form, 300));
			}
		}

		[Fact]
		public void EscSlidesTheSheetAwayAndBringsItBackClean()
		{
			using (MainForm main = Start())
			{
				DrawingForm form = DrawingForm.CurrentDrawingForm;
				Control print = form.Controls["_ButtonPrint"];
				Stroke(form, 200);

				form.SendKeyDown(Keys.Escape);
				// The print button hides as soon as Escape starts the slide, before any timer tick
				// has moved the sheet.
				Assert.False(print.Visible);
				// First waits for MainForm's timer to push the offset past zero, then for the
				// sheet to come back at zero.
				Pump(() => form.DrawingPadOffset > 0);
				Pump(() => form.DrawingPadOffset == 0);

				Assert.True(print.Visible);
				Assert.Equal(Color.Empty, Crayon(form, 200));

				// A click's dot is drawn on the screen only: once the clean page is painted, it lands
				// where it was clicked, not at the end of the last page's stroke.
				Pump(() => false, 500);
				Mouse(form.DrawingPanel, "OnMouseDown", 400, 400);
				Mouse(form.DrawingPanel, "OnMouseUp", 400, 400);
				Pump(() => false, 100);
				Bitmap screen = new Bitmap(form.ClientSize.Width, form.ClientSize.Height);
				Graphics.FromImage(screen).CopyFromScreen(form.Location, Point.Empty, screen.Size);
				Assert.NotEqual(Color.Empty, Crayon(screen, new[] { 399, 400, 401 }));
				Assert.Equal(Color.Empty, Crayon(screen, new[] { 199, 200, 201 }));
			}
		}

		[Fact]
		public void HotkeyPrintsTheSheetOnALandscapePage()
		{
			using (MainForm main = Start())
			{
				DrawingForm form = DrawingForm.CurrentDrawingForm;
				Stroke(form, 300);
				PreviewPrintController preview = new PreviewPrintController();
				// printDoc is private, so it is fetched by reflection and given a preview
				// controller, which renders pages to images instead of sending them to a printer.
				PrintDocument document = (PrintDocument)typeof(DrawingForm).GetField("printDoc", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
				document.PrintController = preview;
				bool landscape = false;
				document.PrintPage += (sender, e) => landscape = e.PageSettings.Landscape;

				// Hands WM_HOTKEY straight to the form's WndProc, so no hotkey has to be
				// registered with the system.
				object[] hotkey = { Message.Create(form.Handle, DrawingForm.WM_HOTKEY, IntPtr.Zero, IntPtr.Zero) };
				typeof(Form).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, hotkey);

				// Mono draws a landscape page on a portrait image and turns it when it prints.
				Bitmap page = (Bitmap)preview.GetPreviewPageInfo().Single().Image;
				Assert.True(landscape);
				// Scales the stroke's row from the sheet to the page. For example, a 1080-high
				// sheet and a 1100-high page map row 300 to 305, and the five rows around it
				// absorb rounding.
				int row = 300 * page.Height / form.DrawingPanel.Image.Height;
				Assert.Equal(ColorSelector.Instance.GetColor(), Crayon(page, Enumerable.Range(row - 2, 5)));
			}
		}

		[Fact]
		public void AltFourClosesTheDrawingFormAndTheProgram()
		{
			MainForm main = Start();
			DrawingForm form = DrawingForm.CurrentDrawingForm;
			// Starts true, so the assertion also fails if Closing never fires.
			bool disposedWhileClosing = true;
			form.Closing += (sender, e) => disposedWhileClosing = form.IsDisposed;

			form.SendKeyDown(Keys.Alt | Keys.D4);
			Pump(() => main.IsDisposed);

			Assert.False(disposedWhileClosing);
			Assert.True(form.IsDisposed);
			Assert.True(main.IsDisposed);
		}

		[Theory]
		[InlineData("de-DE", 145, 180, 186)]
		[InlineData("es-ES", 167, 153, 186)]
		[InlineData("en-US", 150, 153, 164)]
		public void ButtonsTakeTheLanguagesSizesWithCloseAndPrintFlushRight(string culture, int esc, int close, int print)
		{
			// The culture is switched before Start so the buttons are laid out in it, and finally
			// restores it for later tests.
			CultureInfo before = Thread.CurrentThread.CurrentUICulture;
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
			try
			{
				using (MainForm main = Start())
				{
					DrawingForm form = DrawingForm.CurrentDrawingForm;
					Control closeButton = form.Controls["_ButtonClose"];
					Control printButton = form.Controls["_ButtonPrint"];
					Assert.Equal(esc, form.Controls["_ButtonEsc"].Width);
					Assert.Equal(close, closeButton.Width);
					Assert.Equal(print, printButton.Width);
					Assert.Equal(form.Width, closeButton.Right);
					Assert.Equal(closeButton.Left, printButton.Right);
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentUICulture = before;
			}
		}

		[Fact]
		public void PrintScreenIsSwallowedAndEmptiesTheClipboard()
		{
			using (MainForm main = Start())
			{
				// Application's private message_filters list must hold the drawing form, which
				// MainForm adds when it is shown.
				IList filters = (IList)typeof(Application).GetField("message_filters", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				Assert.Contains(DrawingForm.CurrentDrawingForm, filters.Cast<object>());
				Clipboard.SetText("screenshot");

				// True means a filter consumed the key-up; an ordinary letter must pass through
				// with false.
				Assert.True(Filter(Keys.Snapshot));
				Assert.False(Clipboard.ContainsText());
				Assert.False(Filter(Keys.A));
			}
		}

		/// <summary>
		/// Waits until the drawing form exists, is owned by this MainForm and has nearly faded in.
		/// On timeout it returns anyway, and the test's own checks fail.
		/// </summary>
		private static MainForm Start()
		{
			MainForm main = new MainForm();
			main.Show();
			Pump(() => DrawingForm.CurrentDrawingForm != null && DrawingForm.CurrentDrawingForm.Owner == main
				&& DrawingForm.CurrentDrawingForm.Opacity > 0.98);
			return main;
		}

		/// <summary>
		/// Runs the message loop by hand every 10 ms until done is true or time runs out; with done
		/// always false, it just lets timers run.
		/// </summary>
		private static void Pump(Func<bool> done, int milliseconds = 5000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done() && watch.ElapsedMilliseconds < milliseconds)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// A left-button drag along a row of the sheet, through the panel's own mouse events. The
		/// first press also unfolds the sheet's corner: that runs out before the test goes on.
		/// </summary>
		private static void Stroke(DrawingForm form, int y)
		{
			Mouse(form.DrawingPanel, "OnMouseDown", 200, y);
			for (int x = 200; x <= 600; x += 10)
				Mouse(form.DrawingPanel, "OnMouseMove", x, y);
			Mouse(form.DrawingPanel, "OnMouseUp", 600, y);
			Pump(() => false, 800);
		}

		private static void Mouse(Control control, string handler, int x, int y)
		{
			object[] args = { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) };
			// The On-handlers are protected, so reflection calls them as if the panel had raised
			// the events.
			typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, args);
		}

		private static bool Filter(Keys key)
		{
			// Builds a key-up with the key as wParam and no window; FilterMessage returns whether
			// any registered filter consumed it.
			object[] message = { Message.Create(IntPtr.Zero, WM_KEYUP, (IntPtr)key, IntPtr.Zero) };
			return (bool)typeof(Application).GetMethod("FilterMessage", BindingFlags.Public | BindingFlags.Static).Invoke(null, message);
		}

		private static Color Crayon(DrawingForm form, int y)
		{
			return Crayon((Bitmap)form.DrawingPanel.Image, new[] { y });
		}

		/// <summary>
		/// The crayon whose colour the darkest pixel of the rows was drawn in on white paper, or
		/// Color.Empty where the rows are blank. On white, a stroke darkens each channel in
		/// proportion to 255 less the crayon's, so the closest crayon is the one in that direction.
		/// </summary>
		private static Color Crayon(Bitmap image, System.Collections.Generic.IEnumerable<int> rows)
		{
			Color ink = Color.White;
			foreach (int y in rows)
				for (int x = image.Width / 4; x < image.Width / 2; x++)
				{
					Color pixel = image.GetPixel(x, y);
					if (pixel.R + pixel.G + pixel.B < ink.R + ink.G + ink.B)
						ink = pixel;
				}
			// If even the darkest pixel sums above 720, about 240 per channel, the rows count as
			// blank.
			if (ink.R + ink.G + ink.B > 3 * 240)
				return Color.Empty;

			Keys[] keys = Enumerable.Range((int)Keys.A, 26).Concat(Enumerable.Range((int)Keys.D0, 10)).Select(k => (Keys)k).ToArray();
			return keys.Select(k => ColorSelector.Instance.GetColor(new KeyEventArgs(k))).OrderByDescending(c => Cosine(ink, c)).First();
		}

		private static double Cosine(Color a, Color b)
		{
			// Dot product of the two colours' offsets from white. For example, pale red
			// (255,128,128) and Red (255,0,0) give (0,127,127) and (0,255,255), which point the
			// same way, so the cosine is 1.
			double dot = (255 - a.R) * (255 - b.R) + (255 - a.G) * (255 - b.G) + (255 - a.B) * (255 - b.B);
			return dot / (Darkness(a) * Darkness(b));
		}

		private static double Darkness(Color c)
		{
			return Math.Sqrt((255 - c.R) * (255 - c.R) + (255 - c.G) * (255 - c.G) + (255 - c.B) * (255 - c.B));
		}
	}
}
