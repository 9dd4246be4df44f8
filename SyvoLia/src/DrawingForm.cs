/*
 * Runs a borderless window where mouse strokes are painted in the current pen color onto a
 * paper-sheet bitmap and onto the screen at the same time. A stroke flows from OnMouseDown, which
 * seeds pointsQueue and draws a dot, through OnMouseMove, which queues points, drops near
 * duplicates and draws each group of four as one Bézier segment, to OnMouseUp, which draws an end
 * dot and clears the queue. Key presses switch the pen color, call the main form for a new page,
 * or close the window, and the Alt+P hotkey prints the sheet in landscape. The constructor sizes
 * the controls, prepares the sheet and builds the cached corner-unfold frames that a timer later
 * plays back. OnClosing detaches handlers, releases the hotkey and sounds, and closes the main
 * form unless CloseOnNewPage is set.
 */
using SyvoLia.Animator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Diagnostics;
using SyvoLia.Properties;
using System.Drawing.Printing;

namespace SyvoLia
{
	public delegate void drawing_cmd_handler(LocalizedControl cmd);
	public delegate void translated_cmd_handler(LocalizedControl cmd);
	public delegate void color_changed_cmd_handler(LocalizedControl cmd);

	/// <summary>
	/// ICustomTranslatedUI is met by OnTranslated, which restyles the three buttons per language,
	/// and IMessageFilter by PreFilterMessage, which swallows Print Screen key messages.
	/// </summary>
	public class DrawingForm : Form, ICustomTranslatedUI, IMessageFilter
	{
		public const int DrawingPanelStartX = 16;
		public const int DrawingPanelStartY = 13;
		/// <summary>
		/// Number of frames in mUnfoldCached; the timer increments before drawing, so it shows
		/// frames 1 to 13 and stops on reaching 14, leaving frame 0 undrawn.
		/// </summary>
		private const int UnfoldSteps = 14;
		/// <summary>
		/// Size of the folded corner in pixels of the PaperSheetUnfold resource; BuildUnfoldCache
		/// scales it by the sheet-to-resource ratio, so a sheet the same size as the resource gets
		/// a 210 by 181 corner.
		/// </summary>
		private const int FoldWidth = 210;
		private const int FoldHeight = 181;
		/// <summary>
		/// Inset of the paper inside the panel; PrepareSheet and BuildUnfoldCache subtract twice
		/// these values (30 and 26) from the form size.
		/// </summary>
		private const int DrawingPanelPaddingX = 15;
		private const int DrawingPanelPaddingY = 13;
		private int shadowWidth = 100;
		private int shadowHeight = 100;
		private Point LocationToShow = new Point(1300, 1600);
		private Timer HidingTimer = new Timer();
		private Timer TimerShowing = new Timer();
		private Cursor _PreviousCursor = Cursors.Default;
		/// <summary>
		/// Stroke points not yet drawn; after each drawn segment only the last point stays, so the
		/// next segment starts where the previous one ended.
		/// </summary>
		private List<PointF> pointsQueue = new List<PointF>();
		/// <summary>
		/// Current pen color; DrawingForm_KeyDown compares it with the color mapped from a key and
		/// rebuilds the cursor only on a change.
		/// </summary>
		private System.Drawing.Color _drawing_color = ColorSelector.Instance.GetColor();
		private Timer enableKeyboard = new Timer();
		/// <summary>
		/// Set by the public constructor and reset to null in OnClosing.
		/// </summary>
		public static DrawingForm CurrentDrawingForm = null;
		private IContainer components;
		private TransparentPictureBox mDrawingPanel;
		private Bitmap[] mUnfoldCached = new Bitmap[UnfoldSteps];
		private Timer mUnfoldTimer = new Timer();
		/// <summary>
		/// True until StartUnfold runs; CleanAndShowAgain sets it back so the next sheet unfolds
		/// again.
		/// </summary>
		private bool isFolded = true;
		/// <summary>
		/// Timestamp of the latest ShowAnimation call, read by its delayed callback to decide
		/// whether to start the unfold.
		/// </summary>
		private DateTime mNewPageChangeTime = DateTime.Now;

		private Button _ButtonEsc;
		private Button _ButtonPrint;
		private Button _ButtonClose;
		private PictureBox _Logo;
		#region Field Members

		/// <summary>
		/// Earlier path that UpdateDrawingPanel prepends to each new segment; OnMouseUp resets it
		/// to null.
		/// </summary>
		private GraphicsPath _path;
		/// <summary>
		/// Set while the pen color and cursor are being swapped, so OnMouseMove ignores moves
		/// during the swap.
		/// </summary>
		private bool weAreMoving;
		/// <summary>
		/// True between mouse down and mouse up; OnMouseMove queues points only while it is set.
		/// </summary>
		private bool shouldPaint;
		private Timer tmOpacity;
		/// <summary>
		/// Set on mouse down so the first segment drawn by UpdateDrawingPanel starts with a dot at
		/// the first queued point.
		/// </summary>
		private bool _start_curve;
		private MainForm parentForm;

		private System.Media.SoundPlayer PenMovesSound;
		private System.Media.SoundPlayer PageMovesSound;

		private bool bInitializedCursor;
		/// <summary>
		/// Last point drawn; OnMouseUp puts the closing dot here.
		/// </summary>
		private PointF _last_point;

		#endregion //Field Members

		/// <summary>
		/// When true, closing this form leaves the main form open.
		/// </summary>
		private bool mCloseOnNewPage;

		/// <summary>
		/// Current frame index of the unfold animation, advanced by mUnfoldTimer_Tick.
		/// </summary>
		private int mCurrentUnfoldStep;
		/// <summary>
		/// Placement and size of the folded corner inside the sheet, computed by BuildUnfoldCache:
		/// the corner sits at the sheet's bottom-left.
		/// </summary>
		private int mCornerPosX;
		private int mCornerPosY;
		private int mCornerWidth;
		private int mCornerHeight;

		private DrawingForm()
		{
		}

		/// <summary>
		/// Stops itself first so the subscription happens once per Start; since the constructor
		/// already subscribes DrawingForm_KeyDown, each added subscription makes a key press run
		/// the handler one more time.
		/// </summary>
		private void enableKeyboard_Tick(object sender, EventArgs e)
		{
			enableKeyboard.Stop();
			KeyDown += DrawingForm_KeyDown;
		}
		/// <summary>
		/// Feeds a key through the same handler as a real press; key may carry modifier flags such
		/// as Keys.Alt, which the handler reads through e.Alt.
		/// </summary>
		public void SendKeyDown(Keys key)
		{
			Trace.WriteLine("CALL DIRECT SEND" + key.ToString());
			DrawingForm_KeyDown(this, new KeyEventArgs(key));
		}
		/// <summary>
		/// Escape asks the main form for a new page and plays the page sound, Alt+4 closes this
		/// form, and any other key is mapped to a color by ColorSelector, which changes the pen and
		/// cursor only when the color differs.
		/// </summary>
		private void DrawingForm_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				parentForm.OnEsc();
				PageMovesSound.Play();

				e.Handled = true;
				return;
			}
			else if (e.KeyCode == Keys.D4 && e.Alt)
			{
				Trace.WriteLine("Exit from Drawing Form");
				e.Handled = true;
				this.Close();
				return;
			}
			else
			{
				System.Drawing.Color col = ColorSelector.Instance.GetColor(e);		

				if (!_drawing_color.Equals(col))
				{
					// weAreMoving brackets the swap so mouse moves in between are not drawn. The
					// flag passed to ReinitCursor matches what the mouse handlers pass: true while
					// the button is up, false while drawing.
					ColorSelector.Instance.SetCurrentCursor(e);
					weAreMoving = true;
					_drawing_color = col;
					ReinitCursor(!shouldPaint);
					weAreMoving = false;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this._ButtonClose = new System.Windows.Forms.Button();
            this._ButtonPrint = new System.Windows.Forms.Button();
            this._ButtonEsc = new System.Windows.Forms.Button();
            this.mDrawingPanel = new SyvoLia.TransparentPictureBox();
            this._Logo = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this._Logo)).BeginInit();
            this.SuspendLayout();
            // 
            // _ButtonClose
            // 
            this._ButtonClose.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(157)))), ((int)(((byte)(103)))), ((int)(((byte)(66)))));
            this._ButtonClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this._ButtonClose.Cursor = System.Windows.Forms.Cursors.Default;
            this._ButtonClose.Enabled = false;
            this._ButtonClose.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this._ButtonClose.FlatAppearance.BorderSize = 0;
            this._ButtonClose.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this._ButtonClose.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this._ButtonClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this._ButtonClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._ButtonClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._ButtonClose.ForeColor = System.Drawing.Color.Transparent;
            this._ButtonClose.Location = new System.Drawing.Point(303, 12);
            this._ButtonClose.Name = "_ButtonClose";
            this._ButtonClose.Size = new System.Drawing.Size(112, 50);
            this._ButtonClose.TabIndex = 8;
            this._ButtonClose.UseVisualStyleBackColor = false;
            // 
            // _ButtonPrint
            // 
            this._ButtonPrint.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(157)))), ((int)(((byte)(103)))), ((int)(((byte)(66)))));
            this._ButtonPrint.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this._ButtonPrint.Cursor = System.Windows.Forms.Cursors.Default;
            this._ButtonPrint.Enabled = false;
            this._ButtonPrint.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(157)))), ((int)(((byte)(103)))), ((int)(((byte)(66)))));
            this._ButtonPrint.FlatAppearance.BorderSize = 0;
            this._ButtonPrint.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this._ButtonPrint.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this._ButtonPrint.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this._ButtonPrint.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._ButtonPrint.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._ButtonPrint.ForeColor = System.Drawing.Color.Transparent;
            this._ButtonPrint.Location = new System.Drawing.Point(173, 12);
            this._ButtonPrint.Name = "_ButtonPrint";
            this._ButtonPrint.Size = new System.Drawing.Size(112, 50);
            this._ButtonPrint.TabIndex = 9;
            this._ButtonPrint.UseVisualStyleBackColor = false;
            // 
            // _ButtonEsc
            // 
            this._ButtonEsc.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(157)))), ((int)(((byte)(103)))), ((int)(((byte)(66)))));
            this._ButtonEsc.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this._ButtonEsc.Cursor = System.Windows.Forms.Cursors.Default;
            this._ButtonEsc.Enabled = false;
            this._ButtonEsc.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(157)))), ((int)(((byte)(103)))), ((int)(((byte)(66)))));
            this._ButtonEsc.FlatAppearance.BorderSize = 0;
            this._ButtonEsc.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this._ButtonEsc.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this._ButtonEsc.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._ButtonEsc.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._ButtonEsc.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this._ButtonEsc.Location = new System.Drawing.Point(12, 12);
            this._ButtonEsc.Name = "_ButtonEsc";
            this._ButtonEsc.Size = new System.Drawing.Size(139, 50);
            this._ButtonEsc.TabIndex = 7;
            this._ButtonEsc.UseVisualStyleBackColor = false;
            // 
            // mDrawingPanel
            // 
            this.mDrawingPanel.Image = global::SyvoLia.Properties.Resources.PaperSheet;
            this.mDrawingPanel.Location = new System.Drawing.Point(94, 68);
            this.mDrawingPanel.Name = "mDrawingPanel";
            this.mDrawingPanel.Size = new System.Drawing.Size(640, 436);
            this.mDrawingPanel.TabIndex = 0;
            this.mDrawingPanel.TabStop = false;
            // 
            // _Logo
            // 
            this._Logo.BackColor = System.Drawing.Color.Transparent;
            this._Logo.BackgroundImage = global::SyvoLia.Properties.Resources.Logo;
            this._Logo.Location = new System.Drawing.Point(12, 289);
            this._Logo.Name = "_Logo";
            this._Logo.Size = new System.Drawing.Size(118, 101);
            this._Logo.TabIndex = 10;
            this._Logo.TabStop = false;
            // 
            // DrawingForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImage = global::SyvoLia.Properties.Resources.background_2;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(561, 402);
            this.Controls.Add(this._Logo);
            this.Controls.Add(this.mDrawingPanel);
            this.Controls.Add(this._ButtonClose);
            this.Controls.Add(this._ButtonPrint);
            this.Controls.Add(this._ButtonEsc);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "DrawingForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            ((System.ComponentModel.ISupportInitialize)(this._Logo)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion Windows Form Designer generated code

		/// <summary>
		/// Euclidean distance between the two points; for (0,0) and (3,4) it returns 5.
		/// </summary>
		double getLength(PointF p1, PointF p2)
		{
			// vypocet ako dlhe su body
			//http://stackoverflow.com/questions/2558912/how-to-get-length-of-a-line-with-2-point-in-c-sharp
			return Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
		}

		/// <summary>
		/// Overridden without calling base, so the form's Invalidated event is not raised.
		/// </summary>
		protected override void OnInvalidated(InvalidateEventArgs e)
		{
		}

		/// <summary>
		/// Draws the queued points twice with the same path: once on the panel's screen surface for
		/// immediate feedback and once into the panel's Image, so the stroke stays in the bitmap
		/// that is printed. Four pens of widths 2, 4, 7 and 9 with alphas 150, 80, 50 and 10 are
		/// layered to give a dark core with a soft edge. Every GDI+ object made here is disposed
		/// before returning.
		/// </summary>
		private void UpdateDrawingPanel()
		{
			#region GenerateGraphics
			Image canvas = mDrawingPanel.Image;
            
			Graphics drawingGraphics = mDrawingPanel.CreateGraphics();
			Graphics g = Graphics.FromImage(canvas);
            g.PixelOffsetMode = PixelOffsetMode.HighSpeed;
            

			// Marks the start of a stroke; PutPoint paints only on the screen surface, not into
			// the Image.
			if (_start_curve)
			{
				PutPoint(pointsQueue[0]);
				_start_curve = false;
			}

			// Each brush has equal start and end colors, so this Blend leaves the color uniform
			// and the brushes paint as solid fills.
			Blend blend = new Blend();
			blend.Factors = new float[] { .50f, .85f, 1.0f, .85f, .50f, .14f, 0.0f, .14f, .49f };
			blend.Positions = new float[] { 0.0f, (1.0f / 8.0f), (2.0f / 8.0f), (3.0f / 8.0f), (4.0f / 8.0f), (5.0f / 8.0f), (6.0f / 8.0f), (7.0f / 8.0f), 1.0f };


			drawingGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			drawingGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			drawingGraphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

			GraphicsPath gpath = new GraphicsPath();

			// The gradient brushes are defined over this 90 by 90 square and tile across the
			// panel.
			RectangleF rect = new Rectangle(0, 0, 90, 90);

			LinearGradientBrush dalpha70 = null;
			LinearGradientBrush balpha130 = null;
			LinearGradientBrush balpha155 = null;
			LinearGradientBrush balpha180 = null;

			dalpha70 = new LinearGradientBrush(rect, Color.FromArgb(150, _drawing_color), Color.FromArgb(150, _drawing_color), LinearGradientMode.ForwardDiagonal);
			dalpha70.Blend = blend;


			balpha130 = new LinearGradientBrush(rect, Color.FromArgb(80, _drawing_color), Color.FromArgb(80, _drawing_color), LinearGradientMode.ForwardDiagonal);
			balpha130.Blend = blend;


			balpha155 = new LinearGradientBrush(rect, Color.FromArgb(50, _drawing_color), Color.FromArgb(50, _drawing_color), LinearGradientMode.ForwardDiagonal);
			balpha155.Blend = blend;


			balpha180 = new LinearGradientBrush(rect, Color.FromArgb(10, _drawing_color), Color.FromArgb(10, _drawing_color), LinearGradientMode.ForwardDiagonal);
			balpha180.Blend = blend;



			Pen pen70 = new Pen(dalpha70, 2f);
			Pen pen130 = new Pen(balpha130, 4f);
			Pen pen155 = new Pen(balpha155, 7f);
			Pen pen180 = new Pen(balpha180, 9f);

			gpath.FillMode = System.Drawing.Drawing2D.FillMode.Winding;
			// AddBeziers needs 3n+1 points; OnMouseMove calls this only when the queue holds four,
			// which gives one cubic segment. With any other count the exception is swallowed and
			// the path keeps only _path, if any.
			try
			{
				
				if (_path != null)
				{
					gpath.AddPath(_path, false);
				}
				gpath.AddBeziers(pointsQueue.ToArray());
			}
			catch { }

			// Turns the curve into line segments before the four pens stroke it.
			gpath.Flatten();


			drawingGraphics.DrawPath(pen70, gpath);
			drawingGraphics.DrawPath(pen130, gpath);
			drawingGraphics.DrawPath(pen155, gpath);
			drawingGraphics.DrawPath(pen180, gpath);



			g.DrawPath(pen70, gpath);
			g.DrawPath(pen130, gpath);
			g.DrawPath(pen155, gpath);
			g.DrawPath(pen180, gpath);
            

            
			// Remembers the segment's end so OnMouseUp can put the closing dot there.
			_last_point = pointsQueue[pointsQueue.Count - 1];

			pen70.Dispose();
			pen130.Dispose();
			pen155.Dispose();
			pen180.Dispose();
            
			dalpha70.Dispose();
			balpha130.Dispose();
			balpha155.Dispose();
			balpha180.Dispose();
            
			gpath.Dispose();
			drawingGraphics.Dispose();
			g.Dispose();
            
			#endregion
		}

		/// <summary>
		/// Paints a soft round dot at point with four layered pens over two tiny ellipses, on the
		/// panel's screen surface only. Its alphas (50, 30, 20, 10) are lower than those of the
		/// line pens, and gamma correction is on.
		/// </summary>
		private void PutPoint(PointF point)
		{
			#region GenerateGraphics

			Graphics drawingGraphics = mDrawingPanel.CreateGraphics();
            
			Blend blend = new Blend();
			blend.Factors = new float[] { .50f, .85f, 1.0f, .85f, .50f, .14f, 0.0f, .14f, .49f };
			blend.Positions = new float[] { 0.0f, (1.0f / 8.0f), (2.0f / 8.0f), (3.0f / 8.0f), (4.0f / 8.0f), (5.0f / 8.0f), (6.0f / 8.0f), (7.0f / 8.0f), 1.0f };

			RectangleF rect = new Rectangle(0, 0, 90, 90);

			GraphicsPath gpv = new GraphicsPath();
			// The 1 by 1 ellipse starts at point minus one, so its center is half a pixel up and
			// left of point.
			gpv.AddEllipse(new RectangleF(new PointF(point.X - 1f, point.Y - 1f), new SizeF(1f, 1f)));

			GraphicsPath gpath = new GraphicsPath();

			gpath.AddEllipse(new RectangleF(new PointF(point.X - 1f, point.Y - 1f), new SizeF(.5f, .5f)));

			LinearGradientBrush dalpha50 = null;
			LinearGradientBrush dalpha70 = null;
			LinearGradientBrush dalpha100 = null;
			LinearGradientBrush dalpha180 = null;

			dalpha50 = new LinearGradientBrush(rect, Color.FromArgb(50, _drawing_color), Color.FromArgb(50, _drawing_color), LinearGradientMode.ForwardDiagonal);
			dalpha50.Blend = blend;
			dalpha50.GammaCorrection = true;


			dalpha70 = new LinearGradientBrush(rect, Color.FromArgb(30, _drawing_color), Color.FromArgb(30, _drawing_color), LinearGradientMode.ForwardDiagonal);
			dalpha70.Blend = blend;
			dalpha70.GammaCorrection = true;


			dalpha100 = new LinearGradientBrush(rect, Color.FromArgb(20, _drawing_color), Color.FromArgb(20, _drawing_color), LinearGradientMode.ForwardDiagonal);
			dalpha100.Blend = blend;
			dalpha100.GammaCorrection = true;


			dalpha180 = new LinearGradientBrush(rect, Color.FromArgb(10, _drawing_color), Color.FromArgb(10, _drawing_color), LinearGradientMode.ForwardDiagonal);
			dalpha180.Blend = blend;
			dalpha180.GammaCorrection = true;


			gpv.FillMode = System.Drawing.Drawing2D.FillMode.Winding;

			Pen pen50 = new Pen(dalpha50, 1f);
			Pen pen70 = new Pen(dalpha70, 2f);
			Pen pen100 = new Pen(dalpha100, 3f);
			Pen pen180 = new Pen(dalpha180, 4f);

			drawingGraphics.DrawPath(pen50, gpv);
			drawingGraphics.DrawPath(pen70, gpv);
			drawingGraphics.DrawPath(pen100, gpv);
			drawingGraphics.DrawPath(pen180, gpv);


			drawingGraphics.DrawPath(pen50, gpath);
			drawingGraphics.DrawPath(pen70, gpath);
			drawingGraphics.DrawPath(pen100, gpath);
			drawingGraphics.DrawPath(pen180, gpath);

			pen50.Dispose();
			pen70.Dispose();
			pen100.Dispose();
			pen180.Dispose();

			dalpha50.Dispose();
			dalpha70.Dispose();
			dalpha100.Dispose();
			dalpha180.Dispose();

			gpv.Dispose();
			gpath.Dispose();
			drawingGraphics.Dispose();

			#endregion
		}

		/// <summary>
		/// Takes the cursor for the current color and drawing state from ColorSelector, then calls
		/// Cursor.Show after a DelayRun delay of 3000; any exception is traced and not rethrown.
		/// </summary>
		private void ReinitCursor(bool drawing_now)
		{
			try
			{
				this.Cursor = ColorSelector.Instance.GetCursor(drawing_now);

				this.DelayRun(3000, () => { Cursor.Show(); });
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message);
			}
		}

		#region IMessageFilter Members

		bool IMessageFilter.PreFilterMessage(ref Message m)
		{
			// For key messages the low word of WParam holds the virtual-key code. Print Screen is
			// swallowed and the clipboard is emptied, and every other message passes through.
			Keys keyCode = (Keys)((int)m.WParam & 0xffff);
			// The low word of a non-key message can equal the Snapshot code too, so the
			// message-type checks are what limit this to key events.
			if (keyCode == Keys.Snapshot && (m.Msg == WM_KEYDOWN || m.Msg == WM_KEYUP || m.Msg == WM_SYSKEYDOWN || m.Msg == WM_SYSKEYUP))
			{
				Clipboard.Clear();
				return true;
			}
			return false;
		}
		#endregion

		/// <summary>
		/// Id of the most recent hotkey registration; UnregisterHotKey uses this stored value
		/// whatever form it is given.
		/// </summary>
		private static int keyId;
		/// <summary>
		/// Win32 modifier flags for RegisterHotKey and the message id a registered hotkey sends.
		/// </summary>
		public static int MOD_ALT = 0x1;
		public static int MOD_CONTROL = 0x2;
		public static int MOD_SHIFT = 0x4;
		public static int MOD_WIN = 0x8;
		public static int WM_HOTKEY = 0x312;


		/// <summary>
		/// Crops source to the smallest rectangle holding every pixel with non-zero alpha and
		/// returns null if there is none. Each scan starts from the bounds already found: left
		/// column, then top row from xMin, right column from yMin, bottom row within xMin..xMax.
		/// For a 10 by 10 image with opaque pixels at (2,3) and (7,5), the bounds are xMin 2, yMin
		/// 3, xMax 7 and yMax 5, which gives a 6 by 3 result.
		/// </summary>
		private static System.Drawing.Bitmap TrimBitmap(System.Drawing.Bitmap source)
		{
			Rectangle srcRect;

			System.Drawing.Imaging.BitmapData data = null;
			try
			{
				// Locking as 32bpp ARGB gives four bytes per pixel with alpha as the fourth byte,
				// so a pixel's alpha is at y * Stride + 4 * x + 3.
				data = source.LockBits(new System.Drawing.Rectangle(0, 0, source.Width, source.Height),
										 System.Drawing.Imaging.ImageLockMode.ReadOnly,
										 System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				// One copy of all rows, Stride bytes each, lets the scans index a managed array
				// instead of locked memory.
				byte[] buf = new byte[data.Height * data.Stride];
				System.Runtime.InteropServices.Marshal.Copy(data.Scan0, buf, 0, buf.Length);

				int xMin = int.MaxValue,
					xMax = int.MinValue,
					yMin = int.MaxValue,
					yMax = int.MinValue;

				bool foundPixel = false;

				for (int x = 0; x < data.Width; x++)
				{
					bool stop = false;
					for (int y = 0; y < data.Height; y++)
					{
						byte alpha = buf[y * data.Stride + 4 * x + 3];
						if (alpha != 0)
						{
							xMin = x;
							stop = true;
							foundPixel = true;
							break;
						}
					}
					if (stop)
						break;
				}

				if (!foundPixel)
					return null;  // Image is empty...

				for (int y = 0; y < data.Height; y++)
				{
					bool stop = false;
					// Columns left of xMin are known to be empty, so the scan can start at xMin.
					for (int x = xMin; x < data.Width; x++)
					{
						byte alpha = buf[y * data.Stride + 4 * x + 3];
						if (alpha != 0)
						{
							yMin = y;
							stop = true;
							break;
						}
					}
					if (stop)
						break;
				}

				for (int x = data.Width - 1; x >= xMin; x--)
				{
					bool stop = false;
					for (int y = yMin; y < data.Height; y++)
					{
						byte alpha = buf[y * data.Stride + 4 * x + 3];
						if (alpha != 0)
						{
							xMax = x;
							stop = true;
							break;
						}
					}
					if (stop)
						break;
				}

				for (int y = data.Height - 1; y >= yMin; y--)
				{
					bool stop = false;
					for (int x = xMin; x <= xMax; x++)
					{
						byte alpha = buf[y * data.Stride + 4 * x + 3];
						if (alpha != 0)
						{
							yMax = y;
							stop = true;
							break;
						}
					}
					if (stop)
						break;
				}

				// FromLTRB excludes the right and bottom edges, so one is added to keep the last
				// column and row that were found.
				srcRect = Rectangle.FromLTRB(xMin, yMin, xMax + 1, yMax + 1);
			}
			finally
			{
				if (data != null)
					source.UnlockBits(data);
			}

			// Copies the found rectangle into a new bitmap of exactly its size; the lock is
			// already released here.
			System.Drawing.Bitmap dest = new System.Drawing.Bitmap(srcRect.Width, srcRect.Height);
			var destRect = new Rectangle(0, 0, srcRect.Width, srcRect.Height);
			using (var g = Graphics.FromImage(dest))
			{
				g.DrawImage(source, destRect, srcRect, GraphicsUnit.Pixel);
			}
			return dest;
		}

		/// <summary>
		/// Registers Alt+P as a system hotkey for this form; pressing it delivers WM_HOTKEY to
		/// WndProc, which prints the sheet.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			Keys key = Keys.P | Keys.Alt;
			RegisterHotKey(this, key);
		}

		/// <summary>
		/// Turns WinForms modifier flags into Win32 ones and strips them from the key code. For
		/// Keys.P | Keys.Alt the modifier becomes 0x1 and the key code is P.
		/// </summary>
		static public void RegisterHotKey(Form f, Keys key)
		{
			// figure out the modifier
			int modifier = 0x0;
			if ((key & Keys.Alt) == Keys.Alt)
				modifier |= MOD_ALT;
			if ((key & Keys.Control) == Keys.Control)
				modifier |= MOD_CONTROL;
			if ((key & Keys.Shift) == Keys.Shift)
				modifier |= MOD_SHIFT;


			Keys keyCode = key & ~Keys.Alt & ~Keys.Control & ~Keys.Shift;

			// The form's hash code serves as the hotkey id and is stored for UnregisterHotKey.
			keyId = f.GetHashCode();
			WinAPI.RegisterHotKey(f.Handle, keyId, modifier, (int)keyCode);
		}
		/// <summary>
		/// Exceptions from the Win32 call are swallowed, so closing carries on.
		/// </summary>
		static public void UnregisterHotKey(Form f)
		{
			try
			{
				WinAPI.UnregisterHotKey(f.Handle, keyId);
			}
			catch (Exception)
			{
			}
		}
		private int iChar;
		private const int WM_KEYDOWN = 0x100;
		private const int WM_KEYUP = 0x101;
		private const int WM_SYSKEYDOWN = 0x104;
		private const int WM_SYSKEYUP = 0x105;

		private bool WinKeyPressed;

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// While the left or right Windows key was the last key pressed, the print hotkey is
			// ignored.
			if (m.Msg == WM_KEYDOWN)
			{
				// For WM_KEYDOWN, WParam holds the virtual-key code.
				iChar = m.WParam.ToInt32();
				switch (iChar)
				{
					case (int)Keys.LWin:
					case (int)Keys.RWin:
						WinKeyPressed = true;
						break;
					default:
						WinKeyPressed = false;
						break;
				}
			}

			if (m.Msg == WM_HOTKEY && !WinKeyPressed)
			{
				// Each print uses fresh landscape page settings. The handler is removed before it
				// is added, so it stays attached once however many times printing runs, and print
				// failures are swallowed.
				System.Drawing.Printing.PageSettings p = new System.Drawing.Printing.PageSettings();
				p.Landscape = true;
				printDoc.DefaultPageSettings = p;
				printDoc.PrintPage -= new PrintPageEventHandler(printDoc_PrintPage);
				printDoc.PrintPage += new PrintPageEventHandler(printDoc_PrintPage);
				try
				{
					printDoc.Print();
				}
				catch { }
			}

			// Every message, hotkeys included, still reaches the base window procedure.
			base.WndProc(ref m);
		}

		System.Drawing.Printing.PrintDocument printDoc = new System.Drawing.Printing.PrintDocument();

		/// <summary>
		/// Stretches the whole sheet bitmap over the full page bounds, so the image takes the
		/// page's proportions. HasMorePages is left false, so one page is printed.
		/// </summary>
		void printDoc_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
			try
			{
				e.Graphics.DrawImage(mDrawingPanel.Image, e.PageBounds, new System.Drawing.Rectangle(System.Drawing.Point.Empty, mDrawingPanel.Image.Size), GraphicsUnit.Pixel);
			}
			catch { }
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			return base.ProcessCmdKey(ref msg, keyData);
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			return base.ProcessDialogKey(keyData);
		}

		protected override bool ProcessTabKey(bool forward)
		{
			return false; // disables tabing
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

		}



		/// <summary>
		/// Fades the form in from 0.1 to 0.99 opacity, then after a DelayRun of 4000 unfolds the
		/// corner only if more than four seconds have passed since the latest call. A newer call
		/// resets the timestamp, so a callback from an earlier call sees less elapsed time.
		/// </summary>
		public void ShowAnimation()
		{
			mNewPageChangeTime = DateTime.Now;
			Animator.Animator.FadeInOut(this, 0.1, 0.99, () =>
			{
				this.DelayRun(4000, () =>
				{
					if ((DateTime.Now - mNewPageChangeTime).TotalSeconds > 4)
						StartUnfold();
				});

			});
		}

		public bool CloseOnNewPage
		{
			get { return mCloseOnNewPage; }
			set { mCloseOnNewPage = value; }
		}

		/// <summary>
		/// Resets for a new page in this order: dims the form, swaps in a fresh sheet, moves the
		/// panel back to left 0, shows the buttons, marks the sheet folded so StartUnfold can run
		/// again, and replays the fade.
		/// </summary>
		public void CleanAndShowAgain()
		{
			Opacity = 0.1;

			PrepareSheet();
			mDrawingPanel.Left = 0;
			_ButtonPrint.Visible = _ButtonClose.Visible = _ButtonEsc.Visible = true;
			this.Invalidate();
			isFolded = true;

			ShowAnimation();
		}

		/// <summary>
		/// Hides the buttons; on systems newer than XP the logo is brought in front while the
		/// corner is still folded.
		/// </summary>
		public void PrepareSlideOut()
		{
			_ButtonPrint.Visible = _ButtonClose.Visible = _ButtonEsc.Visible = false;

			if (Animator.Animator.IsHigherWinXP() && isFolded)
			{
				_Logo.BringToFront();
				_Logo.Invalidate();
			}
		}

		/// <summary>
		/// Builds a new panel-sized bitmap with the paper drawn inside the padding, makes pixels of
		/// exactly that RGB transparent, and swaps it into the panel. The old image is disposed
		/// only after the swap.
		/// </summary>
		private void PrepareSheet()
		{
			Bitmap bmp = Resources.PaperSheet;
			Bitmap mask;
			Graphics maskG;

			mask = new Bitmap(mDrawingPanel.Size.Width, mDrawingPanel.Size.Height);

			maskG = Graphics.FromImage(mask);
			maskG.DrawImage(bmp, new Rectangle(DrawingPanelPaddingX, DrawingPanelPaddingY, Width - 30, Height - 26));
			maskG.Dispose();
			bmp.Dispose();

			mask.MakeTransparent(Color.FromArgb(156, 102, 66));

			Image oldSheet = mDrawingPanel.Image;
			mDrawingPanel.Image = mask;
			oldSheet.Dispose();

			if (Animator.Animator.IsHigherWinXP())
			{
				_Logo.SendToBack();
			}
			mDrawingPanel.Invalidate();
		}


		/// <summary>
		/// Tears down in order: clears the static reference, releases the hotkey, detaches the
		/// mouse and key handlers, disposes the panel, timers and sounds, and, unless a new page is
		/// pending, restores a visible default cursor and closes the main form. Base closing and
		/// Dispose run last.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			CurrentDrawingForm = null;

			UnregisterHotKey(this);

			mDrawingPanel.MouseDown -= OnMouseDown;
			mDrawingPanel.MouseUp -= OnMouseUp;
			mDrawingPanel.MouseMove -= OnMouseMove;

			mDrawingPanel.Controls.Clear();

			mDrawingPanel.Dispose();

			KeyDown -= DrawingForm_KeyDown;
			enableKeyboard.Tick -= enableKeyboard_Tick;

			enableKeyboard.Dispose();
			TimerShowing.Dispose();

			PenMovesSound.Dispose();
			PageMovesSound.Dispose();

			if (!mCloseOnNewPage && parentForm != null)
			{
				this.Cursor = Cursors.Default;
				Cursor.Show();
				parentForm.Close();
			}
			base.OnClosing(e);

			base.Dispose();
		}

		/// <summary>
		/// Scales the corner to the sheet and renders the unfold frames. Frames 0 to 12 clip away a
		/// lower-left triangle whose legs are the fraction nw = (14 - i) / 14 of the corner, with
		/// the corner image scaled by nw and aligned to the frame bottom; the last frame is the
		/// plain unfolded corner. At i = 7, nw is 0.5, so the clip runs from (width/2, bottom) to
		/// (0, height/2).
		/// </summary>
		private void BuildUnfoldCache()
		{
			Bitmap bmp = Resources.PaperSheetUnfold;
			int baseWidth = bmp.Width;
			int baseHeight = bmp.Height;

			int width = (Width - 30);
			int height = (Height - 26);

			mCornerWidth = (width * FoldWidth) / baseWidth;
			mCornerHeight = (height * FoldHeight) / baseHeight;

			mCornerPosX = 0;
			mCornerPosY = height - mCornerHeight;

			Bitmap cornerBmp = Resources.PaperSheetCorner;

			for (int i = 0; i < UnfoldSteps - 1; i++)
			{
				Bitmap frame = new Bitmap(mCornerWidth, mCornerHeight);
				Graphics frameG = Graphics.FromImage(frame);

				GraphicsPath clip = new GraphicsPath();
				float nw = (float)(UnfoldSteps - i) / UnfoldSteps;
				clip.AddPolygon(new PointF[]
                {
                    new Point(0, 0),
                    new Point(mCornerWidth, 0),
                    new Point(mCornerWidth, mCornerHeight),
                    new PointF(mCornerWidth * nw, mCornerHeight),
                    new PointF(0, mCornerHeight - mCornerHeight * nw),
                    new Point(0, 0),
                });
				frameG.SetClip(clip);

				// The whole unfolded sheet is drawn shifted by the corner position, so only its
				// corner region lands in the frame.
				frameG.DrawImage(bmp, new Rectangle(-mCornerPosX, -mCornerPosY, width, height));
				frameG.DrawImage(cornerBmp, new RectangleF(0, -(height * nw) + mCornerHeight, width * nw, height * nw));

				frameG.Dispose();

				mUnfoldCached[i] = frame;

			}

			Bitmap lastFrame = new Bitmap(mCornerWidth, mCornerHeight);
			Graphics g = Graphics.FromImage(lastFrame);
			g.DrawImage(bmp, new Rectangle(-mCornerPosX, -mCornerPosY, width, height));
			mUnfoldCached[UnfoldSteps - 1] = lastFrame;

			// The tick handler is subscribed here, so this method must run before StartUnfold.
			mUnfoldTimer.Interval = 50;
			mUnfoldTimer.Tick += mUnfoldTimer_Tick;

		}

		/// <summary>
		/// Draws the next cached frame into the panel's Image at the corner offset by the padding,
		/// and repaints only that rectangle; it stops the timer once the step passes the last
		/// frame.
		/// </summary>
		void mUnfoldTimer_Tick(object sender, EventArgs e)
		{

			mCurrentUnfoldStep++;
			if (mCurrentUnfoldStep < UnfoldSteps)
			{
				Image img = DrawingPanel.Image;
				Graphics g = Graphics.FromImage(img);
				g.DrawImage(mUnfoldCached[mCurrentUnfoldStep], new Point(mCornerPosX + DrawingPanelPaddingX, mCornerPosY + DrawingPanelPaddingY));
				g.Dispose();
				DrawingPanel.Invalidate(new Rectangle(mCornerPosX + DrawingPanelPaddingX, mCornerPosY + DrawingPanelPaddingY, mCornerWidth, mCornerHeight));
			}
			else
				mUnfoldTimer.Stop();
		}
		/// <summary>
		/// The isFolded guard makes each fold unfold once; the timer restarts from step 0.
		/// </summary>
		private void StartUnfold()
		{
			if (isFolded)
			{
				isFolded = false;
				mCurrentUnfoldStep = 0;
				mUnfoldTimer.Start();
			}
		}

		/// <summary>
		/// Scales the background once to the form size; with layout None it is drawn as is on each
		/// paint.
		/// </summary>
		private void InitBackground(Size default_size)
		{
			Bitmap back = Resources.background_2;
			Bitmap resized = new Bitmap(default_size.Width, default_size.Height);
			Graphics g = Graphics.FromImage(resized);
			g.DrawImage(back, new Rectangle(0, 0, default_size.Width, default_size.Height));
			g.Dispose();
			this.BackgroundImage = resized;
			this.BackgroundImageLayout = ImageLayout.None;
		}

		public TransparentPictureBox DrawingPanel
		{
			get
			{
				return mDrawingPanel;
			}
		}

		/// <summary>
		/// Order matters: controls exist only after InitializeComponent, the panel must be sized
		/// before PrepareSheet, and BuildUnfoldCache reads the final form size. Opacity starts at 0
		/// for the fade in ShowAnimation.
		/// </summary>
		public DrawingForm(Point start_point, Size default_size, MainForm frm)
		{
			CurrentDrawingForm = this;

			parentForm = frm;
			InitializeComponent();
			ReinitCursor(false);
			Location = start_point;

			int h = default_size.Height;
			int w = default_size.Width;
			int bound = 0;
			int wdr = w - bound;

			this.Size = default_size;

			this.ClientSize = this.Size;

			mDrawingPanel.Visible = true;

			_ButtonEsc.Location = new Point(bound, 0);
			_ButtonClose.Location = new Point(w - _ButtonClose.Width, 0);
			_ButtonPrint.Location = new Point(w - _ButtonClose.Width - _ButtonPrint.Width, 0);

			mDrawingPanel.MouseDown += OnMouseDown;
			mDrawingPanel.MouseUp += OnMouseUp;
			mDrawingPanel.MouseMove += OnMouseMove;

			this.KeyDown += DrawingForm_KeyDown;
			mDrawingPanel.KeyDown += DrawingForm_KeyDown;

			enableKeyboard.Tick += enableKeyboard_Tick;
			enableKeyboard.Interval = 300;

			_ButtonClose.BringToFront();
			_ButtonEsc.BringToFront();
			_ButtonPrint.BringToFront();
			_Logo.SendToBack();

			PenMovesSound = new System.Media.SoundPlayer(Resources.pen);

			PageMovesSound = new System.Media.SoundPlayer(Resources.page_moves);

			InitBackground(default_size);

			mDrawingPanel.Location = new Point(bound, 0);
			mDrawingPanel.Size = new Size(wdr, h);
			// Limits the pointer to the panel shrunk by 20 on each side; a 1024 by 768 panel at
			// 0,0 gives 20,20 to 1004,748.
			Cursor.Clip = Rectangle.Inflate(new Rectangle(mDrawingPanel.Location, mDrawingPanel.Size), -20, -20);


			PrepareSheet();

			_Logo.Location = new System.Drawing.Point(DrawingPanelPaddingX, h - _Logo.Height - DrawingPanelPaddingY);


			this.Opacity = 0;

			MessageController.Instance.TranslateScreen(this);

			ShowAnimation();

			BuildUnfoldCache();

			// In SendKeys syntax % is Alt, so after a DelayRun of 100 an Alt press is sent when
			// Program.InitKeyhook is set.
			this.DelayRun(100, () =>
			{
				if (Program.InitKeyhook)
				{
					System.Windows.Forms.SendKeys.SendWait("%");
				}
			});


		}

		/// <summary>
		/// Treats Alt, Menu, Tab and the arrows as input keys, so they reach KeyDown instead of
		/// being used for dialog navigation.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			if (keyData == Keys.Alt || keyData == Keys.Menu || keyData == Keys.Tab || keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Right || keyData == Keys.Left)
			{
				return true;
			}
			return base.IsInputKey(keyData);
		}

		/// <summary>
		/// Horizontal offset of the drawing panel within the form; CleanAndShowAgain sets it back
		/// to 0.
		/// </summary>
		public int DrawingPadOffset
		{
			get
			{
				return DrawingPanel.Left;
			}
			set
			{
				DrawingPanel.Left = value;
			}
		}

		/// <summary>
		/// Swaps each button's image and width for the language, then right-aligns Close and puts
		/// Print to its left. For English on a 1024-wide form, Close starts at 871 and Print at
		/// 707. Other languages keep their images but are still re-aligned.
		/// </summary>
		public void OnTranslated(InterfaceLanguage language)
		{
			this.SuspendLayout();

			switch (language)
			{
				case InterfaceLanguage.English:
					_ButtonEsc.BackgroundImage = Resources.newpageen;
					_ButtonEsc.Size = new Size(150, 50);
					_ButtonClose.BackgroundImage = Resources.exiten;
					_ButtonClose.Size = new Size(153, 50);
					_ButtonPrint.BackgroundImage = Resources.printen;
					_ButtonPrint.Size = new Size(164, 50);
					break;
				case InterfaceLanguage.German:
					_ButtonEsc.BackgroundImage = Resources.newpagede;
					_ButtonEsc.Size = new Size(145, 50);
					_ButtonClose.BackgroundImage = Resources.exitde;
					_ButtonClose.Size = new Size(180, 50);
					_ButtonPrint.BackgroundImage = Resources.printde;
					_ButtonPrint.Size = new Size(186, 50);
					break;
				case InterfaceLanguage.Spanish:
					_ButtonEsc.BackgroundImage = Resources.newpagees;
					_ButtonEsc.Size = new Size(167, 50);
					_ButtonClose.BackgroundImage = Resources.closees;
					_ButtonClose.Size = new Size(153, 50);
					_ButtonPrint.BackgroundImage = Resources.printes;
					_ButtonPrint.Size = new Size(186, 50);
					break;
			}
			_ButtonClose.Left = (this.Width - _ButtonClose.Width);
			_ButtonPrint.Left = _ButtonClose.Left - _ButtonPrint.Width;

			this.ResumeLayout();
		}

		#region Methods

		/// <summary>
		/// The queue reaches four points before any segment is drawn. A point under 2 pixels from
		/// its predecessor is dropped, checking pairs from the front, and the method returns, so
		/// the count stays at three until a distinct point arrives. Then the segment is drawn and
		/// only the last point is kept. Application.DoEvents lets pending messages run during fast
		/// moves.
		/// </summary>
		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (shouldPaint && !weAreMoving)
			{

				lock (this)
				{
					pointsQueue.Add(new PointF(e.X, e.Y));					
				}


				if (pointsQueue.Count > 3)
				{

					if (getLength(pointsQueue[1], pointsQueue[0]) < 2)
					{
						pointsQueue.RemoveAt(1);
						return;
					}
					else if (getLength(pointsQueue[2], pointsQueue[1]) < 2)
					{
						pointsQueue.RemoveAt(2);
						return;
					}
					else if (getLength(pointsQueue[3], pointsQueue[2]) < 2)
					{
						pointsQueue.RemoveAt(3);
						return;
					}
					lock(this)
					{
						try
						{
							UpdateDrawingPanel();
						}
						catch { }

						// Keeps the last point as the start of the next segment, so consecutive
						// curves join.
						pointsQueue.RemoveRange(0, pointsQueue.Count - 1);
					}
				}
				Application.DoEvents();
			}
		}

		/// <summary>
		/// Unfolds the corner on the first press if it is still folded, starts the looping pen
		/// sound, seeds the queue with the press point, draws a dot there, and flags the curve
		/// start for UpdateDrawingPanel.
		/// </summary>
		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			shouldPaint = true;

			if (isFolded)
				StartUnfold();


			if (shouldPaint)
			{
				PenMovesSound.PlayLooping();

				pointsQueue.Add(new PointF(e.X, e.Y));
				_last_point = pointsQueue[0];

				PutPoint(pointsQueue[0]);
				_start_curve = true;

				ReinitCursor(false);
			}
		}

		/// <summary>
		/// Ends the stroke: clears the curve-start flag, draws a dot at the last drawn point, drops
		/// _path, switches the cursor back, and empties the queue so the next stroke starts fresh.
		/// Failures while drawing are swallowed.
		/// </summary>
		private void OnMouseUp(object sender, MouseEventArgs e)
		{
			shouldPaint = false;
			if (!shouldPaint)
			{
				_start_curve = false;
				try
				{
					PutPoint(_last_point);
					_path = null;
				}
				catch { }


				ReinitCursor(true);

				pointsQueue.Clear();

				PenMovesSound.Stop();
			}
		}

		#endregion Methods
	}
}
