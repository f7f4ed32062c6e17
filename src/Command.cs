/*
 * Polls up to MainForm.ChCnt controllers over one serial port, speaking one of two framed ASCII
 * protocols chosen by the toho flag on each call. Requests are built by Make_CheckReq,
 * Make_PollingReq or Make_CommandReq into SndBuff and a caller buffer, with Ch and Cd (advanced by
 * Next_ChCmd) as the channel and command cursor. Received text chunks go to Is_RcvFull until a
 * frame is complete, and Check_RcvData then parses run state, process value and set value into the
 * rd arrays and reports changes to the channel's panel, text box and history file. Values to write
 * are staged in sdRun and sdSV and compared with the values read back by Verify_Command and
 * Verify_CmdRun. RcvBuff, RcvBuffLen and BCCflag carry reassembly state between chunks, and
 * SndBuff must still hold the request a reply answers, because the parsers read it.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;

namespace AlleLix
{
    /// <summary>
    /// Serial port that also builds request frames for the two protocols, reassembles replies and
    /// keeps per-channel state. Every per-channel array holds MainForm.ChCnt (5) entries, indexed
    /// 0 to 4.
    /// </summary>
    class Command : SerialPort
    {
        // *** CONSTANTS ********************************************
        public const byte STX = 2;          // Start of text
        public const byte ETX = 3;          // End of text
        public const byte EOT = 4;          // End of transmission
        public const byte ENQ = 5;          // Enquiry
        public const byte ACK = 6;          // Acknowledge
        public const byte NAK = 21;         // Not acknowledge
        public const byte SPACE = 32;       // Space

        /// <summary>
        /// Markers for a reading that has not arrived or was not understood: UnknownStat for
        /// integer states and for a failed channel lookup, UnKnownVal for temperatures. Clear_Rcv
        /// and Clear_Snd put them in every channel. The RKC parsers pass UnKnownVal to Lib.Get_Val
        /// as its fallback and treat any value at or below it as no reading.
        /// </summary>
        public const int UnknownStat = -1;
        public const float UnKnownVal = -999.9f;

        // *** VARIABLES ********************************************
        InitialFile myInit;

        /// <summary>
        /// Decimal places per channel, taken from the TOHO " DP" reply. Get_Degit turns it into a
        /// divisor, and UnknownStat or any value outside 0 to 4 yields 0, which every user of the
        /// divisor treats as an unknown scale.
        /// </summary>
        int[] rdDgt;                        // temperature digit
        int[] rdRun;                        // run-stop
        /// <summary>
        /// Run state queued for the next BPRM or WSR write, compared with rdRun by the verify
        /// methods.
        /// </summary>
        int[] sdRun;
        float[] rdPV;                       // current temperature
        float[] rdSV;                       // current set-temperature : read
        float[] sdSV;                       // current set-temperature : send

        /// <summary>
        /// Bytes collected so far in RcvBuff for the reply being assembled; Clr_RcvBuff resets it
        /// and the Is_RcvFull methods advance it.
        /// </summary>
        int RcvBuffLen;
        /// <summary>
        /// Length of the last request, recorded by Make_CheckReq and Make_PollingReq.
        /// </summary>
        int SndBuffLen;

        /// <summary>
        /// Channel index of the polling cursor; Cd below is the index into CdTHO or CdRKC.
        /// </summary>
        int Ch;
        int Cd;

        /// <summary>
        /// Shared 64-byte frame buffers. SndBuff keeps the last request after it is copied out,
        /// because Check_RcvData_TOHO tests its fourth byte and Check_RcvData_RKC reads the channel
        /// address from it.
        /// </summary>
        byte[] SndBuff = new byte[64];
        byte[] RcvBuff = new byte[64];
        /// <summary>
        /// Set once ETX is stored while BCC checking is on, so that the next byte is taken as the
        /// check byte and ends the frame.
        /// </summary>
        bool BCCflag;

        // *** COMMANDS *********************************************
        public static string[] CdTHO = { "LPRM", "RPV1", "RSV1", "BPRM", "WSV1" };
        /// <summary>
        /// Both tables are index-aligned: 0 reads run state, 1 reads the process value, 2 reads the
        /// set value, 3 writes run state and 4 writes the set value. The first letter marks a read
        /// (L or R) or a write (B or W for TOHO, W for RKC). RKC frames send only the two letters
        /// after it, so RM1 goes out as M1.
        /// </summary>
        public static string[] CdRKC = { "RSR",  "RM1",  "RS1",  "WSR",  "WS1"  };

        // *** LIBRARY **********************************************
        public static string Get_Enc(int k, byte[] d)
        {
            // Renders the first k bytes of a frame as text for display: printable ASCII as it is,
            // the known control codes as [STX], [ETX], [ACK], [NAK], [EOT] and [ENQ], and any
            // other byte as [???]. The byte after ETX is the check byte, written as two hex
            // digits, after which conversion stops. Output is cut once it reaches 28 characters,
            // tested after each byte, so it can run to 32.
            byte[] temp = new byte[64];
            int idx = 0;
            bool EOTflag = false;
            for (int n = 0; n < k; n++)
            {
                // ---------------------------------------------------
                if (EOTflag)
                {
                    string ss = d[n].ToString("X2");
                    temp[idx++] = (byte)ss[0];
                    temp[idx++] = (byte)ss[1];
                    break;
                }
                // ---------------------------------------------------
                if (0x20 <= d[n] && d[n] <= 0x7e)
                {
                    temp[idx++] = d[n];
                }
                else if (d[n] == STX)
                {
                    temp[idx++] = (byte)'[';
                    temp[idx++] = (byte)'S';
                    temp[idx++] = (byte)'T';
                    temp[idx++] = (byte)'X';
                    temp[idx++] = (byte)']';
                }
                else if (d[n] == ETX)
                {
                    temp[idx++] = (byte)'[';
                    temp[idx++] = (byte)'E';
                    temp[idx++] = (byte)'T';
                    temp[idx++] = (byte)'X';
                    temp[idx++] = (byte)']';
                    EOTflag = true;
                }
                else if (d[n] == ACK)
                {
                    temp[idx++] = (byte)'[';
                    temp[idx++] = (byte)'A';
                    temp[idx++] = (byte)'C';
                    temp[idx++] = (byte)'K';
                    temp[idx++] = (byte)']';
                }
                else if (d[n] == NAK)
                {
                    temp[idx++] = (byte)'[';
                    temp[idx++] = (byte)'N';
                    temp[idx++] = (byte)'A';
                    temp[idx++] = (byte)'K';
                    temp[idx++] = (byte)']';
                }
                else if (d[n] == EOT)
                {
                    temp[idx++] = (byte)'[';
                    temp[idx++] = (byte)'E';
                    temp[idx++] = (byte)'O';
                    temp[idx++] = (byte)'T';
                    temp[idx++] = (byte)']';
                }
                else if (d[n] == ENQ)
                {
                    temp[idx++] = (byte)'[';
                    temp[idx++] = (byte)'E';
                    temp[idx++] = (byte)'N';
                    temp[idx++] = (byte)'Q';
                    temp[idx++] = (byte)']';
                }
                else
                {
                    temp[idx++] = (byte)'[';
                    temp[idx++] = (byte)'?';
                    temp[idx++] = (byte)'?';
                    temp[idx++] = (byte)'?';
                    temp[idx++] = (byte)']';
                }
                // ---------------------------------------------------
                if (idx >= 28) break;
            }
            // The NUL ends the visible text, but GetString decodes all 64 bytes, so the returned
            // string keeps the trailing NUL characters.
            temp[idx++] = (byte)'\0';

            return Encoding.ASCII.GetString(temp);
        }

        // -------------------------------------------------------------
        public static byte Get_Add0(string ss)
        {
            // Returns the ASCII tens digit of a station address, with anything above 99 capped at
            // 99: "7" gives '0', "12" gives '1', "150" gives '9'. Get_Add1 gives the units digit
            // the same way, so an address always becomes two characters.
            int val = Lib.Get_Val(ss, 0);
            if (99 <= val) val = 99;
            if (val < 10)
            {
                return (byte)'0';
            }
            return (byte)(val / 10).ToString()[0];
        }

        public static byte Get_Add1(string ss)
        {
            int val = Lib.Get_Val(ss, 0);
            if (99 <= val) val = 99;
            return (byte)(val % 10).ToString()[0];
        }

        public static int Get_Channel(string[] addr, byte[] rd, int n)
        {
            // Rebuilds the station number from the address digits at bytes 1 and 2 and looks it up
            // among the first n configured addresses. The match is against num.ToString(), so the
            // digits '0' and '5' become "5" and only match an entry written without a leading
            // zero. Returns UnknownStat (-1) when nothing matches.
            int a1 = rd[1] - '0';
            int a0 = rd[2] - '0';
            int num = a1 * 10 + a0;
            string ss = num.ToString();
            int ch = Command.UnknownStat;
            for (int i = 0; i < n; i++)
            {
                if (addr[i].Equals(ss))
                {
                    ch = i;
                    break;
                }
            }
            return ch;
        }

        public static int Get_TohoValue(byte[] rd)
        {
            // Parses the five-character value field at bytes 7 to 11 of a TOHO reply. A leading
            // '-' makes the next four digits a negative number weighted 1000 down to 1; otherwise
            // all five are weighted 10000 down to 1. "00253" gives 253 and "-0025" gives -25,
            // while any non-digit, such as an over-range text, gives -9999, which Check_Toho_PV
            // tests for.
            int[] t10 = { 10000, 1000, 100, 10, 1 };
            int num = 0;
            if (rd[7] == '-')
            {
                for (int n = 1; n < 5; n++)
                {
                    if ('0' <= rd[n + 7] && rd[n + 7] <= '9')
                    {
                        num = num + (rd[n + 7] - '0') * t10[n];
                    }
                    else
                    {
                        return -9999;
                    }
                }
                return -1 * num;
            }
            else
            {
                for (int n = 0; n < 5; n++)
                {
                    if ('0' <= rd[n + 7] && rd[n + 7] <= '9')
                    {
                        num = num + (rd[n + 7] - '0') * t10[n];
                    }
                    else
                    {
                        return -9999;
                    }
                }
                return num;
            }
        }

        public static int Get_Degit(int n)
        {
            // Maps decimal places to a divisor, 0 to 4 giving 1 to 10000; anything else returns 0,
            // which callers read as an unknown scale.
            if (n == 0) return 1;
            if (n == 1) return 10;
            if (n == 2) return 100;
            if (n == 3) return 1000;
            if (n == 4) return 10000;
            return 0;
        }

        public static byte Calc_BCC(int k, byte[] buff)
        {
            // Block check character: XOR of bytes 0 to k-1. The overload below XORs k bytes
            // starting at index n, for checks that skip the frame's leading bytes.
            byte sum = 0;
            for (int i = 0; i < k; i++)
            {
                sum ^= buff[i];
            }
            return sum;
        }

        public static byte Calc_BCC(int n, int k, byte[] buff)
        {
            byte sum = 0;
            for (int i = 0; i < k; i++)
            {
                sum ^= buff[i+n];
            }
            return sum;
        }

        // *** CONSTRUCTOR ******************************************
        public Command(InitialFile myInit)
        {
            // Sizes every per-channel array from MainForm.ChCnt and marks all read and send values
            // unknown, so no value looks valid before the first reply.
            this.myInit = myInit;

            int n = MainForm.ChCnt;
            rdDgt = new int[n];
            rdRun = new int[n];
            sdRun = new int[n];

            rdPV = new float[n];
            rdSV = new float[n];
            sdSV = new float[n];

            Clear_Rcv();
            Clear_Snd();
        }

        // *** GET FUNCTIONS ****************************************
        public void Clear_Rcv()
        {
            int n = MainForm.ChCnt;
            for (int i = 0; i < n; i++)
            {
                rdDgt[i] = Command.UnknownStat;
                rdRun[i] = Command.UnknownStat;
                rdPV[i] = Command.UnKnownVal;
                rdSV[i] = Command.UnKnownVal;
            }
        }

        public void Clear_Snd()
        {
            int n = MainForm.ChCnt;
            for (int i = 0; i < n; i++)
            {
                sdRun[i] = Command.UnknownStat;
                sdSV[i] = Command.UnKnownVal;
            }
        }

        public byte[] Get_SndBuff() { return SndBuff; }
        public byte[] Get_RcvBuff() { return RcvBuff;  }

        /// <summary>
        /// Setting sdRun sends nothing; the value goes out with the next BPRM or WSR request built
        /// for that channel.
        /// </summary>
        public void Set_sdRun(int ch, int d) { sdRun[ch] = d; }
        public void Set_sdRun(int d)
        {
            int n = MainForm.ChCnt;
            for (int i = 0; i < n; i++)
            {
                Set_sdRun(i, d);
            }
        }

        public void Set_rdRun(int ch, int d) { rdRun[ch] = d; }
        public void Set_sdSV(int ch, float val) { sdSV[ch] = val; }
        public float Get_rdSV(int ch) { return rdSV[ch]; }
        public float Get_sdSV(int ch) { return sdSV[ch]; }
        public float Get_rdPV(int ch) { return rdPV[ch]; }

        // *** SET FUNCTIONS ****************************************
        public void Set_Ch(int ch) { Ch = ch; }
        public int Get_Ch() { return Ch; }
        /// <summary>
        /// Moves to the next channel without wrapping; Next_ChCmd is the method that wraps and
        /// moves on to the next command.
        /// </summary>
        public int Add_Ch()
        {
            Ch += 1;
            return Ch;
        }

        public void Set_Cd(int cd) { Cd = cd; }
        public int Get_Cd() { return Cd; }
        public void Next_ChCmd(bool toho, bool ctrl)
        {
            // ---------------------------------------------------
            int chMaxId = MainForm.ChCnt;
            // Without control mode only the three read commands (indices 0 to 2) are cycled; with
            // it, every entry of the active table. Ch advances first, and on wrapping past the
            // last channel Cd moves on: with ChCnt 5 and ctrl off, Ch 4 / Cd 2 becomes Ch 0 / Cd
            // 3, which wraps to Cd 0.
            int cdMaxId;
            if (ctrl)
            {
                cdMaxId = (toho) ? Command.CdTHO.Length : Command.CdRKC.Length;
            }
            else
            {
                cdMaxId = 3;
            }
            // ---------------------------------------------------
            Ch += 1;
            if (chMaxId <= Ch)
            {
                Ch = 0;
                Cd += 1;
                if (cdMaxId <= Cd)
                {
                    Cd = 0;
                }
            }
        }

        /// <summary>
        /// True for the read commands, which the tables mark by first letter: L or R for TOHO, R
        /// for RKC. cmd must be a valid index into the table.
        /// </summary>
        public bool Is_Polling(bool toho, int cmd)
        {
            // ---------------------------------------------------
            bool polling;
            // ---------------------------------------------------
            if (toho)
            {
                string ss = Command.CdTHO[cmd];
                polling = (ss[0] == 'L') || (ss[0] == 'R');
            }
            else
            {
                string ss = Command.CdRKC[cmd];
                polling = ss[0] == 'R';
            }
            // ---------------------------------------------------
            return polling;
        }

        /// <summary>
        /// Checks that a write took effect by comparing the value read back with the value queued:
        /// run state must match exactly and the set value within 0.05. Read commands always give
        /// false. Before anything is read or queued, both sides hold the same unknown marker, so
        /// the comparison succeeds.
        /// </summary>
        public bool Verify_Command(bool toho, int ch, int cmd)
        {
            // ---------------------------------------------------
            bool checked_res;
            // ---------------------------------------------------
            if (toho)
            {
                string ss = Command.CdTHO[cmd];
                if (ss.Equals("BPRM"))
                {
                    checked_res = rdRun[ch] == sdRun[ch];
                }
                else if (ss.Equals("WSV1"))
                {
                    float diff = Math.Abs(rdSV[ch] - sdSV[ch]);
                    checked_res = diff < 0.05f;
                }
                else
                {
                    checked_res = false;
                }
            }
            else
            {
                string ss = Command.CdRKC[cmd];
                if (ss.Equals("WSR"))
                {
                    checked_res = rdRun[ch] == sdRun[ch];
                }
                else if (ss.Equals("WS1"))
                {
                    float diff = Math.Abs(rdSV[ch] - sdSV[ch]);
                    checked_res = diff < 0.05f;
                }
                else
                {
                    checked_res = false;
                }
            }
            return checked_res;
        }

        /// <summary>
        /// True only when every channel's read run state equals its queued one.
        /// </summary>
        public bool Verify_CmdRun()
        {
            int n = MainForm.ChCnt;
            int cnt = 0;
            for (int ch = 0; ch < n; ch++)
            {
                if (rdRun[ch] == sdRun[ch]) cnt++;
            }
            return cnt >= n;
        }

        /// <summary>
        /// True when at least one channel holds the running code, which is 1 for TOHO and 0 for
        /// RKC; Check_RKC_Run labels 0 as 運転.
        /// </summary>
        public bool Get_Run(bool toho)
        {
            // ---------------------------------------------------
            int n = MainForm.ChCnt;
            int cnt = 0;
            int val = (toho) ? 1 : 0;
            for (int ch = 0; ch < n; ch++)
            {
                if (rdRun[ch] == val) cnt++;
            }
            return cnt > 0;
        }

        // *** MAKE REQUEST *****************************************
        private int Make_PollingReq_TOHO(int id, string cmd, byte[] buff)
        {
            // TOHO read frame: STX, two address digits, four command characters and ETX, then,
            // with BCC on, the XOR of all eight preceding bytes including STX. The length is 8 or
            // 9; the frame stays in SndBuff and is copied to buff, which must hold that many
            // bytes.
            int idx = 0;

            SndBuff[idx++] = Command.STX;
            SndBuff[idx++] = Command.Get_Add0(myInit.Addrs[id]);
            SndBuff[idx++] = Command.Get_Add1(myInit.Addrs[id]);
            SndBuff[idx++] = (byte)cmd[0];
            SndBuff[idx++] = (byte)cmd[1];
            SndBuff[idx++] = (byte)cmd[2];
            SndBuff[idx++] = (byte)cmd[3];
            SndBuff[idx++] = Command.ETX;

            if (myInit.BCC.Equals("ON"))
            {
                SndBuff[idx] = Command.Calc_BCC(idx, SndBuff);
                idx++;
            }

            for (int k = 0; k < idx; k++)
            {
                buff[k] = SndBuff[k];
            }

            return idx;
        }

        private int Make_PollingReq_RKC(int id, string cmd, byte[] buff)
        {
            // RKC read frame: EOT, two address digits, the two-letter command and ENQ. It is
            // always six bytes, with no BCC.
            int idx = 0;

            SndBuff[idx++] = Command.EOT;
            SndBuff[idx++] = Command.Get_Add0(myInit.Addrs[id]);
            SndBuff[idx++] = Command.Get_Add1(myInit.Addrs[id]);
            SndBuff[idx++] = (byte)cmd[0];
            SndBuff[idx++] = (byte)cmd[1];
            SndBuff[idx++] = Command.ENQ;

            for (int k = 0; k < idx; k++)
            {
                buff[k] = SndBuff[k];
            }

            return idx;
        }

        private int Make_SettingReq_TOHO(int id, string cmd, byte[] buff)
        {
            // ---------------------------------------------------
            int val;
            // The value comes from the queued state: sdRun for BPRM, or for WSV1 the queued set
            // value scaled to an integer by the channel's decimal places. Any other command builds
            // nothing and returns 0.
            if (cmd.Equals("BPRM"))
            {
                val = sdRun[id];
            }
            else if (cmd.Equals("WSV1"))
            {
                int degit = rdDgt[id];
                float gain = Command.Get_Degit(degit);
                // With no decimal-places reading yet, -9999 is sent in place of a value. Otherwise
                // the set value is scaled and rounded: 25.3 at 1 digit gives 25.3 * 10 + 0.5 =
                // 253.5, which becomes 253; at 0 digits the gain is 1.
                if (gain <= 0)
                {
                    val = -9999;
                }
                else
                {
                    val = (int)(sdSV[id] * gain + 0.5f);
                }
            }
            else
            {
                return 0;
            }
            // ---------------------------------------------------
            byte[] temp = new byte[5];
            // The five formatted value bytes sit between the command and ETX, giving 13 bytes, or
            // 14 with the BCC, which again covers everything from STX through ETX.
            Lib.Get_ValString(temp, val, "D5");
            int idx = 0;
            SndBuff[idx++] = Command.STX;
            SndBuff[idx++] = Command.Get_Add0(myInit.Addrs[id]);
            SndBuff[idx++] = Command.Get_Add1(myInit.Addrs[id]);
            SndBuff[idx++] = (byte)cmd[0];
            SndBuff[idx++] = (byte)cmd[1];
            SndBuff[idx++] = (byte)cmd[2];
            SndBuff[idx++] = (byte)cmd[3];
            for (int i = 0; i < 5; i++) SndBuff[idx++] = temp[i];
            SndBuff[idx++] = Command.ETX;

            if (myInit.BCC.Equals("ON"))
            {
                SndBuff[idx] = Command.Calc_BCC(idx, SndBuff);
                idx++;
            }

            // ---------------------------------------------------
            for (int k = 0; k < idx; k++)
            {
                buff[k] = SndBuff[k];
            }
            // ---------------------------------------------------
            return idx;
        }

        private int Make_SettingReq_RKC(int id, string cmd, byte[] buff)
        {
            // ---------------------------------------------------
            byte[] temp = new byte[6];
            // SR writes the queued run state formatted "D6" and S1 writes the queued set value
            // formatted "F1", each into a six-byte field. Any other command returns 0 and writes
            // nothing.
            if (cmd.Equals("SR"))
            {
                Lib.Get_ValString(temp, sdRun[id], "D6");
            }
            else if (cmd.Equals("S1"))
            {
                Lib.Get_ValString(temp, sdSV[id], "F1");
            }
            else
            {
                return 0;
            }
            // ---------------------------------------------------
            int idx = 0;
            // RKC write frame: EOT, address digits, STX, the two-letter command, six value bytes
            // and ETX, 13 bytes before any BCC.
            SndBuff[idx++] = Command.EOT;
            SndBuff[idx++] = Command.Get_Add0(myInit.Addrs[id]);
            SndBuff[idx++] = Command.Get_Add1(myInit.Addrs[id]);
            SndBuff[idx++] = Command.STX;
            SndBuff[idx++] = (byte)cmd[0];
            SndBuff[idx++] = (byte)cmd[1];
            for (int i = 0; i < 6; i++) SndBuff[idx++] = temp[i];
            SndBuff[idx++] = Command.ETX;
            if (myInit.BCC.Equals("ON"))
            {
                // The check starts after the STX at index 3. With ETX at index 12, idx is 13 and
                // the 9 bytes at indices 4 to 12 (command, value and ETX) are XORed.
                SndBuff[idx] = Command.Calc_BCC(4, idx - 4, SndBuff);
                idx++;
            }
            // ---------------------------------------------------
            for (int k = 0; k < idx; k++)
            {
                buff[k] = SndBuff[k];
            }
            // ---------------------------------------------------
            return idx;
        }

        public int Make_CheckReq(bool toho, int ch, byte[] buff)
        {
            // Builds the request that reads a setting before values are decoded. For TOHO it is "R
            // DP", whose reply Check_RcvData_TOHO stores as the channel's decimal places; for RKC
            // it is "SR", the same run-state read as entry 0 of CdRKC.
            int SndLength;
            if (toho)
            {
                SndLength = Make_PollingReq_TOHO(ch, "R DP", buff);
            }
            else
            {
                SndLength = Make_PollingReq_RKC(ch, "SR", buff);
            }
            SndBuffLen = SndLength;
            return SndLength;
        }

        // -------------------------------------------------------------
        public int Make_PollingReq(bool toho, int ch, int cmd, byte[] buff)
        {
            // Builds a read request for table entry cmd; for RKC the leading R is dropped, so
            // "RM1" is sent as "M1".
            int SndLength;
            if (toho)
            {
                SndLength = Make_PollingReq_TOHO(ch, Command.CdTHO[cmd], buff);
            }
            else
            {
                SndLength = Make_PollingReq_RKC (ch, Command.CdRKC[cmd].Substring(1,2), buff);
            }
            SndBuffLen = SndLength;
            return SndLength;
        }

        // -------------------------------------------------------------
        public int Make_CommandReq(bool toho, int ch, int cmd, byte[] buff)
        {
            // Picks the builder by the command's first letter, so one index yields either a read
            // or a write frame. An unrecognised letter gives length 0 and leaves buff untouched.
            int SndLength;
            string ss;
            // ---------------------------------------------------
            if (toho)
            {
                ss = Command.CdTHO[cmd];
                if ((ss[0] == 'L') || (ss[0] == 'R'))
                {
                    SndLength = Make_PollingReq_TOHO(ch, ss, buff);
                }
                else if ((ss[0] == 'B') || (ss[0] == 'W'))
                {
                    SndLength = Make_SettingReq_TOHO(ch, ss, buff);
                }
                else
                {
                    SndLength = 0;
                }
            }
            else
            {
                ss = Command.CdRKC[cmd];
                if (ss[0] == 'R')
                {
                    SndLength = Make_PollingReq_RKC(ch, ss.Substring(1, 2), buff);
                }
                else if (ss[0] == 'W')
                {
                    SndLength = Make_SettingReq_RKC(ch, ss.Substring(1, 2), buff);
                }
                else
                {
                    SndLength = 0;
                }
            }
            // ---------------------------------------------------
            return SndLength;
        }

        // *** CHECK RCV DATE ***************************************
        public void Clr_RcvBuff()
        {
            // Must run before each new reply is collected, because the Is_RcvFull methods append
            // at RcvBuffLen and only start a frame at length 0.
            RcvBuffLen = 0;
            int max = RcvBuff.Length;
            for (int i = 0; i < max; i++) RcvBuff[i] = (byte)0;
        }

        public int Get_RcvBuffLen() { return RcvBuffLen;                }

        public bool Is_RcvFull(bool toho, string msg)
        {
            // Feeds one chunk of received text. It returns true once a whole frame, or a full
            // buffer, has been collected, and false if more chunks are needed; state carries over
            // between calls.
            return (toho) ? Is_RcvFull_TOHO(msg): Is_RcvFull_RKC(msg);
        }

        private bool Is_RcvFull_TOHO(string msg)
        {
            // ---------------------------------------------------
            bool chkBCC = myInit.BCC.Equals("ON");
            // ---------------------------------------------------
            int rcvMax = RcvBuff.Length;
            // A buffer already full counts as complete, so further chunks are ignored until
            // Clr_RcvBuff.
            if (rcvMax <= RcvBuffLen)
            {
                return true;
            }
            // ---------------------------------------------------
            int rdNum = msg.Length;
            // Each char is narrowed to its low byte, so a chunk is expected to carry one received
            // byte per character.
            byte[] rdBuff = new byte[rdNum];
            for (int i = 0; i < rdNum; i++) rdBuff[i] = (byte)msg[i];
            for (int i = 0; i < rdNum; i++)
            {
                if(rcvMax <= RcvBuffLen)
                {
                    return true;
                }
                // While nothing is collected, bytes before STX are dropped.
                if (RcvBuffLen == 0)
                {
                    if (rdBuff[i] == Command.STX)
                    {
                        RcvBuff[0] = Command.STX;
                        RcvBuffLen = 1;
                        BCCflag = false;
                        continue;
                    }
                }
                else
                {
                    if (chkBCC)
                    {
                        // With BCC on, ETX does not end the frame: it sets BCCflag, and the
                        // following byte, stored as the check byte, completes it. A new STX before
                        // that restarts the frame at length 1. Bytes left in the chunk after
                        // completion are discarded.
                        if(BCCflag)
                        {
                            RcvBuff[RcvBuffLen++] = rdBuff[i];
                            return true;
                        }
                        else
                        {
                            if (rdBuff[i] == Command.STX)
                            {
                                RcvBuff[0] = Command.STX;
                                RcvBuffLen = 1;
                                BCCflag = false;
                            }
                            else if (rdBuff[i] == Command.ETX)
                            {
                                RcvBuff[RcvBuffLen] = Command.ETX;
                                BCCflag = true;
                                RcvBuffLen += 1;
                            }
                            else
                            {
                                RcvBuff[RcvBuffLen++] = rdBuff[i];
                                if(RcvBuffLen>= rcvMax)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With BCC off the frame ends at ETX itself.
                        if (rdBuff[i] == Command.STX)
                        {
                            RcvBuff[0] = Command.STX;
                            RcvBuffLen = 1;
                        }
                        else if (rdBuff[i] == Command.ETX)
                        { 
                            RcvBuff[RcvBuffLen] = Command.ETX;
                            RcvBuffLen += 1;
                            return true;
                        }
                        else
                        {
                            RcvBuff[RcvBuffLen++] = rdBuff[i];
                            if (RcvBuffLen >= rcvMax)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public bool Is_RcvFull_RKC(string msg)
        {
            // ---------------------------------------------------
            bool chkBCC = myInit.BCC.Equals("ON");
            // ---------------------------------------------------
            int rcvMax = RcvBuff.Length;
            if (rcvMax <= RcvBuffLen)
            {
                return true;
            }
            // ---------------------------------------------------
            int rdNum = msg.Length;
            byte[] rdBuff = new byte[rdNum];
            for (int i = 0; i < rdNum; i++) rdBuff[i] = (byte)msg[i]; 
            // A chunk that begins with ACK, NAK or EOT is taken as a complete one-byte reply,
            // replacing whatever was being collected.
            if(rdBuff[0] == Command.ACK || rdBuff[0] == Command.NAK || rdBuff[0] == Command.EOT)
            {
                RcvBuff[0] = rdBuff[0];
                RcvBuffLen = 1;
                return true;
            }
            for (int i = 0; i < rdNum; i++)
            {
                if(rcvMax <= RcvBuffLen)
                {
                    return true;
                }
                // At length 0 the one-byte replies are also recognised later in the chunk;
                // otherwise the frame is assembled from STX through ETX and an optional check
                // byte, as in TOHO.
                if (RcvBuffLen == 0)
                {
                    if(rdBuff[i] == Command.ACK || rdBuff[i] == Command.NAK || rdBuff[i] == Command.EOT)
                    {
                        RcvBuff[0] = rdBuff[i];
                        RcvBuffLen = 1;
                        return true;
                    }
                    else if(rdBuff[i] == Command.STX)
                    {
                        RcvBuff[0] = Command.STX;
                        RcvBuffLen = 1;
                        BCCflag = false;
                        continue;
                    }
                }
                else
                {
                    if (chkBCC)
                    {
                        if (BCCflag)
                        {
                            RcvBuff[RcvBuffLen] = rdBuff[i];
                            RcvBuffLen++;
                            return true;
                        }
                        else
                        {
                            if (rdBuff[i] == Command.STX)
                            {
                                RcvBuff[0] = Command.STX;
                                RcvBuffLen = 1;
                                BCCflag = false;
                            }
                            else if (rdBuff[i] == Command.ETX)
                            {
                                RcvBuff[RcvBuffLen++] = Command.ETX;
                                BCCflag = true;
                            }
                            else
                            {
                                RcvBuff[RcvBuffLen++] = rdBuff[i];
                                if (RcvBuffLen >= rcvMax)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (rdBuff[i] == Command.STX)
                        {
                            RcvBuff[0] = Command.STX;
                            RcvBuffLen = 1;
                        }
                       else if (rdBuff[i] == Command.ETX)
                        {
                            RcvBuff[RcvBuffLen] = Command.ETX;
                            RcvBuffLen += 1;
                            return true;
                        }
                        else
                        {
                            RcvBuff[RcvBuffLen++] = rdBuff[i];
                            if (RcvBuffLen >= rcvMax)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        // -------------------------------------------------------------
        public bool Check_RcvData(bool toho   , 
                                  EachPannel[] pnl    , 
                                  TextBox   [] tb     , 
                                  int       [] ConnectCnt,
                                  FileManager myFile    )
        {
            // Returns true when the collected frame is a valid, recognised reply; false means it
            // was rejected before any state or display changed.
            if (toho)
            {
                return Check_RcvData_TOHO(pnl, tb, ConnectCnt, myFile);
            }
            else 
            {
                return Check_RcvData_RKC(pnl, tb, ConnectCnt, myFile);
            }
        }

        public bool Check_RcvData_TOHO(EachPannel[] pnl, 
                                       TextBox   [] tb, 
                                       int       [] ConnectCnt,
                                       FileManager myFile   )
        {
            // ---------------------------------------------------
            if (RcvBuff[0] != Command.STX)
            {
                return false;
            }
            if(myInit.BCC.Equals("ON"))
            {
                // The last collected byte is the check byte and must equal the XOR of every byte
                // before it, STX included.
                int BCCid = RcvBuffLen - 1;
                byte BCCcode = RcvBuff[BCCid];
                if(Command.Calc_BCC(BCCid, RcvBuff)!= BCCcode)
                {
                    return false;
                }
            }
            // ---------------------------------------------------
            if(RcvBuff[3] != Command.ACK)
            {
                return false;   // NACK
            }
            // Byte 3 of the reply must be ACK. The request's own byte 3, its first command letter,
            // then decides: acknowledged writes (W or B) need nothing more, and only reads (R or
            // L) carry a value to parse.
            if(SndBuff[3] == 'W')
            {
                return true;    // WSV1
            }
            if (SndBuff[3] == 'B')
            {
                return true;    // BPRM
            }
            if (SndBuff[3] != 'R' && SndBuff[3] != 'L')
            {
                return false;
            }
            // ---------------------------------------------------
            int ch = Command.Get_Channel(myInit.Addrs, RcvBuff, 5);
            // The channel comes from the address digits in the reply, matched against the first
            // five configured addresses.
            if (ch < 0)
            {
                return false;
            }
            // Rooms are numbered the other way round: channel 0 is room 5 and channel 4 is room 1.
            int room = 5 - ch;

            // Bytes 4 to 6 of the reply are compared with each command minus its first letter, so
            // "RPV1" is matched as "PV1" and "R DP" as " DP".
            int val = Command.Get_TohoValue(RcvBuff);
            string ss = Encoding.ASCII.GetString(RcvBuff);
            string sss = ss.Substring(4, 3);
            // ---------------------------------------------------
            if (sss.Equals("R DP".Substring(1, 3)))
            {
                // The raw value is stored as the decimal places; -9999 from a malformed field
                // leaves the scale unknown, because Get_Degit returns 0 for it.
                rdDgt[ch] = val;
                return true;
            }
            // ---------------------------------------------------
            else if (sss.Equals(Command.CdTHO[0].Substring(1, 3)))
            {
                Check_Toho_Run(ch, room, val, pnl, tb, myFile);
                return true;
            }
            // ---------------------------------------------------
            else if (sss.Equals(Command.CdTHO[1].Substring(1, 3)))
            {
                Check_Toho_PV(ss, ch, val, ConnectCnt, pnl);
                return true;
            }
            // ---------------------------------------------------
            else if (sss.Equals(Command.CdTHO[2].Substring(1, 3)))
            {
                Check_Toho_SV(ch, room, val, pnl, tb, myFile);
                return true;
            }
            // ---------------------------------------------------
            return false;
        }

        private void Check_Toho_Run(int           ch,
                                    int           room, 
                                    int           val, 
                                    EachPannel [] pnl, 
                                    TextBox    [] tb, 
                                    FileManager   myFile)
        {
            // Only a change of state is shown, counted and logged, so repeated polls of the same
            // state add nothing to the history. Codes 1 to 3 are labelled 運転, 0 and 4 停止, and any
            // other code shows ???.
            if (val != rdRun[ch])
            {
                // --------------------------------- On Screen Msg
                rdRun[ch] = val;
                string ss = room.ToString() + "室:";
                string st;
                if (val == 0)
                {
                    st = "停止";
                }
                else if (val == 1)
                {
                    st = "運転";
                }
                else if (val == 2)
                {
                    st = "運転";
                }
                else if (val == 3)
                {
                    st = "運転";
                }
                else if (val == 4)
                {
                    st = "停止";
                }
                else
                {
                    st = "???";
                }
                tb[ch].Text = ss + st;

                // The counter panel is updated only in Monitor mode.
                if (myInit.CtrlMode.Equals(InitialFile.CtrlModeName[(int)InitialFile.CtrlModeNum.Monitor]))
                {
                    pnl[ch].Set_Counter(st);
                }
                // -------------------------------- Save to File
                myFile.Add_His(Color.Black, ss + st);
            }
        }

        private void Check_Toho_PV(string ss, 
                                   int    ch, 
                                   int    val, 
                                   int[]  ConnectCnt, 
                                   EachPannel [] pnl)
        {
            // The first reply for a channel whose ConnectCnt is 0 or less only raises the count
            // and is not shown, so a channel shows its PV from the following reply on.
            if (ConnectCnt[ch] > 0)
            {
                // -------------------------------------------- PV
                if (val <= -9999)
                {
                    // -9999 means the field held no plain number. The raw text HHHHH or LLLLL
                    // marks over or under range and stores 9999.9 or -99.9; any other text blanks
                    // the panel and marks the value unknown.
                    if (ss.Substring(7, 5).Equals("HHHHH"))
                    {
                        pnl[ch].Set_PV("HHHHH");
                        rdPV[ch] = 9999.9f;
                    }
                    else if (ss.Substring(7, 5).Equals("LLLLL"))
                    {
                        pnl[ch].Set_PV("LLLLL");
                        rdPV[ch] = -99.9f;
                    }
                    else
                    {
                        pnl[ch].Set_PV(" ");
                        rdPV[ch] = Command.UnKnownVal;
                    }
                }
                else
                {
                    int degit = rdDgt[ch];
                    int gain = Command.Get_Degit(degit);
                    if (gain <= 0)
                    {
                        pnl[ch].Set_PV(" ");
                        rdPV[ch] = Command.UnKnownVal;
                    }
                    else
                    {
                        // The integer reading is divided by 10 to the power of the decimal places:
                        // 253 with one decimal place gives 25.3.
                        float ff = 1.0f / gain;
                        float v = val * ff;
                        string s = v.ToString("F1");
                        pnl[ch].Set_PV(s);
                        rdPV[ch] = v;
                    }
                }
            }
            else
            {
                ConnectCnt[ch] += 1;
            }
        }

        private void Check_Toho_SV(int           ch, 
                                   int           room, 
                                   int           val, 
                                   EachPannel [] pnl, 
                                   TextBox    [] tb, 
                                   FileManager   myFile)
        {
            // In Monitor mode the SV panel shows each reading. In the other modes the panel is
            // only blanked while the scale is unknown.
            bool stepRun = !myInit.CtrlMode.Equals(InitialFile.CtrlModeName[(int)InitialFile.CtrlModeNum.Monitor]);
            // ---------------------------------------------------
            int degit = rdDgt[ch];
            int gain = Command.Get_Degit(degit);
            if (gain <= 0)
            {
                rdSV[ch] = Command.UnKnownVal;
                if (stepRun)
                {
                    pnl[ch].Set_SV(" ");
                }
            }
            else
            {
                float ff = 1.0f / gain;
                float v = val * ff;
                if (!stepRun)
                {
                    string sss = v.ToString("F1");
                    pnl[ch].Set_SV(sss);
                }
                // Change detection compares the scaled floats exactly. Only a different value
                // rewrites the text box and adds a history line, and the first known value after
                // Clear_Rcv always counts as a change.
                if (rdSV[ch] != v)
                {
                    // ----------------------------------- On Screen Msg
                    rdSV[ch] = v;
                    string ss = room.ToString() + "室:";
                    ss = ss + "SV" + v.ToString("F1") + "℃";
                    tb[ch].Text = ss;
                    // --------------------------------- Save to File
                    myFile.Add_His(Color.Black, ss);
                }
            }
        }

        public bool Check_RcvData_RKC(EachPannel[] pnl, 
                                      TextBox   [] tb, 
                                      int       [] ConnectCnt,
                                      FileManager   myFile)
        {
            // ---------------------------------------------------
            if (RcvBuffLen <= 1)
            {
                // The one-byte replies ACK, NAK and EOT are all accepted as handled. With
                // RcvBuffLen 0 the cleared buffer holds 0 there, and the frame is rejected.
                if (RcvBuff[0] == Command.ACK)
                {
                    return true;
                }
                else if (RcvBuff[0] == Command.NAK)
                {
                    return true;
                }
                else if (RcvBuff[0] == Command.EOT)
                {
                    return true;
                }
                return false;
            }
            // ---------------------------------------------------
            if (RcvBuff[0] != Command.STX)
            {
                return false;
            }
            if(myInit.BCC.Equals("ON"))
            {
                // Here the check covers the bytes after STX through ETX (index 1, RcvBuffLen-2
                // bytes), while TOHO includes STX.
                byte BCC = RcvBuff[RcvBuffLen-1];
                if(Command.Calc_BCC(1, RcvBuffLen-2, RcvBuff) != BCC)
                {
                    return false;
                }
            }
            // ---------------------------------------------------
            int ch = Command.Get_Channel(myInit.Addrs, SndBuff, 5);
            // Bytes 1 and 2 of this reply hold the command, so the channel is read from the
            // request address in SndBuff, which must still hold the request this frame answers.
            if (ch < 0)
            {
                return false;
            }
            int room = 5 - ch;

            string ssRd = Encoding.ASCII.GetString(RcvBuff);

            // The two-letter command is matched against the table entries minus their leading R;
            // bytes 3 to 8 are the six-character value field.
            string cmd = ssRd.Substring(1, 2);
            // ---------------------------------------------------
            if (cmd.Equals(Command.CdRKC[0].Substring(1, 2)))
            {
                Check_RKC_Run(ch, room, ssRd, pnl, tb, myFile);
                return true;
            }
            // ---------------------------------------------------
            else if (cmd.Equals(Command.CdRKC[1].Substring(1, 2)))
            {
                Check_RKC_PV(ch, ssRd, ConnectCnt, pnl);
                return true;
            }
            // ---------------------------------------------------
            else if (cmd.Equals(Command.CdRKC[2].Substring(1, 2)))
            {
                Check_RKC_SV(ch, room, ssRd, pnl, tb, myFile);
                return true;
            }
            return false;
        }

        private void Check_RKC_Run(int           ch,
                                   int           room, 
                                   string        ssRd, 
                                   EachPannel [] pnl, 
                                   TextBox    [] tb,
                                   FileManager   myFile   )
        {
            // Only "000000" and "000001" are recognised, as 0 and 1; anything else becomes -1 and
            // shows --. Here 0 is labelled 運転 and 1 停止, the reverse of the TOHO codes, which is
            // why Get_Run tests 0 for RKC.
            string ss = ssRd.Substring(3, 6);
            int val = -1;
            if (ss.Equals("000000")) val = 0;
            else if (ss.Equals("000001")) val = 1;
            // ---------------------------------------------------
            if (val != rdRun[ch])
            {
                // ------------------------------- On Screen Msg
                rdRun[ch] = val;
                string s = room.ToString() + "室:";
                string t;
                if (val == 0)
                {
                    t = "運転";
                }
                else if (val == 1)
                {
                    t = "停止";
                }
                else
                {
                    t = "--";
                }
                tb[ch].Text = s + t;
                // ------------------------------- Save to file
                myFile.Add_His(Color.Black, s + t);
                // ------------------------------- 
                if (myInit.CtrlMode.Equals(InitialFile.CtrlModeName[(int)InitialFile.CtrlModeNum.Monitor]))
                {
                    pnl[ch].Set_Counter(t);
                }
            }
        }

        private void Check_RKC_PV(int           ch,
                                  string        ssRd, 
                                  int[]         ConnectCnt,
                                  EachPannel [] pnl      )
        {
            // ---------------------------------------------------
            if(ConnectCnt[ch] <= 0)
            {
                ConnectCnt[ch] += 1;
                return;
            }
            // ---------------------------------------------------
            float v = Lib.Get_Val(ssRd.Substring(3, 6), Command.UnKnownVal);
            // An unparsable field blanks the panel. Readings above 649 or below -199.9 show HHHHH
            // or LLLLL, while rdPV still stores the parsed number itself.
            if (v <= Command.UnKnownVal)
            {
                pnl[ch].Set_PV(" ");
            }
            else
            {
                string sss;
                if (v > 649f)
                {
                    sss = "HHHHH";
                }
                else if (v < -199.9f)
                {
                    sss = "LLLLL";
                }
                else
                {
                    sss = v.ToString("F1");
                }
                pnl[ch].Set_PV(sss);
            }
            rdPV[ch] = v;
        }

        private void Check_RKC_SV(int           ch,
                                  int           room, 
                                  string        ssRd,
                                  EachPannel [] pnl, 
                                  TextBox    [] tb,
                                  FileManager   myFile  )
        {
            float v = Lib.Get_Val(ssRd.Substring(3, 6), Command.UnKnownVal);
            // Only Monitor mode shows the read set value on the panel.
            if (myInit.CtrlMode.Equals(InitialFile.CtrlModeName[(int)InitialFile.CtrlModeNum.Monitor]))
            {
                if (v <= Command.UnKnownVal)
                {
                    pnl[ch].Set_SV(" ");
                }
                else
                {
                    pnl[ch].Set_SV(v.ToString("F1"));
                }
            }
            // An unchanged reading, including one still equal to the unknown marker, adds no text
            // or history line.
            if (rdSV[ch] != v)
            {
                // ------------------------------------ On Screen Msg
                rdSV[ch] = v;
                string ss = room.ToString() + "室:";
                ss = ss + "SV" + v.ToString("F1") + "℃";
                tb[ch].Text = ss;
                // ---------------------------- Save to File
                myFile.Add_His(Color.Black, ss);
            }
        }
    }
}
