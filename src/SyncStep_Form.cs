using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlleLix
{
    /// <summary>
    /// Sync-2Step table shared by the five channels: step-1 and step-2 set values per room, the
    /// live PV, the step-1 time, the cycle time and the loop count.
    /// </summary>
    class SyncStep_Form : Form
    {
        InitialFile myInit;
        public DataGridView myView;
        public new Button Update;
        NumericUpDownWrap[] myNum = new NumericUpDownWrap[5];
        Label myInfo;

        public SyncStep_Form(InitialFile myInit)
        {
            this.myInit = myInit;

            StartPosition = FormStartPosition.Manual;
            Location = new Point(Lib.Get_Val(myInit.SyncStepForm_Xpos, 100),
                                 Lib.Get_Val(myInit.SyncStepForm_Ypos, 100));
            Size = new Size(400, 340);
            Text = "Syncro-2Step";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            // Without a close box the form can only be hidden, so MainForm can show it again.
            ControlBox = false;

            // Cells are used by index: [0] room, [1] step-1 SV, [2] step-2 SV, [3] live PV.
            myView = new DataGridView();
            myView.Location = new Point(10, 10);
            myView.Size = new Size(365, 140);
            myView.Font = new Font("Arial", 11);
            myView.AllowUserToAddRows = false;
            myView.AllowUserToDeleteRows = false;
            myView.RowHeadersVisible = false;
            myView.Columns.Add("Room", "Room");
            myView.Columns.Add("SV1", "Step1 SV");
            myView.Columns.Add("SV2", "Step2 SV");
            myView.Columns.Add("PV", "PV");
            myView.Columns[0].ReadOnly = true;
            myView.Columns[3].ReadOnly = true;
            myView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            for (int ch = 0; ch < 5; ch++)
            {
                myView.Rows.Add((5 - ch).ToString() + "室", myInit.SVsync[ch, 0], myInit.SVsync[ch, 1], "");
            }
            myView.CellValueChanged += new DataGridViewCellEventHandler(GridView_ValueChanged);
            Controls.Add(myView);

            // Step-1 time and cycle time as hours and minutes, then the loop count (0 = endless).
            string[] ss = { "Step1 Time:", "Cycle Time:", "Loop Count:" };
            for (int i = 0; i < ss.Length; i++)
            {
                LabelWrap myLabel = new LabelWrap(new Label(), 10, 165 + i * 32, 110, 20, ss[i], new Font("Arial", 11));
                Controls.Add(myLabel.Lab);
            }
            string[] val = { myInit.HHsync, myInit.MMsync, myInit.CycHHsync, myInit.CycMMsync, myInit.LoopCntSync };
            int[] max = { 99, 59, 99, 59, 999 };
            for (int i = 0; i < myNum.Length; i++)
            {
                int v = Lib.Get_MinMaxVal(Lib.Get_Val(val[i], 0), 0, max[i]);
                myNum[i] = new NumericUpDownWrap(new NumericUpDown(), 120 + (i % 2) * 80, 162 + (i / 2) * 32, 70, 25, max[i], 0, v);
                myNum[i].myNumUpDown.ValueChanged += new EventHandler(NumUpDown_ValueChanged);
                Controls.Add(myNum[i].myNumUpDown);
            }

            // Enabled again by any edit; MainForm disables it when the values are taken.
            Update = new Button();
            Update.Location = new Point(290, 225);
            Update.Size = new Size(85, 30);
            Update.Font = new Font("Arial", 11, FontStyle.Bold);
            Update.Text = "Update";
            Update.Enabled = false;
            Controls.Add(Update);

            myInfo = new LabelWrap(new Label(), 10, 265, 365, 25, "", new Font("Arial", 11)).Lab;
            Controls.Add(myInfo);
        }

        /// <summary>
        /// Only the two SV columns are edited by the user; the PV column is written every second.
        /// </summary>
        private void GridView_ValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 1 || e.ColumnIndex == 2)
            {
                Update.Enabled = true;
            }
        }
        private void NumUpDown_ValueChanged(object sender, EventArgs e)
        {
            Update.Enabled = true;
        }

        public void Update_DataGrid()
        {
            for (int ch = 0; ch < 5; ch++)
            {
                for (int j = 0; j < 2; j++)
                {
                    myInit.SVsync[ch, j] = Convert.ToString(myView.Rows[ch].Cells[j + 1].Value);
                }
            }
            myInit.HHsync = myNum[0].myNumUpDown.Value.ToString();
            myInit.MMsync = myNum[1].myNumUpDown.Value.ToString();
            myInit.CycHHsync = myNum[2].myNumUpDown.Value.ToString();
            myInit.CycMMsync = myNum[3].myNumUpDown.Value.ToString();
            myInit.LoopCntSync = myNum[4].myNumUpDown.Value.ToString();
        }

        public void Set_Info(int loop, string time, int step)
        {
            Set_Info("(Loop" + (loop + 1).ToString() + "):(" + time + "):(Step" + step.ToString() + ")");
        }
        public void Set_Info(string s)
        {
            myInfo.Text = s;
        }
    }
}
