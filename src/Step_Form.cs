using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlleLix
{
    /// <summary>
    /// 2STEP table of one channel for Async-Ctrl: set value and minutes of step 1 and step 2, the
    /// loop count, and the running loop and step time. Rows 0 and 1 are steps 1 and 2.
    /// </summary>
    class Step_Form : Form
    {
        int Ch;
        InitialFile myInit;
        int LoopCnt;
        int SelRow = -1;

        public GridView myView;
        public NumUpDown numLoopCnt;
        Label myLoop;
        Label myCounter;

        /// <summary>
        /// Grid and up-down that remember their channel, so shared handlers find it from the
        /// sender.
        /// </summary>
        public class GridView : DataGridView
        {
            int Ch;
            public GridView(int ch) { Ch = ch; }
            public int Get_Ch() { return Ch; }
        }
        public class NumUpDown : NumericUpDown
        {
            int Ch;
            public NumUpDown(int ch) { Ch = ch; }
            public int Get_Ch() { return Ch; }
        }

        public Step_Form(int ch, InitialFile myInit)
        {
            this.Ch = ch;
            this.myInit = myInit;

            // Channel 0 is room 5 and channel 4 is room 1, as on the main panel.
            int room = 5 - ch;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(Lib.Get_Val(myInit.StepForm_Xpos[ch], 400),
                                 Lib.Get_Val(myInit.StepForm_Ypos[ch], 50));
            Size = new Size(340, 200);
            Text = room.ToString() + "室 2STEP";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;

            myView = new GridView(ch);
            myView.Location = new Point(10, 10);
            myView.Size = new Size(305, 90);
            myView.Font = new Font("Arial", 11);
            myView.AllowUserToAddRows = false;
            myView.AllowUserToDeleteRows = false;
            myView.RowHeadersVisible = false;
            myView.Columns.Add("Step", "Step");
            myView.Columns.Add("SV", "SV(℃)");
            myView.Columns.Add("Tm", "Time(min)");
            myView.Columns[0].ReadOnly = true;
            myView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            for (int j = 0; j < 2; j++)
            {
                myView.Rows.Add((j + 1).ToString(), myInit.SVs[ch, j], myInit.Tm[ch, j]);
            }
            Controls.Add(myView);

            LabelWrap myLabel = new LabelWrap(new Label(), 10, 112, 50, 20, "Loop:", new Font("Arial", 11));
            Controls.Add(myLabel.Lab);
            // The up-down range is 0..999; 0 repeats the two steps without end.
            numLoopCnt = new NumUpDown(ch);
            LoopCnt = Lib.Get_MinMaxVal(Lib.Get_Val(myInit.LoopCnt[ch], 0), 0, 999);
            new NumericUpDownWrap(numLoopCnt, 60, 109, 70, 25, 999, 0, LoopCnt);
            Controls.Add(numLoopCnt);

            myLoop = new LabelWrap(new Label(), 140, 112, 60, 20, "", new Font("Arial", 11)).Lab;
            Controls.Add(myLoop);
            myCounter = new LabelWrap(new Label(), 200, 112, 100, 20, "", new Font("Arial", 11)).Lab;
            Controls.Add(myCounter);
            Update_Counter();
        }

        public int Get_Ch() { return Ch; }

        /// <summary>
        /// Grid cells back into the settings; a cell left empty is stored as "".
        /// </summary>
        public void Update_Value()
        {
            for (int j = 0; j < 2; j++)
            {
                myInit.SVs[Ch, j] = Convert.ToString(myView.Rows[j].Cells[1].Value);
                myInit.Tm[Ch, j] = Convert.ToString(myView.Rows[j].Cells[2].Value);
            }
        }

        public void Update_Counter()
        {
            Show_Counter(Lib.Get_Val(myInit.Tm[Ch, 0], 0) * 60);
        }

        public void Update_LoopCnt()
        {
            LoopCnt = (int)numLoopCnt.Value;
        }
        public int Get_LoopCnt()
        {
            return LoopCnt;
        }

        /// <summary>
        /// Selects row n, or none when n is below 0; the choice is kept for Select_Row().
        /// </summary>
        public void Select_Row(int n)
        {
            SelRow = n;
            Select_Row();
        }
        public void Select_Row()
        {
            myView.ClearSelection();
            if (SelRow >= 0)
            {
                myView.Rows[SelRow].Selected = true;
            }
        }

        public void Show_Loop(int n)
        {
            myLoop.Text = "(" + n.ToString() + ")";
        }
        public void Show_Counter(int sec)
        {
            myCounter.Text = Lib.Sec_to_hhmmss(sec);
        }
        public void Show_Counter(string s)
        {
            myCounter.Text = s;
        }

        public void Set_ReadOnly(bool f)
        {
            myView.ReadOnly = f;
            numLoopCnt.Enabled = !f;
        }
    }
}
