/*
 * Handles the main window's user and device events and routes connection events into the state
 * machine in Driven. Button-grid clicks open the settings, record, information and debug windows
 * or toggle connection and recording; sub-forms disable their buttons while open and SubFormClosed
 * re-enables them. Received serial data is buffered by Command until a full frame arrives and then
 * driven as Ev.Recived, unless the debug window is open, in which case it gets the raw data
 * instead. The one-second tick logs PV/SV, and per-channel step timers advance async or sync
 * programs and stop control when a program ends.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace AlleLix
{
    partial class MainForm
    {
        /// <summary>
        /// Tells the sub-forms apart by reference and undoes the button disabling done when each
        /// was opened.
        /// </summary>
        private void SubFormClosed(object sender, EventArgs e)
        {
            if (sender.Equals(mySettingCommForm))
            {
                myBtns[0, 0].Set_Ena(true);
                myBtns[0, 1].Set_Ena(true);
                myInit.SettingCommForm_Xpos = mySettingCommForm.Location.X.ToString();
                myInit.SettingCommForm_Ypos = mySettingCommForm.Location.Y.ToString();
                myDrawGrap.Set_PortName();
            }
            else if (sender.Equals(mySettingREC_Form))
            {
                myBtns[1, 0].Set_Ena(true);
                // Record start is re-enabled only while the one-second clock runs, i.e. after a
                // connection completed.
                if (myStat.Get_TimerRun())
                {
                    myBtns[1, 1].Set_Ena(true);
                }
            }
            else if (sender.Equals(myCommDebag))
            {
                // CommDebag opened the port, so closing the debug window closes it.
                mySCI.Port_Close();
            }
        }

        private void SCI_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The comm and graph windows can't be closed by the user; they close only once
            // MainForm_FormClosing has set Close_Flag.
            if (!Close_Flag) { e.Cancel = true; };
        }

        private void DrawGrap_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!Close_Flag) { e.Cancel = true; };
        }

        private void MainForm_SizeChange(object sender, EventArgs e)
        {
            StatInfoTb.Size = new System.Drawing.Size(Width - 40, 20);
            for (int ch = 0; ch < ChCnt; ch++)
            {
                AlarmInfoTb[ch].Size = new System.Drawing.Size(Width - 40, 20);
            }
        }

        /// <summary>
        /// Only reachable while disconnected, since the combo is disabled during a connection; the
        /// index maps to both the mode name and CtrlModeNum.
        /// </summary>
        private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int indx = CtrlComb.SelectedIndex;
            myInit.CtrlMode = InitialFile.CtrlModeName[indx];
            myStat.Set_CtrlMode((InitialFile.CtrlModeNum)indx);
            bool asyncFlag = myInit.CtrlMode.Equals("Async-Ctrl");
            // Panels are re-initialised for async or non-async display, and the sync-step window
            // is shown only in "Sync-2Step".
            myPannel.Disp_Initial(asyncFlag);
            if (myInit.CtrlMode.Equals("Sync-2Step"))
            {
                myPannel.SyncCtrl.Show();
                myPannel.SyncCtrl.TopMost = true;        //他の画面の後ろに行かないように
            }
            else
            {
                myPannel.SyncCtrl.Hide();
            }
            StatInfoTb.Text = myStat.Get_Text();
        }

        /// <summary>
        /// Runs once a second while connected: samples every channel's displayed PV and SV, stores
        /// them, and redraws the graph.
        /// </summary>
        private void OneSec_Cyclic(object sender, OneSecClock.CyclicEventArgs e)
        {
            // The time is read once so the log line carries a single timestamp for all channels.
            string Now = myOneSec.Get_NowTime();
            CntTb.myText.Text = myOneSec.Get_Counter();

            string[] pv = new string[ChCnt];
            string[] sv = new string[ChCnt];
            for(int ch = 0; ch < ChCnt; ch++)
            {
                pv[ch] = myPannel.eachPanel[ch].Get_PV();
                sv[ch] = myPannel.eachPanel[ch].Get_SV();
            }
            // The in-memory logger keeps PV only, for the graph; the log file gets both PV and SV.
            myLogger.Add(pv);
            myFile.Add_Log(myInit, Now, ChCnt, pv, sv);

            myDrawGrap.Draw_Grap(myLogger);
            myDrawGrap.ClrBtn_Blink();
        }

        /// <summary>
        /// Applies the sync-step table: every channel restarts at step 1 with the SV from its first
        /// column.
        /// </summary>
        private void SyncCtrlForm_BtnClick(object sender, EventArgs e)
        {
            // The Update button is disabled here and not re-enabled in this class.
            myPannel.SyncCtrl.Update.Enabled = false;
            myPannel.SyncCtrl.Update_DataGrid();

            myPannel.SyncCtrl.myView.CurrentCell = null;//セル選択の解除
            myPannel.SyncCtrl.myView.ClearSelection();

            for (int ch=0;ch<ChCnt;ch++)
            {
                myPannel.eachPanel[ch].Set_Step(1);
                // An unusable table entry becomes -999.9, and that value is also queued as the
                // channel's send SV.
                float sv = Lib.Get_Val(myInit.SVsync[ch, 0], -999.9f);
                myPannel.eachPanel[ch].Set_SV(sv);
                myCommand.Set_sdSV(ch, sv);
            }
        }

        /// <summary>
        /// Start and Stop both disable the button; Connected_Cyclic re-enables it after the next
        /// reply reports the run state.
        /// </summary>
        private void RunStop_Click(object sender, EventArgs e)
        {
            if (!RunStopBtn.Get_Ena())
            {
                return;
            }
            // Monitor mode never sends run commands, so the button is disabled instead.
            if (myInit.CtrlMode.Equals("Monitor"))
            {
                RunStopBtn.Set_Ena(false);//Monitorモードでは操作不可
                return;
            }
            if (RunStopBtn.Get_Act())
            {
                Stop_Control();
            }
            else
            {
                Start_Control();
            }
        }

        private void Start_Control()
        {
            bool tohoFlag = SettingComm_Form.Is_Toho(myInit.Protocol);
            // The run value is protocol dependent: Toho sends 1 to start and 0 to stop, the other
            // protocol 0 to start and 1 to stop.
            myCommand.Set_sdRun(tohoFlag ? 1 : 0);
            RunStopBtn.Set_Ena(false);
            if (myInit.CtrlMode.Equals("Async-Ctrl"))
            {
                myPannel.Start_AsyncControl(myCommand);
            }
            else
            {
                myPannel.Start_SyncControl(myCommand);
            }

            myStat.Set_Run(true);
            StatInfoTb.Text = myStat.Get_Text();
        }

        private void Stop_Control()
        {
            bool tohoFlag = SettingComm_Form.Is_Toho(myInit.Protocol);
            myCommand.Set_sdRun(tohoFlag ? 0 : 1);
            RunStopBtn.Set_Ena(false);
            if (myInit.CtrlMode.Equals("Async-Ctrl"))
            {
                myPannel.Stop_AsyncControl(myCommand);
            }
            else
            {
                myPannel.Stop_SyncControl(myCommand);
            }

            myStat.Set_Run(false);
            StatInfoTb.Text = myStat.Get_Text();
        }

        /// <summary>
        /// Shared tick handler for every channel's step timer; the channel comes from the timer
        /// object.
        /// </summary>
        private void CtrlPanel_StepTimerTick(object sender, EventArgs e)
        {
            int ch = ((EachPannel.EachTimer)sender).Get_Ch();
            if (myInit.CtrlMode.Equals("Async-Ctrl"))
            {
                // The step is read before and after the tick so a step change can be detected.
                int step = myPannel.myTPC[ch].Get_Step();
                myPannel.eachPanel[ch].StepTimer_AsyncTick(ch, myCommand);
                int Next = myPannel.myTPC[ch].Get_Step();

                // A step change updates the async step display; reaching step 0 stops that channel
                // and clears the run status.
                if (step != Next)
                {
                    myPannel.Set_AsyncStep(ch, Next);
                    if (Next == 0)//プログラムのすべてが終了した時の後処理
                    {
                        myPannel.Stop_AsyncControl(ch, myCommand);
                        myPannel.eachPanel[ch].Set_Counter("2step-End.");

                        myStat.Set_Run(false);
                        StatInfoTb.Text = myStat.Get_Text();

                        myPannel.Set_AsyncStep(ch, 0);
                    }
                }
            }
            else//Sync-2Step
            {
                // Sync mode writes each channel's last read PV, with one decimal, into column 3 of
                // the sync table.
                float pv = myCommand.Get_rdPV(ch);
                myPannel.SyncCtrl.myView.Rows[ch].Cells[3].Value = pv.ToString("F1");

                int step = myPannel.myTPC[ch].Get_Step();
                // Only channel 4's counter updates the shared info line; the count is shown plus
                // one second, e.g. 59 elapsed shows as 60 seconds.
                if (ch == 4)//Step1またはStep2の区間は,CHが4で代表する．
                {
                    int cnt = myPannel.myTPC[ch].Get_Counter() + 1;
                    int loop = myPannel.myTPC[ch].Get_Loop();
                    myPannel.SyncCtrl.Set_Info(loop, Lib.Sec_to_hhmmss(cnt), step);
                }
                myPannel.eachPanel[ch].StepTimer_SyncTick(ch, myCommand);
                int Next = myPannel.myTPC[ch].Get_Step();
                // Steps 1 and 2 switch the sync stage; any other new step stops that channel's
                // sync control.
                if (step != Next)
                {
                    if (Next == 1)//Step1
                    {
                        myPannel.Chenge_SyncStep1(ch, myCommand);
                    }
                    else if (Next == 2)
                    {
                        myPannel.Chenge_SyncStep2(ch, myCommand);
                    }
                    else //プログラムのすべてが終了した時
                    {
                        myPannel.Stop_SyncControl(ch, myCommand);

                        myStat.Set_Run(false);
                        StatInfoTb.Text = myStat.Get_Text();
                    }
                }
            }
        }

        /// <summary>
        /// The set timer tick is delegated to the channel's own panel, with the channel from the
        /// timer.
        /// </summary>
        private void CtrlPanel_SetTimerTick(object sender, EventArgs e)
        {
            int ch = ((EachPannel.EachTimer)sender).Get_Ch();
            myPannel.eachPanel[ch].SetTimer_Tick(ch, myCommand);
        }

        /// <summary>
        /// Switches a channel from PROGRAM back to NORMAL, or in NORMAL sends the SV typed in the
        /// panel.
        /// </summary>
        private void SetBtn_Click(object sender, EventArgs e)
        {
            int id = ((ButtonWrap)sender).Get_Ch();
            myPannel.eachPanel[id].Set_PanelColor(id);

            if (myPannel.eachPanel[id].setBtn.Get_Ena())
            {
                // Leaving PROGRAM restores the stored normal SV and hides the channel's async step
                // editor.
                if (myInit.Modes[id].Equals("PROGRAM"))
                {
                    myInit.Modes[id] = "NORMAL";
                    myPannel.eachPanel[id].Set_Counter(" ");
                    myPannel.eachPanel[id].Set_SV(Lib.Get_Val(myInit.SVn[id], -999.9f));
                    myPannel.AsyncCtrl[id].Hide();
                }
                else
                {
                    // The SV is kept with one decimal, so 25.04 is stored as "25.0" and
                    // redisplayed that way; -999.9 is used when the text can't be read.
                    float sv = Lib.Get_Val(myPannel.eachPanel[id].Get_SV(), -999.9f);
                    myInit.SVn[id] = sv.ToString("F1");
                    myPannel.eachPanel[id].Set_SV(Lib.Get_Val(myInit.SVn[id], -999.9f));
                    myCommand.Set_sdSV(id, sv);
                }
                myPannel.eachPanel[id].setBtn.Set_Act(true);
                myPannel.eachPanel[id].stepBtn.Set_Act(false);
            }
        }

        /// <summary>
        /// Switches a channel from NORMAL to PROGRAM, loading its first step, and always opens its
        /// async step editor.
        /// </summary>
        private void StepBtn_Click(object sender, EventArgs e)
        {
            int id = ((ButtonWrap)sender).Get_Ch();
            if (myPannel.eachPanel[id].stepBtn.Get_Ena())
            {
                if (myInit.Modes[id].Equals("NORMAL"))
                {
                    myInit.Modes[id] = "PROGRAM";
                    myPannel.eachPanel[id].Show_AsyncStep();
                    myPannel.eachPanel[id].Set_PanelColor(id);

                    // The first step time is stored in minutes and the counter takes seconds, so
                    // "5" starts the counter at 300.
                    myPannel.Set_Counter(id, Lib.Get_Val(myInit.Tm[id, 0], 0) * 60);
                    myPannel.eachPanel[id].Set_SV(Lib.Get_Val(myInit.SVs[id, 0], -999.9f));
                }

                myPannel.eachPanel[id].setBtn.Set_Act(false);
                myPannel.eachPanel[id].stepBtn.Set_Act(true);
                myPannel.AsyncCtrl[id].Select_Row();
                myPannel.AsyncCtrl[id].Show();
            }
        }

        /// <summary>
        /// Dispatches the six grid buttons by reference; a disabled button does nothing.
        /// </summary>
        private void CtrlBtns_Click(object sender, EventArgs e)
        {
            myPannel.SyncCtrl.TopMost = false;//SyncCtrlだけ画面が浮くので暫定処置．
            if (sender.Equals(myBtns[0, 0]))
            {
                if (myBtns[0, 0].Get_Ena()) { Show_SettingComm(); }
            }
            else if (sender.Equals(myBtns[0, 1]))
            {
                if (myBtns[0, 1].Get_Ena())
                {
                    // Disconnecting while control runs asks for confirmation first; Cancel leaves
                    // the connection as is.
                    if (!myInit.CtrlMode.Equals("Monitor") && myStat.Get_Run())
                    {
                 if (MessageBox.Show("PCからの通信が切れると\n\rPCから制御が中断されます。", "質問",
                         MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                        {
                            return;
                        }
                    }
                    mySCI.Show();
                    // Ev.Connect connects from Noconnect and disconnects from any other state, so
                    // the same button toggles.
                    Driven(Ev.Connect);
                }
            }
            else if (sender.Equals(myBtns[1, 0]))
            {
                if (myBtns[1, 0].Get_Ena()) { Show_SettingREC(); }
            }
            else if (sender.Equals(myBtns[1, 1]))
            {
                if (myBtns[1, 1].Get_Ena())
                {
                    Togle_REC();
                }
            }
            else if (sender.Equals(myBtns[2, 0]))
            {
                // Holding Alt opens the serial debug window instead of the information window.
                if ((Control.ModifierKeys & Keys.Alt) == Keys.Alt)
                {
                    Console.WriteLine("Altキーが押されています。");
                    CommDebag();
                }
                else
                {
                    // The information window is reused unless it was never made or has been
                    // disposed.
                    if (myInf_Form == null || myInf_Form.IsDisposed)
                    {
                        myInf_Form = new Information_Form(Version, myFile.ShowHis);
                    }
                    myInf_Form.Show();
                }
            }
            else if (sender.Equals(myBtns[2, 1]))
            {
                MainForm_Close();
            }
        }

        /// <summary>
        /// Both comm buttons stay disabled until SubFormClosed handles the settings window's Closed
        /// event.
        /// </summary>
        private void Show_SettingComm()
        {
            myBtns[0, 0].Set_Ena(false);
            myBtns[0, 1].Set_Ena(false);

            // The port list is read only when the window is created, so a reused window keeps its
            // earlier list.
            if (mySettingCommForm == null || mySettingCommForm.IsDisposed)
            {
                string[] ports = SerialPort.GetPortNames();
                mySettingCommForm = new SettingComm_Form(myInit, ports);
            }
            mySettingCommForm.Owner = this;                               //オーナーフォーム指定      
            mySettingCommForm.ControlBox = false;                         //コントロールボックス非表示
            mySettingCommForm.Closed += new EventHandler(SubFormClosed);
            mySettingCommForm.Show();
        }

        /// <summary>
        /// While [1,0] is active (recording), it copies the log file and appends the result to the
        /// status line instead of opening settings.
        /// </summary>
        private void Show_SettingREC()
        {
            if (myBtns[1, 0].Get_Act())
            {
                string dat = myFile.Make_CopyLogFile(myInit);
                StatInfoTb.Text = StatInfoTb.Text + " Copy Logger" + dat;
            }
            else
            {
                // Both record buttons stay disabled until the settings window closes.
                if (mySettingREC_Form == null || mySettingREC_Form.IsDisposed)
                {
                    mySettingREC_Form = new SettingREC_Form(myInit);
                    mySettingREC_Form.Owner = this;                               //オーナーフォーム指定      
                    mySettingREC_Form.ControlBox = false;                         //コントロールボックス非表示
                    mySettingREC_Form.Closed += new EventHandler(SubFormClosed);
                }
                mySettingREC_Form.Show();
                myBtns[1, 0].Set_Ena(false);
                myBtns[1, 1].Set_Ena(false);
            }
        }

        /// <summary>
        /// [1,1]'s active face marks recording; both record buttons switch together.
        /// </summary>
        private void Togle_REC()
        {
            if (myBtns[1, 1].Get_Act()) //[記録中]だったら
            {
                myFile.Close_LogFile();
                myStat.Set_REC(false);

                myBtns[1, 0].Set_Act(false);
                myBtns[1, 1].Set_Act(false);

                StatInfoTb.Text = myStat.Get_Text();
            }
            else
            {
                // Recording starts only if the log file opens; otherwise nothing changes.
                if (myFile.Open_LogFile(ChCnt, myInit))
                {
                    myStat.Set_REC(true);
                    myStat.Set_RecFile(myInit.RecFile);

                    myBtns[1, 0].Set_Act(true);
                    myBtns[1, 1].Set_Act(true);

                    StatInfoTb.Text = myStat.Get_Text();
                }
            }
        }

        /// <summary>
        /// Opens the port directly; while the debug window is open, serial events go to it instead
        /// of the state machine.
        /// </summary>
        private void CommDebag()
        {
            if (mySCI.Port_Open(myInit) != LORRIRIA_Comm.ER.ER_OK)
            {
                return;
            }
            // The Closed handler is attached only when the window is created.
            if (myCommDebag == null || myCommDebag.IsDisposed)
            {
                myCommDebag = new CommDebagForm(myInit, mySCI);
                myCommDebag.Owner = this;                               //オーナーフォーム指定      
                myCommDebag.Closed += new EventHandler(SubFormClosed);
            }
            myCommDebag.Show();
        }

        /// <summary>
        /// Asks for confirmation when connected, or else when recording; Close then runs
        /// MainForm_FormClosing.
        /// </summary>
        private void MainForm_Close()
        {
            if (myStat.Get_Connect()) //[通信中]だったら
            {
                if (MessageBox.Show("終了しますか？", "[通信中]", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return;
                }
            }
            else if (myStat.Get_REC()) //[記録中]だったら
            {
                if (MessageBox.Show("終了しますか？", "[記録中] ", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return;
                }
            }
            Close();
        }

        /// <summary>
        /// After confirmation, clears the graph data and restarts the display counter.
        /// </summary>
        private void LoggClear(object sender, EventArgs e)
        {
            if (MessageBox.Show("メモリーの容量確保のため\n\r表示用のデータをクリアします。", "[確認]", MessageBoxButtons.YesNo) == DialogResult.No)
            {
                return;
            }
            myLogger.Init(ChCnt);
            myDrawGrap.Xofs = 0;
            // The counter is set to -1 and displayed immediately.
            myOneSec.Counter = -1;
            CntTb.myText.Text = myOneSec.Get_Counter();
            myDrawGrap.myTime.Refresh();
            myDrawGrap.myAxis.Refresh();
        }

        /// <summary>
        /// Each cycle timer tick becomes one Ev.Cyclic for the current state.
        /// </summary>
        private void CmdCycTimerTick(object sender, EventArgs e)
        {
            Driven(Ev.Cyclic);
        }

        /// <summary>
        /// With no debug window, only a "Fail_Recv" message drives Ev.RcvFail; other messages are
        /// ignored.
        /// </summary>
        private void CommRcvFail_Event(object sender, CommFailEventArgs e)
        {
            if (myCommDebag == null || myCommDebag.IsDisposed)
            {
                if (e.Message.Equals("Fail_Recv"))
                {
                    Driven(Ev.RcvFail);
                }
            }
            else
            {
                myCommDebag.Fail_Recv();
            }
        }

        /// <summary>
        /// Pieces of received data are accumulated by Is_RcvFull, and only a complete frame is
        /// shown in the comm window and driven as Ev.Recived.
        /// </summary>
        private void CommRecved_Event(object sender, CommRecvEventArgs e)
        {
            if (myCommDebag == null || myCommDebag.IsDisposed)
            {
                bool tohoFlag = SettingComm_Form.Is_Toho(myInit.Protocol);
                if (myCommand.Is_RcvFull(tohoFlag, e.msg))
                {
                    byte[] recv = myCommand.Get_RcvBuff();
                    int recvLen = myCommand.Get_RcvBuffLen();
                    mySCI.myLab[1, 1].Lab.Text = Command.Get_Enc(recvLen, recv);
                    mySCI.myLab[1, 1].Lab.Refresh();
                    Driven(Ev.Recived);
                }
            }
            else
            {
                // The debug window gets the raw text and its byte form, one byte per character.
                myCommDebag.Set_richText(e.msg);
                int len = e.msg.Length;
                byte[] bbuf = new byte[len];
                Lib.String_to_ByteDim(len, e.msg, bbuf);
                myCommDebag.Disp_Recv(len, bbuf);
            }
        }

        /// <summary>
        /// Selectting has no case in Driven, so every event is ignored in that state.
        /// </summary>
        public enum St { Noconnect, Connecting, Connected, Selectting, Timeout };
        public enum Ev { Connect, Cyclic, Recived, RcvFail };
        /// <summary>
        /// Two-level dispatch on the current state and the event; every handler it calls may change
        /// Stat, and event/state pairs without a case do nothing.
        /// </summary>
        public void Driven(Ev ev)
        {
            switch (Stat)
            {
                // When disconnected only Ev.Connect acts; cyclic, receive and failure events are
                // dropped.
                case St.Noconnect:
                    switch (ev)
                    {
                        case Ev.Connect:
                            Noconnect_Connect();
                            break;					//MTI通信を開始する．
                        default:
                            break;
                    }
                    break;

                case St.Connecting://接続中
                    switch (ev)
                    {
                        case Ev.Connect:
                            Connecting_Disconnect();
                            break;					//[切断]に移る．
                        case Ev.Cyclic:
                            Connecting_Cyclic();
                            break;                  //同一CH(PV)を,応答が来るまで送る
                        case Ev.Recived:
                            Connecting_Recved();
                            break;
                        case Ev.RcvFail:
                            Connecting_RcvFail();
                            break;					//[切断]にたどる．
                        default:
                            break;
                    }
                    break;

                case St.Connected:      //通信中
                    switch (ev)
                    {
                        case Ev.Connect:
                            Connected_Disconnect();
                            break;					//[切断]へ移る．
                        case Ev.Cyclic:
                            Connected_Cyclic();
                            break;					//Polling/Run/STEPの状態に応じて，CHを更新して送信
                        case Ev.Recived:
                            Connected_Recved();
                            break;
                        case Ev.RcvFail:
                            Connected_RcvFail();
                            break;					//[切断]にたどる．
                        default:
                            break;
                    }
                    break;

                case St.Timeout://タイムアウト
                    switch (ev)
                    {
                        case Ev.Connect:
                            Timeout_Disconnect();
                            break;					//[切断]に移る．
                        case Ev.Cyclic:
                            Timeout_Cyclic();
                            break;
                        case Ev.Recived:
                            Timeout_Recved();
                            break;
                        case Ev.RcvFail:
                            Timeout_RcvFail();
                            break;					//[切断]に移る．
                        default:
                            break;
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
