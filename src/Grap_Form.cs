/*
 * Shows a resizable window that plots logged channel values against time: a white plot area with a
 * 12×10 grid, a time ruler below it, and a value scale on the left. Xscal (minutes per division)
 * and Xofs (divisions scrolled from the start) choose which samples appear. Ymax and Ymin set the
 * vertical range. Both are changed from the up-down boxes, the scale combo box, and clicks or
 * drags on the ruler, and the chosen values are written back into myInit. Draw_Grap is called from
 * outside for each new sample; it moves the window forward and repaints, and Draw_Line reads the
 * samples from the DataLogger.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace AlleLix
{
	class Grap_Form : Form
	{
		private InitialFile myInit;
		private DataLogger myLogg;
		/// <summary>
		/// Xscal is minutes per time division and Xofs is the number of divisions the left edge
		/// lies past sample 0. Ymax and Ymin bound the value axis.
		/// </summary>
		public int Xscal;
		public int Xofs;
		public int Ymax;
		public int Ymin;
		/// <summary>
		/// Xlen and Ylen are the plot size in pixels, taken from the form size minus fixed margins
		/// and recomputed on every resize.
		/// </summary>
		private int Xlen;
		private int Ylen;
		/// <summary>
		/// Pointer position saved at mouse-down, so Mouse_Up can compare press and release and
		/// measure a drag.
		/// </summary>
		private int eX;
		private int eY;
		/// <summary>
		/// Hidden label that takes focus after every setting change.
		/// </summary>
		private Label dmyLab;

		/// <summary>
		/// Top-left pixel origin of the plot area; all Set_* layouts are offsets from it.
		/// </summary>
		private static readonly int Xo = 80;
		private static readonly int Yo = 45;

		public WrapPanel myPanel = new WrapPanel();
		public WrapPanel myAxis = new WrapPanel();
		public WrapPanel myTime = new WrapPanel();
		public WrapPanel myTemp = new WrapPanel();
		/// <summary>
		/// Window bounds in minutes, as [left, right]. Update_myTime fills them and Draw_Grap reads
		/// them, so they stay zero until the ruler has painted once.
		/// </summary>
		private float[] TimeTh = new float[2];
		public Button BtnClear = new Button();
		private NumericUpDown YmaxUpDown = new NumericUpDown();
		private NumericUpDown YminUpDown = new NumericUpDown();
		private ComboBox XscalComb = new ComboBox();

		/// <summary>
		/// Choices for minutes per division, each padded to width 4 for the combo box.
		/// </summary>
		private String[] TimeScl = { string.Format("{0,4:d}", 1),
									 string.Format("{0,4:d}", 2),
									 string.Format("{0,4:d}", 3),
									 string.Format("{0,4:d}", 4),
									 string.Format("{0,4:d}", 5),
									 string.Format("{0,4:d}", 10),
									 string.Format("{0,4:d}", 20),
									 string.Format("{0,4:d}", 30),
									 string.Format("{0,4:d}", 60),
									 string.Format("{0,4:d}", 90),
									 string.Format("{0,4:d}", 120),
									 string.Format("{0,4:d}", 150),
									 string.Format("{0,4:d}", 180),
									 string.Format("{0,4:d}", 240),
									 string.Format("{0,4:d}", 300),
									 string.Format("{0,4:d}", 360) };

		// Object Definition ======================================
		public class WrapPanel : Panel
		{
			/// <summary>
			/// The panel is drawn only through its Paint handlers, and DoubleBuffer lets each
			/// repaint render off-screen before showing.
			/// </summary>
			public WrapPanel()
			{
				SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			}
		}

		// Disable the close button
		protected override CreateParams CreateParams
		{
			get
			{
				// The flag is OR-ed in, so the class styles from the base form are kept.
				CreateParams cp = base.CreateParams;
				cp.ClassStyle = cp.ClassStyle | 0x200;
				return cp;
			}
		}

		public Grap_Form(InitialFile myInit, DataLogger myLogg)
		{
			this.myInit = myInit;
			this.myLogg = myLogg;

			//-----------------------------------------
			MaximizeBox = false;
			StartPosition = FormStartPosition.Manual;
			Location = new Point(Lib.Get_Val(myInit.GraphForm_Xpos, 50), Lib.Get_Val(myInit.GraphForm_Ypos, 50));
			Size = new Size(Lib.Get_Val(myInit.GraphForm_WW, 400), Lib.Get_Val(myInit.GraphForm_HH, 400));
			MinimumSize = new Size(200, 200);
			Icon = new Icon("Graph\\EPMon.ico");
			this.Text = "ESMon for LORRIRIA [ " + myInit.Port + "]";
			this.SizeChanged += new EventHandler(DrawGraph_SizeChange);

			// Xscal is not clamped here; selecting the combo item below overwrites it with a
			// clamped value.
			Xscal = Lib.Get_Val(myInit.TimeDiv, 10);
			Xofs = 0;
			Ymax = Lib.Get_MinMaxVal(Lib.Get_Val(myInit.Ymax, 80), 10, 100);
			Ymin = Lib.Get_MinMaxVal(Lib.Get_Val(myInit.Ymin, 0), 0, 10);
			// Xlen and Ylen must be set before the Set_* layout calls below, which size and place
			// controls from them.
			Xlen = this.Width - 120;
			Ylen = this.Height - 170;

			// Panel -------------------------------------
			Set_myPanel();
			myPanel.Paint += new PaintEventHandler(Update_myPanel);
			this.Controls.Add(myPanel);
			//============================================
			// Y Max Comb Box
			Set_YmaxComb();
			YmaxUpDown.Font = new Font("Arial", 9);
			YmaxUpDown.Size = new Size(60, 20);
			YmaxUpDown.Increment = 10;
			YmaxUpDown.Minimum = 10;
			YmaxUpDown.Maximum = 100;
			// Value is assigned before ValueChanged is attached, so the initial setting does not
			// run NumUpDown_ValueChanged.
			int vt = Lib.Get_MinMaxVal(Lib.Get_Val(myInit.Ymax, 100), 10, 100);
			YmaxUpDown.Value = vt;
			YmaxUpDown.ValueChanged += new EventHandler(NumUpDown_ValueChanged);
			YmaxUpDown.Paint += new PaintEventHandler(Update_YmaxComb);
			myPanel.Controls.Add(YmaxUpDown);
			// Y Min Comb Box
			Set_YminComb();
			YminUpDown.Font = new Font("Arial", 9);
			YminUpDown.Size = new Size(60, 20);
			YminUpDown.Increment = 10;
			YminUpDown.Minimum = 0;
			YminUpDown.Maximum = 80;
			vt = Lib.Get_MinMaxVal(Lib.Get_Val(myInit.Ymin, 0), 0, 10);
			YminUpDown.Value = vt;
			YminUpDown.ValueChanged += new EventHandler(NumUpDown_ValueChanged);
			YminUpDown.Paint += new PaintEventHandler(Update_YminComb);
			myPanel.Controls.Add(YminUpDown);
			// Xscal Comb Box
			XscalComb.Font = new Font("Arial", 11);
			XscalComb.Location = new Point(100, 10);
			XscalComb.Size = new Size(55, 30);
			XscalComb.SelectedIndexChanged += new EventHandler(ComboBox_SelectedIndexChanged);
			myPanel.Controls.Add(XscalComb);
			// Finds the list entry equal to the saved TimeDiv; if none matches, index 0 (1 minute)
			// stays selected.
			int vSel = 0;
			int vx;
			for (int i = 0; i < TimeScl.Length; i++)
			{
				XscalComb.Items.Add(TimeScl[i]);
				vx = Lib.Get_Val(myInit.TimeDiv, 10);
				int v = Lib.Get_Val(TimeScl[i], 10);
				if (vx == v) { vSel = i; }
			}
			// Changing SelectedIndex from -1 raises SelectedIndexChanged, which sets Xscal and
			// overwrites myInit.TimeDiv with the selected entry.
			XscalComb.SelectedIndex = vSel;
			Label vLab = new Label();
			vLab.Location = new Point(155, 15);
			vLab.Size = new Size(68, 30);
			vLab.Font = new Font("Arial", 11);
			vLab.Text = "min/DiV";
			myPanel.Controls.Add(vLab);

			// Clear
			Set_BtnClear();
			BtnClear.Size = new Size(50, 20);
			BtnClear.Font = new Font("ＭＳ ゴシック", 10);
			BtnClear.Text = "Clr";
			BtnClear.Paint += new PaintEventHandler(Update_BtnClear);
			myPanel.Controls.Add(BtnClear);


			Set_myAxis();
			myAxis.Paint += new PaintEventHandler(Update_myAxis);
			myPanel.Controls.Add(myAxis);

			Set_myTime();
			myTime.Paint += new PaintEventHandler(Update_myTime);
			myTime.MouseDown += new MouseEventHandler(Mouse_Down);
			myTime.MouseUp += new MouseEventHandler(Mouse_Up);
			myPanel.Controls.Add(myTime);

			Set_myTemp();
			myTemp.Paint += new PaintEventHandler(Update_myTemp);
			myPanel.Controls.Add(myTemp);

			// Placed far outside the client area so it stays invisible but can still hold keyboard
			// focus.
			dmyLab = new Label();
			dmyLab.Location = new Point(5000, 5000);
			this.Controls.Add(dmyLab);
			this.ActiveControl = dmyLab;
		}
		public void Set_PortName()
		{
			this.Text = "ESMon for LORRIRIA [ " + myInit.Port + "]";
		}
		/// <summary>
		/// Saves the new size into myInit and recomputes the plot size; the refreshes raise Paint,
		/// and the handlers re-run the Set_* layouts.
		/// </summary>
		private void DrawGraph_SizeChange(object sender, EventArgs e)
		{
			myInit.GraphForm_WW = this.Width.ToString();
			myInit.GraphForm_HH = this.Height.ToString();
			Xlen = this.Width - 120;
			Ylen = this.Height - 170;
			myPanel.Refresh();
			myAxis.Refresh();
			myTime.Refresh();
			myTemp.Refresh();
		}

		//------------------------------------------
		private void NumUpDown_ValueChanged(object sender, EventArgs e)
		{
			// Focus leaves the up-down box, so keys no longer change it.
			this.ActiveControl = dmyLab;
			if (sender.Equals(YmaxUpDown))
			{
				int vMax = Lib.Get_Val(YmaxUpDown.Value.ToString(), 1200);
				int vMin = Lib.Get_Val(YminUpDown.Value.ToString(), 0);
				// Keeps Ymax above Ymin by pushing Ymin 10 below it. Setting YminUpDown.Value
				// raises this handler again for that control, and that pass sees an ordered pair.
				// Example: Ymax lowered to 10 while Ymin is 10 gives Ymin 0.
				if (vMax <= vMin)
				{
					vMin = vMax - 10;
					YminUpDown.Value = vMin;
				}
				myInit.Ymax = (vMax).ToString();
				myInit.Ymin = (vMin).ToString();
				Ymax = vMax;
				Ymin = vMin;
				myTemp.Refresh();
				myAxis.Refresh();
				return;
			}
			if (sender.Equals(YminUpDown))
			{
				int vMax = Lib.Get_Val(YmaxUpDown.Value.ToString(), 1200);
				int vMin = Lib.Get_Val(YminUpDown.Value.ToString(), 0);
				// Mirror case: raising Ymin to 80 while Ymax is 80 lifts Ymax to 90.
				if (vMin >= vMax)
				{
					vMax = vMin + 10;
					YmaxUpDown.Value = vMax;
				}
				myInit.Ymax = (vMax).ToString();
				myInit.Ymin = (vMin).ToString();
				Ymax = vMax;
				Ymin = vMin;
				myTemp.Refresh();
				myAxis.Refresh();
				return;
			}
		}
		private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.ActiveControl = dmyLab;
			if (sender.Equals(XscalComb))
			{
				// The selected text is the padded list entry; the stored scale is clamped to
				// 1..360.
				int v = Lib.Get_Val(XscalComb.SelectedItem.ToString(), 10);
				myInit.TimeDiv = v.ToString();
				Xscal = Lib.Get_MinMaxVal(Lib.Get_Val(myInit.TimeDiv, 10), 1, 360);

				// After a scale change, the offset is recomputed whenever the newest sample lies
				// outside the new window, so the latest data stays in view.
				int cnt = myLogg.Get_Cnt();
				if (Is_TimeOverScal(cnt))
				{
					Xofs = Calc_TimeOfs(Xscal, 9, cnt);
				}
				else if (Is_TimeUnderScal(cnt))
				{
					Xofs = Calc_TimeOfs(Xscal, 1, cnt);
				}

				myTime.Refresh();
				myAxis.Refresh();
				return;
			}
		}

		//------------------------------------------
		private void Mouse_Down(object sender, MouseEventArgs e)
		{
			// Only records the press; all decisions wait for Mouse_Up.
			eX = e.X;
			eY = e.Y;
		}
		private void Mouse_Up(object sender, MouseEventArgs e)
		{
			if (sender.Equals(myTime))
			{
				// A press and a release both inside the left blue square (drawn in Update_myTime)
				// returns to the start. The right square jumps to the end, and anything else
				// counts as a drag.
				if (Check_Inner(eX, eY, 20, 31, 10, 19) && Check_Inner(e.X, e.Y, 20, 31, 10, 19)) //Btn[0]
				{
					Xofs = 0;
				}
				else if (Check_Inner(eX, eY, Xlen + 12, 31, 10, 19) && Check_Inner(e.X, e.Y, Xlen + 12, 31, 10, 19))   // [1]
				{
					// Jumps only when more than 720 samples exist; otherwise Xofs is left
					// unchanged.
					int cnt = myLogg.Get_Cnt();
					if (cnt > 720)
					{
						Xofs = Calc_TimeOfs(Xscal, 9, cnt);
					}
				}
				else
				{
					// Moves the window by a whole number of dragged divisions.
					Xofs = Calc_TimeOfs(e);
				}
				myTime.Refresh();

				eX = e.X;
				eY = e.Y;
				return;
			}
			if (sender.Equals(myTemp))
			{
				return;
			}
		}
		/// <summary>
		/// Inclusive bounds, so a point exactly on the edge of the ww×hh box counts as inside.
		/// </summary>
		private bool Check_Inner(int ex, int ey, int xx, int yy, int ww, int hh)
		{
			int x1 = xx;
			int x2 = xx + ww;
			int y1 = yy;
			int y2 = yy + hh;
			bool r = false;
			if ((x1 <= ex) && (ex <= x2) && (y1 <= ey) && (ey <= y2)) { r = true; }
			return r;
		}
		//------------------------------------------
		public int Calc_TimeOfs(int scal, int n, int cnt)
		{
			// Offset in whole divisions that leaves n divisions of data before the last sample.
			// Example: scal 10, n 9, cnt 10000 gives x = 3520 and d = 600, so the result is 5. A
			// count that fits returns 0.
			int x = cnt - 72 * scal * n;
			int d = 60 * scal;
			if (x <= 0) { return 0; }
			if (d <= 0) { return Xofs; }
			return (int)((float)x / (float)d);
		}
		public int Calc_TimeOfs(MouseEventArgs e)
		{
			// Dragging right by one division width lowers Xofs by one, showing earlier data, and
			// the result is clamped at 0. Example: Xlen 480 gives dx 40, so a +90 px drag gives
			// idx 2. The int cast truncates toward zero, so drags shorter than a division do
			// nothing.
			float vdx = e.X - eX;
			int vOfs;
			float dx = Xlen / 12.0f;
			int idx = (int)(vdx / dx);
			if (idx != 0)
			{
				vOfs = Xofs - idx;
				if (vOfs < 0) { vOfs = 0; }
			}
			else
			{
				vOfs = Xofs;
			}
			return vOfs;
		}
		/// <summary>
		/// Each division holds Xscal*60 samples. The result is true when the last index reaches the
		/// right edge. Example: Xofs 0 and Xscal 10 give lmax 7200, so 7201 samples returns true.
		/// Fewer than 2 samples never count.
		/// </summary>
		public bool Is_TimeOverScal(int cnt)
		{
			if (cnt < 2) { return false; }
			int lmax = (12 + Xofs) * Xscal * 60;
			if ((cnt - 1) >= lmax) { return true; }
			return false;
		}
		/// <summary>
		/// The result is true when the last sample index is at or before the left edge of the
		/// window.
		/// </summary>
		public bool Is_TimeUnderScal(int cnt)
		{
			if (cnt < 2) { return false; }
			int lmin = Xofs * Xscal * 60;
			if ((cnt - 1) <= lmin) { return true; }
			return false;
		}

		//------------------------------------------
		public static int Calc_TempScal(int lmax, int lmin)
		{
			// Value per grid line, using integer division with a minimum of 1. Examples: 80 and 0
			// give 8; 5 and 0 give 1.
			int lx = lmax - lmin;
			if (lx < 10) { lx = 10; }
			return lx / 10;
		}
		private void Set_myPanel()
		{
			myPanel.Location = new Point(0, 0);
			myPanel.Size = new Size(this.Width, this.Height);
		}
		private void Set_YmaxComb()
		{
			YmaxUpDown.Location = new Point(Xo - 78, Yo - 35);
		}
		private void Set_YminComb()
		{
			YminUpDown.Location = new Point(Xo - 79, Yo + Ylen + 5);
		}
		private void Set_BtnClear()
		{
			BtnClear.Location = new Point(4, Yo + Ylen + 60);
		}
		private void Set_myAxis()
		{
			myAxis.Location = new Point(Xo - 2, Yo - 2);
			myAxis.Size = new Size(Xlen + 4, Ylen + 4);
			myAxis.BackColor = Color.White;
		}
		private void Set_myTime()
		{
			myTime.Location = new Point((Xo - 20), Yo + Ylen + 4);
			myTime.Size = new Size(Xlen + 40, 70);
		}
		private void Set_myTemp()
		{
			myTemp.Location = new Point(Xo - 80, 0);
			myTemp.Size = new Size(78, Ylen + 50);
		}
		/// <summary>
		/// Each repaint re-lays out the panel and the controls below the plot from the current form
		/// size.
		/// </summary>
		private void Update_myPanel(object sender, PaintEventArgs e)
		{
			Set_myPanel();
			Set_YmaxComb();
			Set_YminComb();
			Set_BtnClear();
		}
		private void Update_YmaxComb(object sender, PaintEventArgs e)
		{
			Set_YmaxComb();
		}
		private void Update_YminComb(object sender, PaintEventArgs e)
		{
			Set_YminComb();
		}
		private void Update_BtnClear(object sender, PaintEventArgs e)
		{
			Set_BtnClear();
		}
		/// <summary>
		/// Above the sample threshold, the colours swap on the parity of the count, so repeated
		/// calls make the button blink. Otherwise it shows normal colours.
		/// </summary>
		public void ClrBtn_Blink()
		{
			int cnt = myLogg.Get_Cnt();
			int v = 259200;
			if (cnt > v)
			{
				if ((cnt & 1) == 1)   // off
				{
					BtnClear.ForeColor = Color.Yellow;
					BtnClear.BackColor = Color.Black;
				}
				else
				{
					BtnClear.ForeColor = Color.Black;
					BtnClear.BackColor = Color.Yellow;
				}
			}
			else
			{
				BtnClear.ForeColor = Color.Black;
				BtnClear.BackColor = Color.LightGray;
			}
		}
		private void Update_myTime(object sender, PaintEventArgs e)
		{
			Set_myTime();

			int i;
			Graphics g = e.Graphics;
			// Ruler bar 20 px high, split into 12 divisions at Xlen/12 intervals.
			g.FillRectangle(Brushes.White, 18, 28, Xlen + 2, 24);
			g.DrawRectangle(Pens.Black, 20, 30, Xlen, 20);
			Pen p = new Pen(Color.Black, 1);

			float dx = Xlen / 12.0f;
			for (i = 1; i < 12; i++)   // Line
			{
				int x = (int)(i * dx);
				g.DrawLine(p, 20 + x, 30, 20 + x, 50);
			}
			Font font = new Font("MS UI Gothic", 9);
			int ix = (int)(12 * dx);
			g.DrawString("(min)", font, Brushes.Black, ix, 2);
			for (i = 0; i <= 12; i++)
			{
				// Each tick shows its minute value (i+Xofs)*Xscal, with the same value formatted
				// by Lib.Min_to_hhmm below the bar.
				int vt = (i + Xofs) * Xscal;
				ix = (int)(i * dx);
				g.DrawString(string.Format("{0, 5}", vt.ToString()), font, Brushes.Black, ix + 2, 18);
				g.DrawString((Lib.Min_to_hhmm(vt)), font, Brushes.Black, ix + 6, 54);
			}
			// Btn
			TimeTh[0] = Xofs * Xscal;
			// Stores the visible span in minutes for Draw_Grap. The two blue squares drawn next
			// are the click targets tested in Mouse_Up and must keep the same coordinates.
			TimeTh[1] = (12 + Xofs) * Xscal;
			g.FillRectangle(Brushes.Blue, 20, 31, 10, 19);
			g.FillRectangle(Brushes.Blue, Xlen + 12, 31, 10, 19);
			p.Dispose();
			font.Dispose();
		}
		private void Update_myTemp(object sender, PaintEventArgs e)
		{
			Set_myTemp();
			int j;
			Graphics g = e.Graphics;
			Pen p = new Pen(Color.Black, 1);
			Font font = new Font("MS UI Gothic", 9);
			g.DrawString("℃", font, Brushes.Black, 63, 30);
			// Scale bar with 10 equal bands of Ylen/10.
			g.FillRectangle(Brushes.White, 9, (Yo)-1, 22, Ylen + 2);
			g.DrawRectangle(Pens.Black, 10, (Yo), 20, Ylen);
			float dy = Ylen / 10.0f;
			for (j = 1; j < 10; j++)   // Line
			{
				int y = (int)(j * dy);
				g.DrawLine(p, 10, (Yo) + y, 30, (Yo) + y);
			}

			// Labels run from Ymin+10*sc at the top down to Ymin. Example: Ymin 0 and Ymax 80 give
			// 80, 72 … 0.
			int sc = Calc_TempScal(Ymax, Ymin);
			j = 0;
			int cnt = 10;
			while (j <= 10)
			{
				int v = Ymin + cnt * sc;
				int y = (int)(j * dy);
				g.DrawString(string.Format("{0,3:d}", v), font, Brushes.Black, 30, (Yo) + y - 8);
				j++;
				cnt--;
			}
			p.Dispose();
			font.Dispose();
		}
		private void Update_myAxis(object sender, PaintEventArgs e)
		{
			Set_myAxis();
			int i, j;
			Graphics g = e.Graphics;
			g.DrawRectangle(Pens.Black, 2, 2, Xlen, Ylen);
			Pen p = new Pen(Color.Black, 1);
			p.DashStyle = DashStyle.Dot;

			float dx = Xlen / 12.0f;
			for (i = 1; i < 12; i++)   // Vertical Line
			{
				int x = (int)(i * dx);
				g.DrawLine(p, 2 + x, 2, 2 + x, 2 + Ylen);
			}
			float dy = Ylen / 10.0f;
			for (j = 1; j < 10; j++)   // Holizontal Line
			{
				int y = (int)(j * dy);
				g.DrawLine(p, 2, 2 + y, 2 + Xlen, 2 + y);
			}
			// Grid is always drawn; data lines are added only once more than 3 samples exist.
			if (myLogg.Get_Cnt() > 3)
			{
				// ch indexes the first dimension of Draw.LineColor, which has five rows.
				for (int ch = 0; ch < MainForm.ChCnt; ch++)
				{
					Draw_Line(ch, g);
				}
			}
			p.Dispose();
		}
		private void Draw_Line(int ch, Graphics g)
		{
			// The window spans lmax+1 sample positions (i from 0 to lmax), starting at sample
			// lofs, so x runs from 2 to 2+Xlen.
			int lmax = 12 * Xscal * 60;
			float dx = (float)Xlen / (float)lmax;
			int lofs = Xofs * Xscal * 60;
			// Vertical scale matches the labels: 10*sc units over Ylen. Example: Ymax 80, Ymin 0
			// and Ylen 400 give dy 5, so a value of 40 maps to y = 402 − 200 = 202.
			int lmax2 = 10 * Calc_TempScal(Ymax, Ymin);
			float lmin2 = (float)Ymin;
			float dy = (float)Ylen / (float)lmax2;

			int cnt = myLogg.Get_Cnt();
			int i;
			int cntl;
			float xx, yy, lTp;
			bool isEnd = false;
			List<PointF> vpf = new List<PointF>();

			i = 0;
			cntl = 0;
			while (true)
			{
				// Stops at the last logged sample or at the right edge, whichever comes first.
				if ((lofs + i) > cnt - 1)
				{
					isEnd = true;
				}
				else if (i > lmax)
				{
					isEnd = true;    // end
				}
				else
				{
					lTp = myLogg.Get_ValPV(ch, lofs + i);
					// Values at or below −999.9 are not plotted; they end the current segment so a
					// gap appears instead of a joining line.
					if (!(lTp <= -999.9f))
					{
						xx = 2.0f + (float)i * dx;
						yy = (float)Ylen + 2.0f - (lTp - lmin2) * dy;
						vpf.Add(new PointF(xx, yy));
						cntl++;
						i++;
						continue;
					}
				}
				// nodat or end : draw the collected segment
				if (cntl >= 2)
				{
					// A segment needs at least two points; a lone point between gaps is not drawn.
					PointF[] vvv = vpf.ToArray();
					using (Pen pen = new Pen(Draw.LineColor[ch, 0], 2))
					{
						g.DrawLines(pen, vvv);  // Nomal Color
					}
				}
				cntl = 0;
				vpf.Clear();
				if (isEnd)
				{
					break;
				}
				// Skips the gap sample; after a plotted point, the continue above has already
				// advanced i.
				i++;
			}
		}

		// Draw Graph ------------------------------
		public void Draw_Grap(DataLogger myLogg)
		{
			// Keeps the passed logger for later paints.
			this.myLogg = myLogg;
			int cnt = myLogg.Get_Cnt();
			if (cnt < 2) return;
			// No scrolling or redraw happens while the right mouse button is held.
			if ((Control.MouseButtons & MouseButtons.Right) == MouseButtons.Right) { return; }
			// Also returns early while TimeTh is still zero, before the ruler has painted.
			if (((TimeTh[1] - TimeTh[0]) * 60.0f) < 10.0f) { return; }
			int cnt1 = cnt - 2;
			int cnt2 = cnt - 1;
			int[] TimSpan = new int[2];
			// Window bounds converted from minutes to sample indexes, at 60 per minute.
			TimSpan[0] = (int)(TimeTh[0] * 60.0f);
			TimSpan[1] = (int)(TimeTh[1] * 60.0f);
			// When the newest sample lies before the left edge of the window, the view goes back one
			// division.
			if (cnt2 < TimSpan[0])
			{
				Xofs--;
				if (Xofs < 0) { Xofs = 0; }
				myTime.Refresh();
			}
			// Scrolls one division when the newest sample has just crossed the right edge.
			// Example: Xofs 0 and Xscal 10 give bound 7200, and cnt 7202 gives 7200 ≤ 7200 < 7201,
			// so Xofs becomes 1. The ruler refresh then updates TimeTh.
			if (cnt1 <= TimSpan[1] && cnt2 > TimSpan[1])
			{
				Xofs++;
				myTime.Refresh();
			}

			myAxis.Refresh();
		}


		// Draw Obj ------------------------------
		public class Draw
		{
			/// <summary>
			/// One row of colours per channel; Draw_Line uses column 0.
			/// </summary>
			static public Color[,] LineColor = new Color[,] { { Color.Red, Color.Brown }, { Color.SaddleBrown, Color.SandyBrown }, { Color.Blue, Color.CadetBlue }, { Color.Green, Color.GreenYellow }, { Color.CadetBlue, Color.PowderBlue } };
		}
	}
}
