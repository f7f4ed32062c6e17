/*
 * Builds the main window and its widget layout and wires every event the rest of the class
 * handles. The constructor creates the data logger, one-second clock, file manager, command
 * builder and serial-comm window, all sharing one InitialFile. It positions the window from saved
 * settings, builds the five channel panels, mode combo, Run/Stop button, counter box, a 3x2 button
 * grid and status/alarm boxes, then opens the graph window. It leaves the command cycle timer
 * stopped until a connection starts. On closing, it writes window geometry back to InitialFile,
 * saves it, and closes history and log files.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlleLix
{
    partial class MainForm : Form
    {
        #region Declaration
        /// <summary>
        /// Data logger sized for ChCnt channels; OneSec_Cyclic adds a PV row to it each second and
        /// the graph form draws from it.
        /// </summary>
        private readonly DataLogger myLogger;
        private readonly FileManager myFile;

        /// <summary>
        /// Settings object shared by reference with the file manager, command builder, comm window
        /// and panels, so changes made here are seen by all of them and persisted by Save on close.
        /// </summary>
        private readonly InitialFile myInit = new InitialFile();
        private readonly StatusManager myStat = new StatusManager();
        /// <summary>
        /// Wraps a WinForms Timer and raises CyclicEvent, handled by OneSec_Cyclic for logging and
        /// graph drawing.
        /// </summary>
        private readonly OneSecClock myOneSec;
        
        /// <summary>
        /// Channel count used to size every per-channel array and loop in the class; the
        /// per-channel arrays below are sized from this same constant.
        /// </summary>
        public const int ChCnt = 5;

        private readonly LORRIRIA_Comm mySCI;
        private readonly Command myCommand;

        /// <summary>
        /// Current state of the connection state machine driven by Driven; its default value is
        /// Noconnect, the first enum member.
        /// </summary>
        private St Stat;
        /// <summary>
        /// Set false by Send before each request and set by Recived from the parse result, so each
        /// cyclic tick can tell whether the last request was answered.
        /// </summary>
        private bool RcvFlag;
        /// <summary>
        /// Consecutive cyclic ticks without a reply; reset to 0 on each answered tick.
        /// </summary>
        private int RcvErrCnt;
        /// <summary>
        /// Stays false until the main form closes; the comm and graph windows cancel their own
        /// closing while it is false.
        /// </summary>
        private bool Close_Flag;
        #endregion
        
        #region Forms
        private readonly ControlPannel myPannel;
        private SettingComm_Form mySettingCommForm;
        private SettingREC_Form mySettingREC_Form;

        private Grap_Form myDrawGrap;
        private Information_Form myInf_Form;
        private CommDebagForm myCommDebag;

        /// <summary>
        /// Run/Stop toggle; stays disabled until a reply enables it in Connected_Cyclic.
        /// </summary>
        private readonly ButtonWrap RunStopBtn;
        /// <summary>
        /// Button grid indexed [column, row]: [0,0] comm settings, [0,1] connect/disconnect, [1,0]
        /// record settings or copy, [1,1] record start/stop, [2,0] information, [2,1] exit.
        /// </summary>
        private readonly ButtonWrap[,] myBtns = new ButtonWrap[3, 2];

        private readonly TextWrap CntTb;
        private readonly TextBox StatInfoTb;
        /// <summary>
        /// One alarm line per channel, passed to the receive parser in Recived.
        /// </summary>
        private readonly TextBox[] AlarmInfoTb = new TextBox[ChCnt];
        #endregion

        private const string Version = "Ver.1.10";


        #region LibraryForm
        private readonly ComboBox CtrlComb;
        #endregion

        public MainForm()       //コンストラクタ
        {
            //クラス参照
            myLogger = new DataLogger(ChCnt);
            myOneSec = new OneSecClock(new Timer());
            myOneSec.CyclicEvent += new OneSecClock.CyclicEventHandler(OneSec_Cyclic);

            myFile = new FileManager(myInit);

            myCommand = new Command(myInit);
            mySCI = new LORRIRIA_Comm(myInit);


            mySCI.CommFailEvent += new LORRIRIA_Comm.CommFailEventHandler(CommRcvFail_Event);
            mySCI.CommRecvedEvent += new LORRIRIA_Comm.CommRecvedEventHandler(CommRecved_Event);
            mySCI.FormClosing += new FormClosingEventHandler(SCI_FormClosing);

            //前処理
            MaximizeBox = false;
            StartPosition = FormStartPosition.Manual;
            // Lib.Get_Val falls back to the second argument when the stored setting can't be used,
            // so the window starts at (10,10) with size 100x100 then.
            Location = new Point(Lib.Get_Val(myInit.MainForm_Xpos, 10),
                                 Lib.Get_Val(myInit.MainForm_Ypos, 10));
            Size = new Size(Lib.Get_Val(myInit.MainForm_WW, 100),
                            Lib.Get_Val(myInit.MainForm_HH, 100));
            Icon = new Icon("Graph\\EPMon.ico");
            Text = "ESMon for LORRIRIA [ " + myInit.Port + "]";

            this.DoubleBuffered = true;
            FormClosing += new FormClosingEventHandler(MainForm_FormClosing);
            SizeChanged += new EventHandler(MainForm_SizeChange);

            // When the Control setting isn't "true", the mode combo and Run/Stop button are never
            // added, so the panel group narrows by 40 px (330 to 290) and the counter box shifts
            // left from x=200 to x=160.
            int ofs = (myInit.Control.Equals("true")) ? 0 : 40;

            GroupBox myPannelGrp = new GroupBox();
            myPannelGrp.Location = new Point(10, 10);
            myPannelGrp.Size = new Size(330 - ofs, 445);
            myPannelGrp.BackColor = Color.DarkGray;
            this.Controls.Add(myPannelGrp);

            myPannel = new ControlPannel(myInit);

            //以下は,SyncCtrlパネルの[Update]ボタン用
            myPannel.SyncCtrl.Update.Click += new EventHandler(SyncCtrlForm_BtnClick);

            // Each channel panel's group goes into the shared group box, and its step timer, set
            // timer and buttons all share one handler per kind; the handlers recover the channel
            // from the sender.
            for (int ch = 0; ch < ChCnt; ch++)
            {
                myPannelGrp.Controls.Add(myPannel.eachPanel[ch].myGroup);

                myPannel.eachPanel[ch].StepTimer.Tick += new EventHandler(CtrlPanel_StepTimerTick);
                myPannel.eachPanel[ch].SetTimer.Tick += new EventHandler(CtrlPanel_SetTimerTick);

                myPannel.eachPanel[ch].stepBtn.Click += new EventHandler(StepBtn_Click);
                myPannel.eachPanel[ch].setBtn.Click += new EventHandler(SetBtn_Click);
            }

            //モード選択
            CtrlComb = new ComboBox();
            CtrlComb.Size = new Size(110, 25);
            CtrlComb.Location = new Point(10, 415);
            CtrlComb.Font = new Font("Arial", 12);
            CtrlComb.Items.Clear();
            // nindx stays 0 when the saved CtrlMode matches none of the mode names, so the first
            // mode is selected.
            int nindx = 0;
            for (int i = 0; i < InitialFile.CtrlModeName.Length; i++)
            {
                CtrlComb.Items.Add(InitialFile.CtrlModeName[i]);
                if (InitialFile.CtrlModeName[i].Equals(myInit.CtrlMode))
                {
                    nindx = i;
                }
            }
            CtrlComb.SelectedIndex = nindx;
            // Index 1 is the mode for which the sync-step window is shown at start-up;
            // ComboBox_SelectedIndexChanged shows the same window for "Sync-2Step".
            if (nindx == 1)
            {
                myPannel.SyncCtrl.Show();
                myPannel.SyncCtrl.TopMost = true;        //他の画面の後ろに行かないように
            }
            // Without control rights the combo has no change handler and the status always reports
            // Monitor, whatever mode was saved.
            if (myInit.Control.Equals("true"))
            {
                CtrlComb.SelectedIndexChanged += new EventHandler(ComboBox_SelectedIndexChanged);
                myPannelGrp.Controls.Add(CtrlComb);
                myStat.Set_CtrlMode((InitialFile.CtrlModeNum)nindx);
            }
            else
            {
                myStat.Set_CtrlMode(InitialFile.CtrlModeNum.Monitor);
            }

            //制御開始・終了
            RunStopBtn = new ButtonWrap(myInit.Language, 128, 410);
            // First caption/colours are the inactive face, second the active face;
            // Set_Ena_Act(false,false) starts it disabled and inactive.
            RunStopBtn.Set("Run", Color.Black, Color.LightBlue,
                              "Stop", Color.Black, Color.LightPink);

            RunStopBtn.Set_Ena_Act(false, false);
            RunStopBtn.Click += new EventHandler(RunStop_Click);
            if (myInit.Control.Equals("true"))
            {
                myPannelGrp.Controls.Add(RunStopBtn);
            }

            //Cnt_TB
            CntTb = new TextWrap(new TextBox(), 200 - ofs, 410, 120, 30,
                                    new Font(Language.Get_Font(myInit.Language), 14));
            myPannelGrp.Controls.Add(CntTb.myText);

            // indx counts down each column first, so it equals ww*2+hh: [0,1] gets 1, [1,0] gets
            // 2, [2,1] gets 5.
            int indx = 0;
            for (int ww = 0; ww < 3; ww++)
            {
                for (int hh = 0; hh < 2; hh++)
                {
                    if (myInit.Control.Equals("true"))
                    {
                        // With control rights buttons are at x = 25, 123, 221; without, at x = 10,
                        // 104, 198; rows are at y = 465 and 502.
                        myBtns[ww, hh] = new ButtonWrap(indx, myInit.Language, 25 + ww * 98, 465 + hh * 37, 90);
                    }
                    else
                    {
                        myBtns[ww, hh] = new ButtonWrap(indx, myInit.Language, 10 + ww * 94, 465 + hh * 37, 90);
                    }
                    myBtns[ww, hh].Click += new EventHandler(CtrlBtns_Click);
                    this.Controls.Add(myBtns[ww, hh]);
                    indx++;
                }
            }
            // Each Set takes enabled and active flags followed by the inactive and active faces;
            // only [1,1] starts disabled, and SubFormClosed or Connecting_Cyclic later enables it.
            myBtns[0, 0].Set(true, false, "通信設定", Color.Black, Color.LightGray,
                                          "通信設定", Color.Black, Color.LightGray);
            myBtns[0, 1].Set(true, false, "通信接続", Color.Black, Color.LightBlue,
                                          "通信遮断", Color.Black, Color.LightPink);
            myBtns[1, 0].Set(true, false, "記録設定", Color.Black, Color.LightBlue,
                                          "記録複製", Color.Black, Color.LightPink);
            myBtns[1, 1].Set(false, false, "記録開始", Color.Black, Color.LightBlue,
                                           "記録停止", Color.Black, Color.LightPink);
            myBtns[2, 0].Set(true, false, "お知らせ", Color.Black, Color.LightGray,
                                          "お知らせ", Color.Black, Color.LightGray);
            myBtns[2, 1].Set(true, false, "終了", Color.Black, Color.LightGray,
                                          "終了", Color.Black, Color.LightGray);


            //情報表示
            StatInfoTb = new TextBox();
            // Width - 40 is reapplied in MainForm_SizeChange so the boxes track the window width.
            StatInfoTb.Location = new Point(10, 540);
            StatInfoTb.Size = new Size(Width - 40, 20);
            StatInfoTb.ReadOnly = true;
            this.Controls.Add(StatInfoTb);
            StatInfoTb.Text = myStat.Get_Text();

            for (int ch = 0; ch < ChCnt; ch++)
            {
                // Alarm boxes are created even without control rights, because MainForm_SizeChange
                // resizes them and Recived passes them to the parser; they are only added to the
                // form when Control is "true".
                AlarmInfoTb[ch] = new TextBox();
                AlarmInfoTb[ch].Location = new Point(10, 570 + 20 * ch);
                AlarmInfoTb[ch].Size = new Size(Width - 40, 20);
                if (myInit.Control.Equals("true"))
                {
                    this.Controls.Add(AlarmInfoTb[ch]);
                }
            }

            //Frcs
            Label reset = new Label();
            // A label placed far outside the client area is made the active control so no visible
            // control holds the initial focus.
            reset.Location = new Point(5000, 5000);
            this.Controls.Add(reset);
            this.ActiveControl = reset;

            // The graph window is opened once here and kept for the form's life; its closing is
            // cancelled until Close_Flag is set.
            myDrawGrap = new Grap_Form(myInit, myLogger);
            myDrawGrap.BtnClear.Click += new EventHandler(LoggClear);
            myDrawGrap.FormClosing += new FormClosingEventHandler(DrawGrap_FormClosing);
            myDrawGrap.Show();

            // The timer ends up stopped with an interval from SamplingPeriod (default 100 ms);
            // Noconnect_Connect sets the interval again and starts it.
            CmdCycTimer.Enabled = true;
            CmdIntr = Lib.Get_Val(myInit.SamplingPeriod, 100);
            CmdCycTimer.Interval = CmdIntr;
            CmdCycTimer.Tick += new EventHandler(CmdCycTimerTick);
            CmdCycTimer.Stop();

            for (int ch = 0; ch < ChCnt; ch++)
            {
                ConnectCnt[ch] = 0;
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these three are ready when the
        /// constructor uses them.
        /// </summary>
        private Timer CmdCycTimer = new Timer();
        private int CmdIntr = 100;
        /// <summary>
        /// Per-channel count handed to the receive parser; cleared here and again when a timeout
        /// recovers.
        /// </summary>
        private int[] ConnectCnt = new int[ChCnt];
    
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Setting this first lets the comm and graph windows' closing handlers allow their
            // close once the main form goes.
            Close_Flag = true;//自画面をクリックした後の”Cancel”を回避するフラグ．
            // The port is closed only while the status says connected.
            if (myStat.Get_Connect())
            {
                mySCI.Close();
            }

            // Every geometry value must be assigned before myInit.Save below, or it would not
            // reach the settings file.
            myInit.MainForm_WW = Width.ToString();
            myInit.MainForm_HH = Height.ToString();

            myInit.MainForm_Xpos = Location.X.ToString();
            myInit.MainForm_Ypos = Location.Y.ToString();

            myInit.GraphForm_WW = myDrawGrap.Width.ToString();
            myInit.GraphForm_HH = myDrawGrap.Height.ToString();

            myInit.GraphForm_Xpos = myDrawGrap.Location.X.ToString();
            myInit.GraphForm_Ypos = myDrawGrap.Location.Y.ToString();


            myInit.SyncStepForm_Xpos = myPannel.SyncCtrl.Location.X.ToString();
            myInit.SyncStepForm_Ypos = myPannel.SyncCtrl.Location.Y.ToString();

            myInit.VrtCommForm_Xpos = mySCI.Location.X.ToString();
            myInit.VrtCommForm_Ypos = mySCI.Location.Y.ToString();


            for (int ch = 0; ch < ChCnt; ch++)//Asyncが画面が表示されている間に[x]で閉じた場合だけ有効
            {
                myInit.StepForm_Xpos[ch] = myPannel.AsyncCtrl[ch].Location.X.ToString();
                myInit.StepForm_Ypos[ch] = myPannel.AsyncCtrl[ch].Location.Y.ToString();
                myPannel.AsyncCtrl[ch].Update_Value();
            }

            // Save runs after all positions and the async step values have been written into
            // myInit.
            myInit.Save();  //ini.txtへの書き込み

            // The history file is always closed; the log file only while recording, which also
            // clears the recording flag.
            myFile.Close_HisFile();
            if (myStat.Get_REC())
            {
                myFile.Close_LogFile();
                myStat.Set_REC(false);
            }
        }
    }
}
