/*
 * A serial-port link to a device, wrapped in a small status window. Port_Open applies the settings
 * from an InitialFile and opens the port; except for the LORRIRIA-1100 protocol it then sends an
 * EOT. The Send methods write raw bytes and show what was sent. Incoming data is read on the
 * port's own thread and handed to the UI thread, where it is raised as CommRecvedEvent, or as
 * CommFailEvent if reading fails. Port_Close hands the old port to a PortCloser, which closes it
 * on a pool thread, and installs a fresh SerialPort, so Port_Open must run again before sending.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO.Ports;
using System.Threading;

namespace AlleLix
{
    class LORRIRIA_Comm : Form
    {
        /// <summary>
        /// Result codes: ER_OK on success, ER_Open from Port_Open, ER_Send when a write throws.
        /// </summary>
        public enum ER { ER_OK, ER_Open, ER_Send, ER_Buff };
        /// <summary>
        /// Row 0 is sent data, row 1 received data and row 2 status; column 0 holds the caption and
        /// column 1 the value.
        /// </summary>
        public LabelWrap[,] myLab = new LabelWrap[3, 2];
        Label peke = new Label();
        /// <summary>
        /// Replaced by a new instance on every close through the PortCloser, so callers should not
        /// keep a reference to it across Port_Close.
        /// </summary>
        public SerialPort myPort = new SerialPort();
        InitialFile myInit;
        PortCloser closer;  // Comm Close　用
        public CommError_MessageBox ErrMsgBox;

                
        //================================================================
        /*** constructor ***/
        public LORRIRIA_Comm(InitialFile myInit)
        {
            this.myInit = myInit;

            // from resource
            this.StartPosition = FormStartPosition.Manual;
            this.Size = new Size(300, 110);
            int xx, yy;
            // With CommDebag "true" the window sits at the configured position, with 1150 and 700
            // as fallbacks; otherwise it is placed at 2000, 2000.
            if (myInit.CommDebag.Equals("true"))
            {
                xx = Lib.Get_Val(myInit.VrtCommForm_Xpos, 1150);
                yy = Lib.Get_Val(myInit.VrtCommForm_Ypos, 700);
            }
            else
            {
                xx = 2000;
                yy = 2000;
            }
            this.Location = new Point(xx, yy);

            this.Text = "UART Comm";
            this.BackColor = Color.Black;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            // With no control box, the peke label is the way to hide this window.
            this.ControlBox = false;

            for (int i = 0; i < 3; i++)
            {
                myLab[i, 0] = new LabelWrap(new Label(), new Font("ＭＳ ゴシック", 12), 10, 5 + 20 * i, Color.White, Color.Black);
                this.Controls.Add(myLab[i, 0].Lab);
                myLab[i, 1] = new LabelWrap(new Label(), new Font("ＭＳ ゴシック", 12), 60, 5 + 20 * i, Color.White, Color.Black);
                this.Controls.Add(myLab[i, 1].Lab);
            }
            myLab[0, 0].Lab.Text = "Snd :";
            myLab[1, 0].Lab.Text = "Rcv :";
            myLab[2, 0].Lab.Text = "Stat:";
            myLab[2, 1].Lab.Text = "Disconnect";


            peke.Size = new Size(40, 20);
            peke.Location = new Point(250, 50);
            peke.Font = new Font(Language.Get_Font(myInit.Language), 10, FontStyle.Bold);
            peke.ForeColor = Color.Red;
            peke.BackColor = Color.White;
            peke.Text = " (X)";
            peke.Click += new EventHandler(Peke_Click);
            this.Controls.Add(peke);

            // COMM　初期化 epecially 受信イベントをあげる
            myPort.DataReceived += SerialPort_DataReceived;
            // The receive handler is attached to this first port above, and Port_Close attaches it
            // again to each replacement port. The closer raises Closed on a pool thread after
            // closing a port, and closer_Closed handles that cross-thread call.
            closer = new PortCloser();
            closer.Closed += this.closer_Closed;

            // One error box per comm form, kept TopMost so it stays above other windows.
            ErrMsgBox = new CommError_MessageBox();
            ErrMsgBox.TopMost = true;
        }
        private void Peke_Click(object sender, EventArgs e)
        {
            // Hides rather than closes, so the form, its port and its event subscriptions stay
            // alive.
            this.Hide();
        }

        //*************************************************************************
        /*** ANASYSER PORT *****/
        //  Open　//
        public ER Port_Open(InitialFile myInit)
        {
            this.myInit = myInit;
            // An already-open port returns ER_OK with its settings unchanged; new values in myInit
            // take effect only after Port_Close and another Port_Open.
            if (myPort.IsOpen)
            {
                return (ER.ER_OK);
            }
            ER err = ER.ER_OK;

            // 接続パラメータの設定
            try
            {
                myPort.PortName = myInit.Port;                                      // portName
                // Lib.Get_Val parses the stored text, with 9600 and 8 as the fallbacks.
                myPort.BaudRate = Lib.Get_Val(myInit.bps, 9600);                                 // bps
                myPort.DataBits = Lib.Get_Val(myInit.DataLength, 8);                                   // dataLength
                // Only "odd" and "even" are recognised; "non" or any other text means no parity.
                if (myInit.Parity.Equals("odd"))                   // parity
                {
                    myPort.Parity = Parity.Odd;
                }
                else if (myInit.Parity.Equals("even"))
                {
                    myPort.Parity = Parity.Even;
                }
                else
                {
                    myPort.Parity = Parity.None;
                }
                int ii;                                     // sstopBit
                // "2" gives StopBits.Two and anything else StopBits.One, since the enum values are
                // 1 and 2.
                if (myInit.StopBit.Equals("2"))
                    ii = 2;
                else
                    ii = 1;
                myPort.StopBits = (StopBits)ii;
                // With ASCII encoding, ReadExisting turns bytes above 0x7F into '?'.
                myPort.Encoding = System.Text.Encoding.ASCII;
                // ReadTimeout bounds only Read calls; ReadExisting in the receive handler returns
                // whatever is buffered without waiting.
                myPort.ReadTimeout = 100;

                // RTS/CTS hardware handshake with DTR raised; DTR is set again after Open.
                myPort.Handshake = System.IO.Ports.Handshake.RequestToSend;
                myPort.DtrEnable = true;

                // port Open
                myPort.Open();
                myPort.DtrEnable = true;
                myLab[2, 1].Lab.Text = "Port Open";

                // EOT を送っておく（LORRIRIA-1100 プロトコルでは不要）
                // エラー処理：contolledからこのモジュールへ導入
                if (!SettingComm_Form.Is_Toho(myInit.Protocol))
                { 
                     // A failed EOT leaves the port open but reports ER_Open; Send_EOT has already
                     // shown the error box.
                     if (Send_EOT() != ER.ER_OK)
                      {
                          err = ER.ER_Open;
                      }

                }
                Thread.Sleep(20);   // 20ms
            }
            // open　where 2..3 fail
            catch (System.Exception ex)
            {
                //************************threadからMessage呼べない
                ErrMsgBox.Show_Message("Comm Port Error", "COMMオープン失敗");
                // Any failure in setup, in Open or in the settings above lands here, and the
                // status label shows that exception's text.
                myLab[2, 1].Lab.Text = ex.Message;
                err = ER.ER_Open;
            }
            return (err);
        }
        //  Close  //
        public void Port_Close()
        {
            // A second Port_Close right after the first returns here, because the replacement port
            // starts closed.
            if (!myPort.IsOpen)
            {
                return;
            }
            // With a PortCloser present the close runs on a pool thread, so this returns before
            // the port is really closed; the next Port_Open takes a new port.
            if (closer != null)
            {
                closer.Close(myPort);
                // A fresh, unopened port: it needs the receive handler attached again and gets its
                // settings from the next Port_Open.
                myPort = new SerialPort();
                myPort.DataReceived += SerialPort_DataReceived;
                myLab[2, 1].Lab.Text = "Port Close";
                return;
            }

            try
            {
                // Synchronous path: a brief pause, then Close. Exceptions are only written to the
                // console, and the status still reads Port Close.
                Thread.Sleep(50);
                if (myPort != null)
                {
                    myPort.Close();
                }
            }
            catch (System.Exception xx)
            {
                Console.WriteLine(xx.Message);
            }
            myLab[2, 1].Lab.Text = "Port Close";
        }
        private void closer_Closed(object sender, EventArgs e)
        {
            // InvokeRequreid == Crossthreadがあるなら
            if (this.InvokeRequired)
            {
                // Re-raises itself through Invoke on the UI thread; Invoke blocks the pool thread
                // until that call returns.
                EventHandler EH = new EventHandler(closer_Closed);
                this.Invoke(EH, new object[] { sender, e });
            }
        }
        //*************************************************************************
        // sending //

        public ER Send(int k, byte[] sd)
        {
            try
            {
                // Shows the outgoing bytes as text from Command.Get_Enc, and Refresh repaints
                // before the write below runs on this thread.
                myLab[0, 1].Lab.Text = Command.Get_Enc(k, sd);
                myLab[0, 1].Lab.Refresh();
                // Writes the first k bytes of sd. A k larger than sd, a closed port or a write
                // error all throw and end in ER_Send.
                myPort.Write(sd, 0, k);
                return (ER.ER_OK);
            }
            catch (Exception e)
            {
                ErrMsgBox.Show_Message("Comm Port Error", "送信失敗");
                myLab[2, 1].Lab.Text = e.Message;
                return (ER.ER_Send);
            }
        }
        /// <summary>
        /// Send_EOT, Send_NAK and Send_ACK each write one control byte from Command, label it by
        /// name and report failures the same way as Send.
        /// </summary>
        public ER Send_EOT()
        {
            byte[] sd = new byte[] { Command.EOT };
            try
            {
                myLab[0, 1].Lab.Text = "EOT";
                myPort.Write(sd, 0, 1);
                return (ER.ER_OK);
            }
            catch (Exception e)
            {
                ErrMsgBox.Show_Message("Comm Port Error", "送信失敗");
                myLab[2, 1].Lab.Text = e.Message;
                return (ER.ER_Send);
            }
        }
        public ER Send_NAK()
        {
            byte[] sd = new byte[] { Command.NAK };
            try
            {
                myLab[0, 1].Lab.Text = "NAK";
                myPort.Write(sd, 0, 1);
                return (ER.ER_OK);
            }
            catch (Exception e)
            {
                ErrMsgBox.Show_Message("Comm Port Error", "送信失敗");
                myLab[2, 1].Lab.Text = e.Message;
                return (ER.ER_Send);
            }
        }
        public ER Send_ACK()
        {
            byte[] sd = new byte[] { Command.ACK };
            try
            {
                myLab[0, 1].Lab.Text = "ACK";
                myPort.Write(sd, 0, 1);
                return (ER.ER_OK);
            }
            catch (Exception e)
            {
                ErrMsgBox.Show_Message("Comm Port Error", "送信失敗");
                myLab[2, 1].Lab.Text = e.Message;
                return (ER.ER_Send);
            }
        }


        //*************************************************************************
        //データ受信イベント //
        private delegate void	// 委譲
            Delegate_RcvData_to_Text(string buff);
        private delegate void
            Delegate_FailRecv();
        /// <summary>
        /// Runs on the SerialPort's worker thread, not the UI thread. ReadExisting returns whatever
        /// text is buffered, so one device message may arrive over several events, and handlers
        /// must join the pieces.
        /// </summary>
        private void SerialPort_DataReceived(object sender, EventArgs e)        // 「呼出し元」のことば依存してはいけない
        {
            try
            {
                string rcvData = myPort.ReadExisting(); // 受信
                // BeginInvoke followed by EndInvoke waits until the UI thread has raised
                // CommRecvedEvent, so subscribers run on the UI thread and this thread waits for
                // them.
                IAsyncResult ar = this.BeginInvoke(new Delegate_RcvData_to_Text(this.RcvData_to_Val), rcvData);
                this.EndInvoke(ar);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // On a read failure, CommFailEvent is raised on the UI thread with "Fail_Recv". If
                // that Invoke also throws, for instance because the form's handle no longer
                // exists, the error is only logged.
                try { this.Invoke(new Delegate_FailRecv(this.RcvFail)); } catch (Exception invokeEx) { Console.WriteLine(invokeEx.ToString()); };
                return;
            }
        }
        private void RcvData_to_Val(string msg)                                 //見慣れないやつを記述しちゃ割れない
        {
            CommRecved(new CommRecvEventArgs(msg));
        }
        private void RcvFail()
        {
            CommFail(new CommFailEventArgs("Fail_Recv"));
        }



        //===========================================================
        /*** Class Event ***/
        // event1　CommFail　------------
        public delegate void
            CommFailEventHandler(object sender, CommFailEventArgs e);
        public event CommFailEventHandler CommFailEvent;

        /// <summary>
        /// In this class it is called only from RcvFail through Invoke, so subscribers run on the
        /// UI thread.
        /// </summary>
        protected virtual void CommFail(CommFailEventArgs e)
        {
            if (CommFailEvent != null) CommFailEvent(this, e);
        }

        public delegate void
            CommRecvedEventHandler(object sender, CommRecvEventArgs e);
        // event2　CommRecved
        public event CommRecvedEventHandler CommRecvedEvent;
        /// <summary>
        /// Called only from RcvData_to_Val on the UI thread, with msg holding one ReadExisting
        /// chunk.
        /// </summary>
        protected virtual void CommRecved(CommRecvEventArgs e)
        {
            if (CommRecvedEvent != null)
                CommRecvedEvent(this, e);
        }

        //*************************************************************************
        /***  Close Settings ***/
        public class PortCloser
        {
            public event EventHandler Closed;

            /// <summary>
            /// A null port is ignored; otherwise closing is queued on the thread pool and Close
            /// returns at once.
            /// </summary>
            public void Close(SerialPort port)
            {
                if (port != null)
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(CloseX), port);
                }
            }
            /// <summary>
            /// Closes and disposes the port, then raises Closed on this pool thread. The handler is
            /// first copied to a local, so a subscriber removed in between cannot cause a call
            /// through null.
            /// </summary>
            private void CloseX(object state)
            {
                SerialPort port = (SerialPort)state;
                port.Close();
                port.Dispose();
                //==============
                // now invoke the handler
                EventHandler handler = Closed;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

    }
}
