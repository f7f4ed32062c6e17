/*
 * Implements the serial connection state machine handlers that Driven calls, plus the request
 * senders. Connecting opens the port and checks channels 0 to ChCnt-1 one by one on each cycle
 * tick, then starts control (unless Monitor), sends the first polling request and enters
 * Connected. In Connected each answered tick picks the next channel/command; repeated silence
 * moves to Timeout, which rechecks every channel before returning to Connected. RcvFlag,
 * RcvErrCnt, Stat and the channel/command cursor inside myCommand are the state shared across
 * ticks, and every failure path ends in Connect_Disconnect, which returns to Noconnect.
 */
using System;

namespace AlleLix
{
    partial class MainForm
    {
        #region ConnectCtrlProcess
        /// <summary>
        /// If the port fails to open the state stays Noconnect and nothing else changes.
        /// </summary>
        private void Noconnect_Connect()
        {
            if (mySCI.Port_Open(myInit) != LORRIRIA_Comm.ER.ER_OK)
            {
                return;
            }

            // The receive buffer and channel cursor are reset so the check sequence starts cleanly
            // at channel 0.
            myCommand.Clear_Rcv();
            myCommand.Set_Ch(0);
            // A failed first send tears the partial connection down through Connect_Disconnect
            // rather than leaving the port open.
            if (Send_CheckReq(0) != LORRIRIA_Comm.ER.ER_OK)
            {
                Connect_Disconnect();
                return;
            }
            RcvErrCnt = 0;
            // The cycle timer paces every later request; each Tick becomes an Ev.Cyclic through
            // CmdCycTimerTick.
            CmdCycTimer.Interval = Lib.Get_Val(myInit.SamplingPeriod, 200);
            CmdCycTimer.Start();

            myBtns[0, 0].Set_Ena(false);
            myBtns[0, 1].Set_Ena_Act(true, true);

            // The mode can't be changed while connected; Connect_Disconnect re-enables the combo.
            CtrlComb.Enabled = false;
            if (myInit.CtrlMode.Equals("Async-Ctrl"))
            {
                myPannel.Fixed_SetStep();
            }

            Stat = St.Connecting;
        }

        private void Connecting_Disconnect()
        {
            Connect_Disconnect();
        }

        /// <summary>
        /// Runs on each cycle tick while channels are being checked one at a time.
        /// </summary>
        private void Connecting_Cyclic()
        {
            // No reply since the last send: the same channel is resent, and the third consecutive
            // silent tick (counter 1, 2, 3 > 2) disconnects.
            if (!RcvFlag)
            {
                RcvErrCnt++;
                if (RcvErrCnt > 2)
                {
                    Connect_Disconnect();
                    return;
                }
                int ch = myCommand.Get_Ch();
                if (Send_CheckReq(ch) != LORRIRIA_Comm.ER.ER_OK)
                {
                    Connect_Disconnect();
                }
                return;
            }

            // A reply arrived, so the cursor moves on; with ChCnt 5 the channels 0 to 4 are
            // checked and Add_Ch returning 5 ends the check.
            RcvErrCnt = 0;     //通信成功
            int nch = myCommand.Add_Ch();
            if (nch < ChCnt)
            {
                if (Send_CheckReq(nch) != LORRIRIA_Comm.ER.ER_OK)
                {
                    Connect_Disconnect();
                }
                return;
            }
            // All channels answered; in a control mode Start_Control queues the run command before
            // polling begins.
            if (!myInit.CtrlMode.Equals("Monitor"))
            {
                Start_Control();
            }
            // Polling starts from channel 0, command 0, and Connected_Cyclic advances from there.
            myCommand.Set_Ch(0);
            myCommand.Set_Cd(0);
            if (Send_PollingReq(0, 0) != LORRIRIA_Comm.ER.ER_OK)
            {
                Connect_Disconnect();
                return;
            }
            // The one-second clock starts only after a full check, so logging and the graph begin
            // once connected.
            myOneSec.myTimer.Start();
            myStat.Set_TimerRun(true);
            myBtns[1, 1].Set_Ena(true);
            myStat.Set_Connect(true);
            StatInfoTb.Text = myStat.Get_Text();
            Stat = St.Connected;
        }

        private void Connecting_Recved()
        {
            Recived();
        }

        private void Connecting_RcvFail()
        {
            Connect_Disconnect();
        }

        private void Connected_Disconnect()
        {
            Connect_Disconnect();
        }

        /// <summary>
        /// Runs on each cycle tick while connected: resends on silence, otherwise picks and sends
        /// the next request.
        /// </summary>
        private void Connected_Cyclic()
        {
            if (!RcvFlag)
            {
                RcvErrCnt++;
                // The fifth consecutive silent tick (counter > 4) drops to Timeout; earlier silent
                // ticks resend the same channel and command.
                if (RcvErrCnt > 4)
                {
                    // The Timeout state restarts the per-channel check at channel 0, like the
                    // initial connection.
                    myCommand.Clear_Rcv();
                    myCommand.Set_Ch(0);
                    if (Send_CheckReq(0) != LORRIRIA_Comm.ER.ER_OK)
                    {
                        Connect_Disconnect();
                        return;
                    }
                    RcvErrCnt = 0;
                    RunStopBtn.Set_Ena(false);

                    myStat.Set_Connect(false);
                    StatInfoTb.Text = myStat.Get_Text();
                    mySCI.ErrMsgBox.Show_Message("Comm Port Error", "MTI無応答");

                    myPannel.Clear_PV();
                    myPannel.Clear_SV();
                    // The port stays open and the cycle timer keeps running, so Timeout_Cyclic
                    // keeps retrying.
                    Stat = St.Timeout;
                }
                else
                {
                    int ch = myCommand.Get_Ch();
                    int cd = myCommand.Get_Cd();
                    if (Send_Req(ch, cd) != LORRIRIA_Comm.ER.ER_OK)
                    {
                        Connect_Disconnect();
                    }
                }
            }
            else
            {
                RcvErrCnt = 0;     //通信成功
                // The protocol flag changes how Command builds and reads frames, so it is reread
                // from settings on every tick.
                bool tohoFlag = SettingComm_Form.Is_Toho(myInit.Protocol);
                bool modeFlag = myInit.CtrlMode.Equals("Monitor");
                // After each good reply the Run/Stop button is refreshed: enabled when
                // Verify_CmdRun allows it and shown active when Get_Run reports running.
                if (!modeFlag)
                {
                    bool ena = myCommand.Verify_CmdRun();
                    bool act = myCommand.Get_Run(tohoFlag);
                    RunStopBtn.Set_Ena_Act(ena, act);
                }
                int ch;
                int cd;
                // In Monitor mode the loop body runs once; otherwise it keeps advancing while the
                // next command is not a polling command and Verify_Command returns true, stopping
                // on the first polling command or the first one Verify_Command rejects.
                do
                {
                    myCommand.Next_ChCmd(tohoFlag, !modeFlag);//Monitorモードは,False
                    ch = myCommand.Get_Ch();
                    cd = myCommand.Get_Cd();
                } while (!modeFlag && !myCommand.Is_Polling(tohoFlag, cd) && myCommand.Verify_Command(tohoFlag, ch, cd));
                if (Send_Req(ch, cd) != LORRIRIA_Comm.ER.ER_OK)
                {
                    Connect_Disconnect();
                }
            }
        }

        private void Connected_Recved()
        {
            Recived();
        }

        private void Connected_RcvFail()
        {
            Connect_Disconnect();
        }

        private void Timeout_Disconnect()
        {
            Connect_Disconnect();
        }

        /// <summary>
        /// Runs on each cycle tick after a timeout and returns to Connected only once every channel
        /// answers a check request again.
        /// </summary>
        private void Timeout_Cyclic()
        {
            int ch = 0 ;
            if (!RcvFlag)
            {
                RcvErrCnt++;
                // Every fifth silent tick restarts the check from channel 0 and resets the
                // counter, so the state can stay in Timeout indefinitely.
                if (RcvErrCnt > 4)
                {
                    myCommand.Set_Ch(0);
                    ch = myCommand.Get_Ch();
                    if (Send_CheckReq(ch) != LORRIRIA_Comm.ER.ER_OK)
                    {
                        Connect_Disconnect();
                    }
                    RcvErrCnt = 0;
                }
            }
            else
            {
                RcvErrCnt = 0;     //通信成功
                // Each reply moves the check to the next channel; ch reaching ChCnt means all
                // channels answered.
                ch = myCommand.Add_Ch();
                if (ch < ChCnt)
                {
                    if (Send_CheckReq(ch) != LORRIRIA_Comm.ER.ER_OK)
                    {
                        Connect_Disconnect();
                    }
                    return;
                }
                myCommand.Set_Ch(0);
                myCommand.Set_Cd(0);
                if (Send_PollingReq(0, 0)!=LORRIRIA_Comm.ER.ER_OK)
                {
                    Connect_Disconnect();
                    return;
                }
                // Recovery reports the connection again and clears the per-channel counts before
                // resuming Connected.
                myStat.Set_Connect(true);
                StatInfoTb.Text = myStat.Get_Text();
                mySCI.ErrMsgBox.Show_Message("Comm Port Recover", "MTI再接続成功");
                for (int i=0;i<ChCnt;i++)
                {
                    ConnectCnt[i] = 0;
                }
                Stat = St.Connected;
            }
        }

        private void Timeout_Recved()
        {
            Recived();
        }

        private void Timeout_RcvFail()
        {
            Connect_Disconnect();
        }
        #endregion

        #region Send
        /// <summary>
        /// Common teardown used by every failure path and the user's disconnect; it always ends in
        /// Noconnect.
        /// </summary>
        private void Connect_Disconnect()
        {
            // Stopping the timer first prevents further Cyclic events from sending on a port that
            // is being closed.
            CmdCycTimer.Stop();
            myPannel.Stop_Control();
            myPannel.Set_SyncStep(0);

            for (int ch=0;ch<ChCnt;ch++)
            {
                // Column 3 is the PV column that CtrlPanel_StepTimerTick fills in sync mode.
                myPannel.SyncCtrl.myView.Rows[ch].Cells[3].Value = "";
            }

            myPannel.Clear_PV();
            if (myInit.CtrlMode.Equals("Monitor")) { myPannel.Clear_SV(); }
            if (myInit.CtrlMode.Equals("Sync-2Step")) { myPannel.SyncCtrl.Set_Info(""); }

            // The end-of-transmission byte is sent only for the non-Toho protocol, and before the
            // port closes.
            if (!SettingComm_Form.Is_Toho(myInit.Protocol))
            {
                mySCI.Send_EOT();
            }
            System.Threading.Thread.Sleep(200);//100ms待ったら何故か動かなくなる．
            mySCI.Port_Close();
            // Settings and connect become usable again and the connect button shows its inactive
            // face.
            myBtns[0, 0].Set_Ena(true);
            myBtns[0, 1].Set_Ena_Act(true, false);

            RunStopBtn.Set_Ena(false);
            CtrlComb.Enabled = true;
            if (myInit.CtrlMode.Equals("Monitor"))
            {
                for (int ch = 0; ch < ChCnt; ch++)
                {
                    myPannel.eachPanel[ch].Set_PV(" ");
                    myPannel.eachPanel[ch].Set_SV(" ");
                }
            }
            myCommand.Clear_Rcv();
            myStat.Set_Connect(false);
            StatInfoTb.Text = myStat.Get_Text();
            // Async mode unlocks the step settings that Noconnect_Connect fixed.
            if (myInit.CtrlMode.Equals("Async-Ctrl"))
            {
                myPannel.Free_SetStep();
            }
            Stat = St.Noconnect;
        }
        #endregion

        #region Send Command
        /// <summary>
        /// Builds a frame into a 64-byte buffer; a non-positive length returns ER_Buff without
        /// sending, which callers treat as a failure and disconnect.
        /// </summary>
        private LORRIRIA_Comm.ER Send_CheckReq( int ch )
        {
            bool tohoFlag = SettingComm_Form.Is_Toho(myInit.Protocol);
            byte[] buff = new byte[64];
            int len = myCommand.Make_CheckReq(tohoFlag, ch, buff);
            if (len <= 0)
            {
                return LORRIRIA_Comm.ER.ER_Buff;
            }
            return Send(len, buff);
        }
        private LORRIRIA_Comm.ER Send_PollingReq(int ch, int cmd)
        {
            bool tohoFlag = SettingComm_Form.Is_Toho(myInit.Protocol);
            byte[] buff = new byte[64];
            int len = myCommand.Make_PollingReq(tohoFlag, ch, cmd, buff);
            if (len <= 0)
            {
                return LORRIRIA_Comm.ER.ER_Buff;
            }
            return Send(len, buff);
        }
        private LORRIRIA_Comm.ER Send_Req(int ch, int cmd)
        {
            bool tohoFlag = SettingComm_Form.Is_Toho(myInit.Protocol);
            byte[] buff = new byte[64];
            int len = myCommand.Make_CommandReq(tohoFlag, ch, cmd, buff);
            if (len <= 0)
            {
                return LORRIRIA_Comm.ER.ER_Buff;
            }
            return Send(len, buff);
        }
        #endregion

        /// <summary>
        /// Called for each complete received frame; the parse result becomes RcvFlag, which the
        /// next cycle tick checks.
        /// </summary>
        private void Recived()
        {
            bool tohoFlag = SettingComm_Form.Is_Toho(myInit.Protocol);
            // The parser gets the panels, alarm boxes, per-channel counts and file manager along
            // with the frame.
            RcvFlag = myCommand.Check_RcvData(tohoFlag, myPannel.eachPanel, AlarmInfoTb, ConnectCnt, myFile);
        }

        #region Send/Recv
        /// <summary>
        /// All request sends go through here, so each request starts with an empty receive buffer
        /// and RcvFlag false.
        /// </summary>
        private LORRIRIA_Comm.ER Send(int k, byte[] buff)
        {
            // Clearing before sending, not after, means a reply arriving quickly can't be wiped
            // out.
            myCommand.Clr_RcvBuff();
            RcvFlag = false;
            return mySCI.Send(k, buff);
        }
        #endregion


    }
}
