/*
 * A settings dialog for the serial link that edits an InitialFile in place. The static arrays hold
 * the allowed values; they fill the combo boxes, and Is_Toho uses one of them to recognise the
 * protocol. When Debag is "true", the dialog shows every line parameter plus the sampling period
 * and five rack addresses. Otherwise it shows only port and protocol, and the update button sets
 * the rest to 8 data bits, no parity, 9600 bps, BCC on and addresses 5 down to 1. Changes reach
 * myInit only through the 更新 button, and nothing here reopens the port.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace AlleLix
{
    class SettingComm_Form : Form
    {
        public static string[] Protocol = new string[] { "LORRIRIA-1000", "LORRIRIA-1100" };
        public static string[] DataLen = new string[] { "7", "8" };                         // "7"=の場合はParityを強制的にNon,担っている判断する
        public static string[] Parity = new string[] { "non", "odd", "even" };              // through parity
        public static string[] StopBit = new string[] { "1", "2" };
        public static string[] BCC = new string[] { "ON", "OFF" };

        /// <summary>
        /// Each rate is right-aligned to five characters, so 2400 becomes " 2400" while 19200 stays
        /// as it is. The update button stores this padded text in myInit.bps.
        /// </summary>
        public static string[] Baudrate = new string[] { string.Format("{0,5:d}", 2400),
                                                         string.Format("{0,5:d}", 4800),
                                                         string.Format("{0,5:d}", 9600),
                                                         string.Format("{0,5:d}", 19200)};
        /// <summary>
        /// True only for the exact text "LORRIRIA-1100"; the open routine skips the EOT and normal
        /// mode picks two stop bits for it.
        /// </summary>
        public static bool Is_Toho(string ss)
        {
            return (ss.Equals(Protocol[1]));
        }
        //====================================================
        InitialFile myInit;
        string[] portList;
        bool debag;
        /// <summary>
        /// Btn_Click reads the combos by fixed index: 0 port, 1 protocol, 2 data length, 3 parity,
        /// 4 stop bit, 5 bps, 6 BCC. Only 0 and 1 are created outside debag mode.
        /// </summary>
        ComboBox[] myComb = new ComboBox[7];
        NumericUpDown waitNumUpDown = new NumericUpDown();
        /// <summary>
        /// Slot i edits address i and sits beside the caption numbered 5 - i, so slot 0 is shown as
        /// 5.
        /// </summary>
        NumericUpDown[] addrNumUpDown = new NumericUpDown[5];
        Button[] buttons = new Button[2];
        //--------------
        public SettingComm_Form(InitialFile myInit, string[] portList)
        {
            // 【条件番号　設定】
            this.myInit = myInit;
            this.portList = portList;
            // The mode is set when the dialog is built. Btn_Click checks myInit.Debag again, so
            // both must agree for the combo indexes it reads to exist.
            if (myInit.Debag.Equals("true"))
                debag = true;
            else
                debag = false;
            // 【条件番号　設定】
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(Lib.Get_Val(myInit.SettingCommForm_Xpos, 110), Lib.Get_Val(myInit.SettingCommForm_Ypos, 110));
            if (debag)
            {
                this.Size = new System.Drawing.Size(460, 530);
            }
            else
            {
                this.Size = new System.Drawing.Size(350, 180);
            }
            this.Text = "Setting COMM";
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            //**************************************************
            Font ft = new Font("Arial", 13);

            // label
            int NoOfPeke = 5; // pekeの数
            string[] ss = new string[] { "Port: ", "Protocol: ", "Data length(Bit): ", "Parity: ",
                                          "Stop bit: ", "bps: ", "BCC: ", "Sampling period(msec): "};
            // Debag mode shows all eight captions, normal mode only Port and Protocol. The
            // narrower 90-pixel labels match the combo boxes, which move to x = 100.
            int j = debag ? ss.Length : 2;
            LabelWrap[] myLab = new LabelWrap[j];
            for (int i = 0; i < j; i++)
            {
                int w = debag ? 220 : 90;
                myLab[i] = new LabelWrap(new Label(), 10, 26 + i * 30, w, 25, ss[i],
                                                                  new Font(Language.Get_Font(myInit.Language), 12));
                this.Controls.Add(myLab[i].Lab);
            }
            if (debag)
            {
                int q = 0;
                // Address captions count down: q = 0 gives "5" and q = 4 gives "1", placed at y =
                // 272 + 30q to line up with addrNumUpDown[q]. They reuse myLab slots 0 to 4, which
                // only drops those references; the earlier labels stay on the form.
                for (int i = 0; i < 5; i++)
                {
                    string cc = "    " + (NoOfPeke - q).ToString() + "室 Address:";
                    myLab[i] = new LabelWrap(new Label(), 10, 272 + q * 30, 220, 25, cc,
                                                                 new Font(Language.Get_Font(myInit.Language), 12));
                    myLab[i].Lab.TextAlign = ContentAlignment.MiddleRight;
                    this.Controls.Add(myLab[i].Lab);
                    q++;
                }
            }
            // comboBox
            j = debag ? myComb.Length : 2;
            for (int i = 0; i < j; i++)
            {
                myComb[i] = new ComboBox();
                myComb[i].Size = new System.Drawing.Size(170, 25);
                myComb[i].Location = new Point(debag ? 230 : 100, 20 + i * 30);
                myComb[i].Font = ft;
                myComb[i].Items.Clear();
                this.Controls.Add(myComb[i]);
            }
            // Ｐｏｒｔ
            int xx = 0, mycomPort = -1;
            // An empty port list leaves the port combo empty and unselected, and Btn_Click then
            // keeps the saved port.
            if (portList.Length != 0)
            {
                for (int i = 0; i < portList.Length; i++)
                {
                    myComb[xx].Items.Add(portList[i]);
                    // Items are added in list order, so the selected index also indexes portList
                    // when saving. A saved port that is not in the list falls back to the first
                    // entry.
                    if (portList[i].Equals(myInit.Port))
                    {
                        mycomPort = i;
                    }
                }
                if (mycomPort != -1)
                {
                    myComb[xx].SelectedIndex = mycomPort;
                }
                else if (myComb[xx].Items.Count > 0)
                {
                    myComb[xx].SelectedIndex = 0;
                }
            }
            // Protocol 
            xx++;
            myComb[xx].Items.Add(Protocol[0]);
            myComb[xx].Items.Add(Protocol[1]);
            //************
            myComb[xx].SelectedIndex = (Is_Toho(myInit.Protocol)) ? 1 : 0;
            //************
            if (debag)
            {
                // data length
                xx++;
                // In each list below, ii stays 0 when the saved text matches no entry, so an
                // unknown value shows as the first option.
                int ii = 0;
                for (int i = 0; i < DataLen.Length; i++)
                {
                    myComb[xx].Items.Add(DataLen[i]);
                    if (myInit.DataLength.Equals(DataLen[i]))
                    {
                        ii = i;
                    }
                }
                myComb[xx].SelectedIndex = ii;
                // parity
                xx++;
                ii = 0; // initial 
                for (int i = 0; i < Parity.Length; i++)
                {
                    myComb[xx].Items.Add(Parity[i]);
                    if (myInit.Parity.Equals(Parity[i]))
                    {
                        ii = i;
                    }
                }
                myComb[xx].SelectedIndex = ii;

                // stopbit
                xx++;
                ii = 0; // initial 
                for (int i = 0; i < StopBit.Length; i++)
                {
                    myComb[xx].Items.Add(StopBit[i]);
                    if (myInit.StopBit.Equals(StopBit[i]))
                    {
                        ii = i;
                    }
                }
                myComb[xx].SelectedIndex = ii;

                // bps
                xx++;
                ii = 0;
                for (int i = 0; i < Baudrate.Length; i++)
                {
                    myComb[xx].Items.Add(Baudrate[i]);
                    // Compared as numbers through Lib.Get_Val rather than as text, because the
                    // list entries carry leading padding.
                    int bps = Lib.Get_Val(myInit.bps, 0);
                    int a = Lib.Get_Val(Baudrate[i], 0);
                    if (bps == a)
                        ii = i;
                }
                myComb[xx].SelectedIndex = ii;

                // BCC
                xx++;
                ii = 0;
                for (int i = 0; i < BCC.Length; i++)
                {
                    myComb[xx].Items.Add(BCC[i]);       // On is Usually
                    if (myInit.BCC.Equals(BCC[i]))
                    {
                        ii = i;
                    }
                }
                myComb[xx].SelectedIndex = ii;

                //--------------------------
                // Wait Time ms
                waitNumUpDown.Size = new System.Drawing.Size(80, 25);
                waitNumUpDown.Font = ft;
                waitNumUpDown.TextAlign = HorizontalAlignment.Right;
                waitNumUpDown.Location = new System.Drawing.Point(230, 230);
                // Sampling period runs from 50 to 1000 ms in steps of 50, with 100 as
                // Lib.Get_Val's fallback for the saved text.
                waitNumUpDown.Minimum = 50;
                waitNumUpDown.Maximum = 1000;
                waitNumUpDown.Increment = 50;
                waitNumUpDown.Value = Lib.Get_Val(myInit.SamplingPeriod, 100);
                this.Controls.Add(waitNumUpDown);

                //Rack Address
                for (int i = 0; i < 5; i++)
                {
                    addrNumUpDown[i] = new NumericUpDown();
                    addrNumUpDown[i].Size = new System.Drawing.Size(80, 25);
                    addrNumUpDown[i].Font = ft;
                    addrNumUpDown[i].TextAlign = HorizontalAlignment.Right;
                    addrNumUpDown[i].Location = new System.Drawing.Point(230, 272 + i * 30);
                    // Address i falls back to i when the saved text cannot be used, and the
                    // allowed range is 0 to 99.
                    addrNumUpDown[i].Value = Lib.Get_Val(myInit.Addrs[i], i);
                    addrNumUpDown[i].Minimum = 0;
                    addrNumUpDown[i].Maximum = 99;
                    this.Controls.Add(addrNumUpDown[i]);
                }
            }
            //btN
            for (int i = 0; i < 2; i++)
            {
                buttons[i] = new Button();
                // Two buttons, 更新 (update) and 閉じる (close), 140 pixels apart; their row moves with
                // the dialog height.
                int xxx = debag ? 100 + i * 140 : 50 + i * 140;
                int yyy = debag ? 440 : 90;
                buttons[i].Location = new System.Drawing.Point(xxx, yyy);
                buttons[i].Size = new System.Drawing.Size(100, 30);
                buttons[i].Font = new Font("ＭＳ ゴシック", 11, FontStyle.Bold);
                buttons[i].Click += new EventHandler(Btn_Click);
                this.Controls.Add(buttons[i]);

            }
            buttons[0].Text = "更新";
            buttons[1].Text = "閉じる";
            //***********************************************************

        }
        // eventHandler
        private void Btn_Click(object sender, EventArgs e)
        {
            // 【更新】
            if (sender.Equals(buttons[0]))            {
                // COM Port
                if (portList.Length != 0)
                {
                    // Needs a non-empty list, checked above, and an Owner, whose title is
                    // rewritten to show the port, or COM? when there are no ports.
                    myInit.Port = portList[myComb[0].SelectedIndex];
                    Owner.Text = "ESMon for LORRIRIA [ " + myInit.Port + "]";
                }
                else
                {
                    Owner.Text = "ESMon for LORRIRIA [ COM? ]";
                }
                // Protocol
                myInit.Protocol = myComb[1].SelectedItem.ToString();
                if (myInit.Debag.Equals("true"))
                {
                    myInit.DataLength = myComb[2].SelectedItem.ToString();
                    myInit.Parity = myComb[3].SelectedItem.ToString();
                    myInit.StopBit = myComb[4].SelectedItem.ToString();
                    myInit.bps = myComb[5].SelectedItem.ToString();
                    myInit.BCC = myComb[6].SelectedItem.ToString();
                    myInit.SamplingPeriod = waitNumUpDown.Value.ToString();
                    for (int i = 0; i < 5; i++)
                    {
                        myInit.Addrs[i] = addrNumUpDown[i].Value.ToString();
                    }
                }
                else
                {
                    // Ｍｙｎｅ形式に限定
                    myInit.DataLength = "8";
                    myInit.Parity = "non";
                    // Normal mode: LORRIRIA-1100 gets two stop bits, every other protocol one.
                    bool flag = Is_Toho(myInit.Protocol);
                    myInit.StopBit = (flag)? "2" : "1";
                    myInit.bps = "9600";
                    myInit.BCC = "ON";
                    int k = 5; // どこか１箇でもデータが拾えないとうまみがない
                    for (int i = 0; i < k; i++)
                    { // Address 5,4,3,２，１を使用する
                        // Slot i gets 5 - i, matching the numbers shown beside the debag-mode
                        // address fields.
                        int ii = k - i;
                        myInit.Addrs[i] = ii.ToString();
                    }
                }
            }
            // 【閉じる】
            if (sender.Equals(buttons[1]))            {
                // Only closes; combo changes not yet saved with 更新 are dropped, since nothing is
                // written to myInit here.
                Close();
            }
        }
    }
}
