/*
 * Groups five channels, each made of a TempControl, a Step_Form step table and an EachPannel
 * display, plus one SyncStep_Form shared by all channels. Step_Form events are routed back here
 * and mapped to a channel through Get_Ch, so the table, the counter and the panel stay consistent.
 * Start and stop calls choose per channel between a program run driven by StepTimer and a
 * fixed-value run driven by SetTimer. They set the value through the Command object and lock or
 * unlock the step table. The synchronous path uses SVsync values and colors SyncStep_Form rows to
 * mark the active step.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace AlleLix
{
    class ControlPannel 
    {
        InitialFile myInit;

        /// <summary>
        /// All these arrays are indexed by channel 0 to 4 and filled together in the constructor,
        /// so eachPanel[i] is wired to myTPC[i] and AsyncCtrl[i].
        /// </summary>
        public TempControl[] myTPC = new TempControl[5];
        public EachPannel[] eachPanel = new EachPannel[5];

        public Step_Form[] AsyncCtrl = new Step_Form[5];
        public SyncStep_Form SyncCtrl;

        public ControlPannel(InitialFile myInit)
        {
            this.myInit = myInit;

            for (int i = 0; i < 5; i++)
            {
                myTPC[i] = new TempControl(i, myInit);

                AsyncCtrl[i] = new Step_Form(i, myInit);
                // Every Step_Form shares the same four handlers; the sender's Get_Ch picks the
                // channel.
                AsyncCtrl[i].FormClosing += new FormClosingEventHandler(AsyncCtrlForm_Closing);
                AsyncCtrl[i].myView.CellValueChanged += new DataGridViewCellEventHandler(AsyncCtrlForm_GridViewValueChanged);
                AsyncCtrl[i].VisibleChanged += new EventHandler(AsyncCtrlForm_VisibleChange);
                AsyncCtrl[i].numLoopCnt.ValueChanged += new EventHandler(LoopCnt_ValueChanged);

                eachPanel[i] = new EachPannel(i,myInit, myTPC[i],AsyncCtrl[i]);
            }

             SyncCtrl = new SyncStep_Form(myInit);
        }

        //EachPannel と関係あり off Set StepControl Form
        private void AsyncCtrlForm_Closing(object sender, FormClosingEventArgs e)
        {
            // The close is cancelled and the form is hidden after its values are saved. That keeps
            // the same form available to show again, and the channel's step button is re-enabled.
            Step_Form f = (Step_Form)sender;
            int ch = f.Get_Ch();
            f.Update_Value();
            f.Hide();
            eachPanel[ch].stepBtn.Set_Ena(true);
            e.Cancel = true;
        }

        //Step_Form のGridView の値が変更した時
        private void AsyncCtrlForm_GridViewValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            Step_Form.GridView f = (Step_Form.GridView)sender;
            int ch = f.Get_Ch();

            AsyncCtrl[ch].Update_Value();
            AsyncCtrl[ch].Update_Counter();

            // Times in myInit.Tm are read as minutes, e.g. "30" gives 1800 seconds. The panel
            // value comes from the first step, with -999.9 when it cannot be read.
            Set_Counter(ch, Lib.Get_Val(myInit.Tm[ch, 0],0)*60);
            eachPanel[ch].Set_SV(Lib.Get_Val(myInit.SVs[ch,0],-999.9f));
        }
        private void AsyncCtrlForm_VisibleChange(object sender, EventArgs e)
        {
            Step_Form f = (Step_Form)sender;
            int ch = f.Get_Ch();

            // The step button is enabled only while the step form is hidden.
            eachPanel[ch].stepBtn.Set_Ena(!AsyncCtrl[ch].Visible);
            
        }
        private void LoopCnt_ValueChanged(object sender, EventArgs e)
        {
            Step_Form.NumUpDown f = (Step_Form.NumUpDown)sender;
            int ch = f.Get_Ch();

            AsyncCtrl[ch].Update_LoopCnt();

            int cnt = AsyncCtrl[ch].Get_LoopCnt();
            // After the form updates its count, the count is written back to myInit as text.
            myInit.LoopCnt[ch] = cnt.ToString();
        }

        public void Set_Counter(int ch, int sec)
        {
            myTPC[ch].Set_Counter(sec);

            string s="";
            if(myTPC[ch].Get_Program(ch,myInit))
            {
                // The label gets a step prefix only when Get_Program returns true: step 1 gives
                // "S1-" and any other step gives "S2-". The time text follows.
                s = myTPC[ch].Get_Step() == 1 ? "S1-" : "S2-";
            }
            s += Lib.Sec_to_hhmmss(sec);

            eachPanel[ch].Set_Counter(s);
        }
        public void Set_AsyncStep(int ch, int n)
        {
            myTPC[ch].Set_Step(n);
            // Steps count from 1 while grid rows count from 0, so step 1 selects row 0.
            AsyncCtrl[ch].Select_Row(n-1);
        }
        public void Set_AsyncLoop(int ch, int n)
        {
            myTPC[ch].Set_Loop(n);
            // Loops are stored from 0 but shown from 1, so Set_AsyncLoop(ch, 0) shows 1.
            AsyncCtrl[ch].Show_Loop(n + 1);
        }

        public void Set_SyncStep(int n)
        {
            for (int ch = 0; ch < 5; ch++)
            {
               Set_SyncStep(ch,n);
            }
        }

        public void Set_SyncStep(int ch, int n)
        {
            myTPC[ch].Set_Step(n);
            Color s;

            // Step 1 highlights cell 1 and step 2 highlights cell 2, using the channel's first
            // line color with white text. Any other step, such as the 0 sent by Stop_SyncControl,
            // sets both cells to black on white.
            if (n == 1)
            {
                SyncCtrl.myView.Rows[ch].Cells[1].Style.ForeColor = Color.White;
                s = Grap_Form.Draw.LineColor[ch, 0];
                SyncCtrl.myView.Rows[ch].Cells[1].Style.BackColor = s;
                SyncCtrl.myView.Rows[ch].Cells[2].Style.ForeColor = Color.Black;
                SyncCtrl.myView.Rows[ch].Cells[2].Style.BackColor = Color.White;
            }
            else if (n == 2)
            {
                SyncCtrl.myView.Rows[ch].Cells[1].Style.ForeColor = Color.Black;
                SyncCtrl.myView.Rows[ch].Cells[1].Style.BackColor = Color.White;
                SyncCtrl.myView.Rows[ch].Cells[2].Style.ForeColor = Color.White;
                s = Grap_Form.Draw.LineColor[ch, 0];
                SyncCtrl.myView.Rows[ch].Cells[2].Style.BackColor = s;
            }
            else
            {
                SyncCtrl.myView.Rows[ch].Cells[1].Style.ForeColor = Color.Black;
                SyncCtrl.myView.Rows[ch].Cells[1].Style.BackColor = Color.White;
                SyncCtrl.myView.Rows[ch].Cells[2].Style.ForeColor = Color.Black;
                SyncCtrl.myView.Rows[ch].Cells[2].Style.BackColor = Color.White;
            }
        }

        public void Clear_PV()
        {
            for (int ch = 0; ch < 5; ch++)
            {
                eachPanel[ch].Set_PV(" ");
            }
        }
        public void Clear_SV()
        {
            for(int ch = 0;ch < 5; ch++)
            {
                eachPanel[ch].Set_SV(" ");
            }
        }

        //
        //  Start Command
        //
        public void Start_AsyncControl(Command myCommand)
        {
            for (int ch = 0; ch < 5; ch++)
            {
                Start_AsyncControl(ch, myCommand);
            }
        }
        public void Start_AsyncControl(int ch, Command myCommand)
        {
            // The step table is made read-only and hidden for the run; Stop_AsyncControl and
            // Stop_Control undo this.
            AsyncCtrl[ch].Set_ReadOnly(true);
            AsyncCtrl[ch].Hide();
            // "PROGRAM" mode runs the step program on StepTimer. Any other mode sends the single
            // SVn value and runs SetTimer.
            if (myInit.Modes[ch].Equals("PROGRAM"))
            {
                    Init_Async2Step(ch, myCommand);

                    eachPanel[ch].StepTimer.Start();

            }else
            {
                    Init_AsyncNormal(ch, myCommand);
                    eachPanel[ch].SetTimer.Start();
            }
        }
        public void Start_SyncControl(Command myCommand)
        {
            for (int ch = 0; ch < 5; ch++)
            {
                Start_SyncControl(ch, myCommand);
            }
        }
        public void Start_SyncControl(int ch, Command myCommand)
        {
             Init_SyncCtrl(ch, myCommand);

             eachPanel[ch].StepTimer.Start();
        }

        //
        //------------------- Start Command End -----------------------------
        //

        //
        //  Stop Command
        //
        public void Stop_AsyncControl(Command myCommand)
        {
            for (int ch = 0; ch < 5; ch++)
            {
                Stop_AsyncControl(ch, myCommand);
            }
        }
        public void Stop_AsyncControl(int ch, Command myCommand)
        {
            // Each stop passes -1 to Set_rdRun. The value for Set_sdRun depends on the protocol: 0
            // when Is_Toho is true, otherwise 1.
            myCommand.Set_rdRun(ch, -1);

            bool f = SettingComm_Form.Is_Toho(myInit.Protocol);

            myCommand.Set_sdRun(ch, f ? 0 : 1);
            AsyncCtrl[ch].Set_ReadOnly(false);
            AsyncCtrl[ch].Hide();

            // The timer to stop is chosen from the current mode, the same way Start_AsyncControl
            // chose it.
            if (myInit.Modes[ch].Equals("PROGRAM"))
            {
                eachPanel[ch].StepTimer.Stop();
            }
            else
            {
                eachPanel[ch].SetTimer.Stop();
            }

        }

        public void Stop_SyncControl(Command myCommand)
        {
            for (int ch = 0; ch < 5; ch++)
            {
                Stop_SyncControl(ch, myCommand);
            }
        }
        public void Stop_SyncControl(int ch, Command myCommand)
        {
            myCommand.Set_rdRun(ch, -1);

            bool f = SettingComm_Form.Is_Toho(myInit.Protocol);

            myCommand.Set_sdRun(ch, f ? 0 : 1);

            Set_SyncStep(ch, 0);
            // Channel 4 is last in the all-channel loop, so the shared info text is set once when
            // all channels stop. Stopping channel 4 alone also sets it.
            if (ch == 4)
            {
                SyncCtrl.Set_Info("(Syncro-2Step Control) Finish. ");
            }

            eachPanel[ch].StepTimer.Stop();
        }
        public void Stop_Control()
        {
            for (int ch = 0; ch < 5; ch++)
            {
                Stop_Control(ch);
            }
        }
        /// <summary>
        /// Stops both timers and unlocks the table without sending any run command, unlike the
        /// Stop_*Control methods.
        /// </summary>
        public void Stop_Control(int ch)
        {
            eachPanel[ch].SetTimer.Stop();
            eachPanel[ch].StepTimer.Stop();

            AsyncCtrl[ch].Set_ReadOnly(false);
            AsyncCtrl[ch].Hide();
        }
        //
        //-----------------------------  Stop Command End -------------------
        //

        //
        //--------------------------  Initial ----------------------------
        //
        private void Init_Async2Step(int ch, Command myCommand)
        {
            // Starts at step 1 and loop 0 with the first step's value and time. The counter is set
            // in seconds from minutes, e.g. "10" gives 600.
            Set_AsyncStep(ch, 1);
            Set_AsyncLoop(ch, 0);

            string s = myInit.SVs[ch, 0];
            eachPanel[ch].Set_SV(s);

            float f = Lib.Get_Val(s, -999.9f);
            myCommand.Set_sdSV(ch, f);

            int t = Lib.Get_Val(myInit.Tm[ch,0], 0) * 60;
            AsyncCtrl[ch].Show_Counter(t);
            
            Set_Counter(ch, t);
        }

        private void Init_AsyncNormal(int ch, Command myCommand)
        {
            string s = myInit.SVn[ch];
            eachPanel[ch].Set_SV(s);

            float f = Lib.Get_Val(s, -999.9f);
            myCommand.Set_sdSV(ch, f);

            // The counter starts at 0 here instead of at a step time.
            Set_Counter(ch, 0);
        }

        private void Init_SyncCtrl(int ch, Command myCommand)
        {
            Set_SyncStep(ch, 1);
            myTPC[ch].Set_Loop(0);

            string s = myInit.SVsync[ch, 0];
            eachPanel[ch].Set_SV(s);

            float f = Lib.Get_Val(s, -999.9f);
            myCommand.Set_sdSV(ch, f);

            Set_Counter(ch, 0);

            // As in Stop_SyncControl, only channel 4 writes the shared info line, so it is written
            // once after all five channels start.
            if(ch == 4)
            {
                string msg = "(Loop1):(00:00:00):(Step1)";
                SyncCtrl.Set_Info(msg);
            }
        }

        /// <summary>
        /// Switches the channel to step 1 with its first SVsync value and leaves the counter
        /// unchanged.
        /// </summary>
        public void Chenge_SyncStep1(int ch, Command myCommand)
        {
            Set_SyncStep(ch, 1);

            string s = myInit.SVsync[ch, 0];
            eachPanel[ch].Set_SV(s);

            float f = Lib.Get_Val(s, -999.9f);
            myCommand.Set_sdSV(ch, f);

        }
        /// <summary>
        /// Works like Chenge_SyncStep1 but for step 2, using the second SVsync value.
        /// </summary>
        public void Chenge_SyncStep2(int ch, Command myCommand)
        {
            Set_SyncStep(ch, 2);

            string s = myInit.SVsync[ch, 1];
            eachPanel[ch].Set_SV(s);

            float f = Lib.Get_Val(s, -999.9f);
            myCommand.Set_sdSV(ch, f);
        }

        /// <summary>
        /// Hides the step forms and resets each panel's color and values. f then enables or
        /// disables both buttons on every panel.
        /// </summary>
        public void Disp_Initial(bool f)
        {
            for (int ch = 0; ch < 5; ch++)
            {
                AsyncCtrl[ch].Hide();
                eachPanel[ch].Set_PanelColor(ch);
                eachPanel[ch].Set_PanelValue(ch);
                eachPanel[ch].stepBtn.Set_Ena(f);
                eachPanel[ch].setBtn.Set_Ena(f);
            }
        }
        public void Fixed_SetStep()
        {
            for (int ch = 0; ch < 5; ch++)
            {
                eachPanel[ch].Fixed_Btn(ch);
            }
        }
        public void Free_SetStep()
        {
            for (int ch = 0; ch < 5; ch++)
            {
                eachPanel[ch].Free_Btn();
            }
        }
    }
}
