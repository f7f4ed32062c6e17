/*
 * Serves as a debug window for a serial link. The user types an address, a read/write code, an ID
 * and a value, then presses one of two make buttons. That builds a byte frame into Sd, shows it
 * byte by byte, and records its length in Len. Send passes those Len bytes to mySCI and appends
 * them to the log box. Received bytes come in through the public Disp_Recv and Fail_Recv and are
 * shown in hex and as text. Three more buttons send a single EOT, ACK or NAK.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace AlleLix
{
    class CommDebagForm : Form
    {
        InitialFile myInit;
        LORRIRIA_Comm mySCI;
        /// <summary>
        /// Labels in myName and boxes in myText share an index: 0 address, 1 read/write code, 2 ID,
        /// 3 value. The make methods read the boxes by these indexes.
        /// </summary>
        string[] myName = {"Addr:",   "R/W:",   " ID:",   "Val:"};
        TextBox[] myText = new TextBox[4];
        Button[] BtnMake = new Button[2];
        Button BtnSend;
        /// <summary>
        /// Each row has one box per byte position for the frame to send, the received bytes in hex,
        /// and the received bytes as text. The 16 rows match the 16-byte Sd and Rd buffers.
        /// </summary>
        TextBox[] mySendText = new TextBox[16];
        TextBox[] myRecvText = new TextBox[16];
        TextBox[] myRecvAscii = new TextBox[16];
        RichTextBox richText = new RichTextBox();

        Button[] Btn = new Button[3];

        /// <summary>
        /// Sd holds the frame built by the last make button. Len counts its valid leading bytes and
        /// stays 0 until a make button runs, so pressing Send before that passes a length of zero.
        /// </summary>
        byte[] Sd = new Byte[16];
        byte[] Rd = new Byte[16];          

        int Len;

        public CommDebagForm(InitialFile myInit, LORRIRIA_Comm mySCI)
        {
            this.myInit = myInit;
            this.mySCI = mySCI;
            mySCI.Show();

            StartPosition = FormStartPosition.Manual;
            Location = new Point(100, 40);
            Size = new Size(600, 750);

            Text = "COMM Debag";
            // The title shows the port settings as read once here, and nothing later updates it.
            Text += " [" + mySCI.myPort.PortName + "]";
            Text += " [" + mySCI.myPort.BaudRate.ToString() + "]";
            Text += " [ L-" + mySCI.myPort.DataBits.ToString() + "]";
            Text += " [ P-" + mySCI.myPort.Parity.ToString() + "]";
            Text += " [ Stop-" + mySCI.myPort.StopBits.ToString() + "]";
            Text += "[" + myInit.Protocol + "]";

            FormBorderStyle = FormBorderStyle.FixedSingle;

            Label[] myLabel = new Label[myName.Length];
            for (int i=0;i < myName.Length; i++)
            {
                myLabel[i] = new Label();
                myLabel[i].Text = myName[i];
                myLabel[i].Location = new Point(20, 20 + i * 30);
                myLabel[i].Size = new Size(60, 28);
                myLabel[i].Font = new Font("Arial", 12F);
                this.Controls.Add(myLabel[i]);

                myText[i] = new TextBox();
                myText[i].Location = new Point(80, 20 + i * 30);
                myText[i].Font = new Font("Arial", 12F);
                myText[i].Size = new Size(80, 25);
                this.Controls.Add(myText[i]);
            }

            for (int i = 0; i < BtnMake.Length; i++)
            {
                BtnMake[i] = new Button();
                BtnMake[i].Location = new Point(80, 170 + 30*i);
                BtnMake[i].Size = new Size(60, 28);
                BtnMake[i].Font = new Font("Arial", 12F);
                BtnMake[i].Click += new EventHandler(BtnMake_Click);
                this.Controls.Add(BtnMake[i]);
            }
            BtnMake[0].Text = "Toho";
            BtnMake[1].Text = "RKC";

            BtnSend = new Button();
            BtnSend.Text = "Send";
            BtnSend.Location = new Point(80, 250);
            BtnSend.Size = new Size(60, 28);
            BtnSend.Font = new Font("Arial", 11F);
            BtnSend.Click += new EventHandler(BtnSend_Click);
            this.Controls.Add(BtnSend);

            richText.Location = new Point(20, 500);
            richText.Size = new Size(550, 200);
            richText.Font = new Font("ＭＳ ゴシック", 12F);
            richText.BackColor=Color.Black;
            richText.ForeColor = Color.White;
            this.Controls.Add(richText);

            // Rows sit 30 pixels apart from y=20, so row 15 lands at y=470, just above the log box
            // at y=500.
            for (int i=0;i < 16; i++)
            {
                mySendText[i] = new TextBox();
                mySendText[i].Location = new Point(180, 20 + i*30);
                mySendText[i].Font = new Font("Arial", 12F);
                mySendText[i].Size = new Size(80, 25);
                this.Controls.Add(mySendText[i]);

                myRecvText[i] = new TextBox();
                myRecvText[i].Location = new Point(280, 20 + i * 30);
                myRecvText[i].Font = new Font("Arial", 12F);
                myRecvText[i].Size = new Size(80, 25);
                this.Controls.Add(myRecvText[i]);

                myRecvAscii[i] = new TextBox();
                myRecvAscii[i].Location = new Point(380,20+ i*30);
                myRecvAscii[i].Font = new Font("Arial", 12F);
                myRecvAscii[i].Size = new Size(80, 25);
                this.Controls.Add(myRecvAscii[i]);

            }


            for(int i=0;i<Btn.Length;i++)
            {
                Btn[i] = new Button();
                Btn[i].Location = new Point(480, 30 + i * 30);
                Btn[i].Size = new Size(60, 28);
                Btn[i].Font = new Font("Arial", 12F);
                // All three control-byte buttons share EOT_Click, which tells them apart by
                // sender.
                Btn[i].Click += new EventHandler(EOT_Click);
                this.Controls.Add(Btn[i]);
            }
            Btn[0].Text = "EOT";
            Btn[1].Text = "ACK";
            Btn[2].Text = "NAK";


        }
        /// <summary>
        /// Every send box is blanked first, because a shorter frame fills fewer boxes and old bytes
        /// would otherwise stay shown. Any sender other than BtnMake[0] takes the Make_Send_RKC
        /// path.
        /// </summary>
        private void BtnMake_Click(object sender, EventArgs e)
        {
            for(int i=0;i<mySendText.Length;i++)
            {
                mySendText[i].Text = " ";
            }
            if(sender.Equals(BtnMake[0]))
            {
                Make_Send_Toho();
            }else
            {
                Make_Send_RKC();
            }
        }
        /// <summary>
        /// The frame is STX, two address characters, the read/write code and three ID characters,
        /// then either ETX alone or five value characters and ETX, plus a check byte when
        /// myInit.BCC is "ON". A read frame is 8 bytes (9 with the check byte), a write frame 13
        /// (14).
        /// </summary>
        private void Make_Send_Toho()
        {
            int n = 0;
            Sd[n++] = Command.STX;

            Sd[n++] = Get_AddrHi(myText[0].Text);
            Sd[n++] = Get_AddrLo(myText[0].Text);

            Sd[n++] = Get_RWLB(myText[1].Text);

            Sd[n++] = Get_ID(myText[2].Text,0);
            Sd[n++] = Get_ID(myText[2].Text, 1);
            Sd[n++] = Get_ID(myText[2].Text, 2);

            // Only "R" and "L" take the short frame; "W", "B" and any other text get the five
            // value bytes.
            if (myText[1].Text.Equals("R") | myText[1].Text.Equals("L"))
            {
                Sd[n++] = Command.ETX;
                if (myInit.BCC.Equals("ON"))
                {
                    // Here n counts every byte through ETX, e.g. 8 for a read frame, and the check
                    // byte is stored at that index.
                    Sd[n] = Command.Calc_BCC(n, Sd);
                    n++;
                }
            }
            else
            {
                Sd[n++] = Get_Val(myText[3].Text, 0);
                Sd[n++] = Get_Val(myText[3].Text, 1);
                Sd[n++] = Get_Val(myText[3].Text, 2);
                Sd[n++] = Get_Val(myText[3].Text, 3);
                Sd[n++] = Get_Val(myText[3].Text, 4);

                Sd[n++] = Command.ETX;
                if (myInit.BCC.Equals("ON"))
                {
                    Sd[n] = Command.Calc_BCC(n, Sd);
                    n++;
                }
            }
            for (int i = 0; i < n; i++)
            {
                mySendText[i].Text = "0x" + Sd[i].ToString("x2");
            }
            Len = n;
        }
        /// <summary>
        /// The frame starts with EOT and two address characters. "R" then adds two ID characters
        /// and ENQ, for 6 bytes. Any other code adds STX, two ID characters, six value characters
        /// and ETX, for 13 bytes, plus an optional check byte.
        /// </summary>
        private void Make_Send_RKC()
        {
            int n = 0;
            Sd[n++] = Command.EOT;
            Sd[n++] = Get_AddrHi(myText[0].Text);
            Sd[n++] = Get_AddrLo(myText[0].Text);

            if(myText[1].Text.Equals("R"))
            {
                Sd[n++] = Get_ID(myText[2].Text,0);
                Sd[n++] = Get_ID(myText[2].Text, 1);
                Sd[n++] = Command.ENQ;
            }else
            {
                Sd[n++] = Command.STX;

                Sd[n++] = Get_ID(myText[2].Text, 0);
                Sd[n++] = Get_ID(myText[2].Text, 1);
                Sd[n++] = Get_Val(myText[3].Text, 0);
                Sd[n++] = Get_Val(myText[3].Text, 1);
                Sd[n++] = Get_Val(myText[3].Text, 2);
                Sd[n++] = Get_Val(myText[3].Text, 3);
                Sd[n++] = Get_Val(myText[3].Text, 4);
                Sd[n++] = Get_Val(myText[3].Text, 5);

                Sd[n++] = Command.ETX;

                if(myInit.BCC.Equals("ON"))
                {
                    // With 13 bytes placed, the call gets 4 and 9. Index 4 is the first ID byte
                    // after STX, and 4 + 9 reaches one past the ETX at index 12.
                    Sd[n] = Command.Calc_BCC(4,n-4,Sd);
                    n++;
                }

            }
            for(int i=0;i<n;i++)
            {
                mySendText[i].Text = "0x" + Sd[i].ToString("x2");
            }
            Len = n;
        }
        /// <summary>
        /// The previous reply is cleared first so the receive columns show only the answer to this
        /// frame. Unlike EOT_Click, this log line is appended without scrolling.
        /// </summary>
        private void BtnSend_Click(object sender, EventArgs e)
        {
            Clr_Recv();
            mySCI.Send(Len, Sd);
            richText.Text += Lib.DimByte_to_HexString(Len, Sd);
            richText.Text += System.Environment.NewLine;
        }

        /// <summary>
        /// Both address helpers need address text of at least two characters, since indexes 0 and 1
        /// are read with no length check.
        /// </summary>
        private byte Get_AddrHi(string addr)
        {
            char[] s = addr.ToCharArray();
            return (byte)s[0];
        }

        private byte Get_AddrLo(string addr)
        {
            char[] s = addr.ToCharArray();
            return (byte)s[1];
        }

        /// <summary>
        /// Any text other than the four single-letter codes yields '?', which goes into the frame
        /// unchanged.
        /// </summary>
        private byte Get_RWLB(string rw)
        {
            if (rw.Equals("R")) return (byte)'R';
            if (rw.Equals("W")) return (byte)'W';
            if (rw.Equals("L")) return (byte)'L';
            if (rw.Equals("B")) return (byte)'B';
            return (byte)'?';
        }

        /// <summary>
        /// There is no length check, so the ID text needs three characters for Make_Send_Toho and
        /// two for Make_Send_RKC.
        /// </summary>
        private byte Get_ID(string id, int n)
        {
            char[] ID = id.ToCharArray();
            return (byte)ID[n];
        }

        /// <summary>
        /// Short values are padded with '?'. For "12.3", positions 0 to 3 give '1', '2', '.', '3'
        /// and position 4 gives '?'. Null text also yields '?'.
        /// </summary>
        private byte Get_Val(string d, int n)
        {
            char[] Data;
            if (d == null) return (byte)'?';
            if(d.Length <= n) return (byte)'?';

            Data = d.ToCharArray();
            return (byte)Data[n];
        }

        /// <summary>
        /// Only the hex column is set to "Fail"; the text column keeps its contents.
        /// </summary>
        public void Fail_Recv()
        {
            for(int i=0;i < myRecvText.Length;i++)
            {
                myRecvText[i].Text = "Fail";
            }
        }

        /// <summary>
        /// Copies the first n bytes of buff into Rd and shows each in hex and as text. n must not
        /// exceed 16 or the length of buff, since Rd and the box arrays have 16 slots.
        /// </summary>
        public void Disp_Recv(int n, byte[] buff)
        {
            for(int i=0; i<n;i++)
            {
                Rd[i] = buff[i];
                myRecvText[i].Text = "0x" + Rd[i].ToString("x2");
                myRecvAscii[i].Text = Get_Ascii(Rd[i]);
            }
        }

        /// <summary>
        /// Named control bytes show their name; any other byte is cast to a char, so printable
        /// ASCII shows as that character.
        /// </summary>
        private string Get_Ascii(byte b)
        {
            string s;
            if (b == Command.STX) s = "STX"; 
            else if(b == Command.ETX) s = "ETX";
            else if(b == Command.ACK) s = "ACK";
            else if(b == Command.NAK) s = "NAK";
            else if(b == Command.EOT) s = "EOT";
            else
            {
                char[] c = { (char)b };
                s = new string(c);
            }

            return s;
        }
        public void Clr_Recv()
        {
            for (int i = 0; i < myRecvText.Length; i++)
            {
                myRecvText[i].Text = " ";
                myRecvAscii[i].Text = " ";
            }
        }

        /// <summary>
        /// A sender that matches none of the three buttons returns before the newline and scroll,
        /// so nothing is logged.
        /// </summary>
        private void EOT_Click(Object sender,EventArgs e)
        {
            if(sender.Equals(Btn[0]))
            {
                mySCI.Send_EOT();
                richText.Text += Command.EOT.ToString("X2");
            }
            else if(sender.Equals(Btn[1]))
            {
                mySCI.Send_ACK();
                richText.Text += Command.ACK.ToString("X2");
            }
            else if(sender.Equals(Btn[2]))
            {
                mySCI.Send_NAK();
                richText.Text += Command.NAK.ToString("X2");
            }
            else
            {
                return;
            }

            richText.Text += System.Environment.NewLine;
            // Moving the caret to the end and scrolling to it keeps the newest line in view.
            richText.SelectionStart = richText.Text.Length;
            richText.Focus();
            richText.ScrollToCaret();

        }

        /// <summary>
        /// Lets other code append a message to the log. The message passes through the string
        /// overload of Lib.DimByte_to_HexString and is scrolled into view like in EOT_Click.
        /// </summary>
        public void Set_richText(string msg)
        {
            richText.Text += Lib.DimByte_to_HexString(msg);
            richText.Text += System.Environment.NewLine;
            richText.SelectionStart = richText.Text.Length;
            richText.Focus();
            richText.ScrollToCaret();
        }
    }
}
