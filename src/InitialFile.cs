/*
 * Holds the program's settings as strings, starting from built-in defaults and then overlaying
 * values read from a Shift_JIS text file made of bracketed section headers and Key=value lines.
 * The constructor reads the file through the two static Get_param overloads. Each call finds a
 * section header and then the first matching key after it, and some sizes and positions are
 * clamped on the way in. Save writes every field back in a fixed section order. That order matters
 * because the reader's key search does not stop at the end of a section.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

namespace AlleLix
{
    class InitialFile
    {
        private string ss_NewLine = Environment.NewLine;
		/// <summary>
		/// The name is relative, so reading and writing both resolve it against the process's
		/// current working directory.
		/// </summary>
		private const string ini_fileName = "ESMon_LORRIRIA.INI";

		/// <summary>
		/// Every setting is kept as the raw text of its value, and flags are compared as text, such
		/// as Control against "true".
		/// </summary>
		public string Language;
		public string Debag;
		public string Control;
		public string CommDebag;

		public string MainForm_WW;
		public string MainForm_HH;
		public string MainForm_Xpos;
		public string MainForm_Ypos;

		public string SettingCommForm_Xpos;
		public string SettingCommForm_Ypos;

		public string GraphForm_WW;
		public string GraphForm_HH;
		public string GraphForm_Xpos;
		public string GraphForm_Ypos;

		public string VrtCommForm_Xpos;
		public string VrtCommForm_Ypos;

		public string TimeDiv;
		public string Ymax;
		public string Ymin;

		public string HistoryForm_WW;
		public string HistoryForm_HH;
		public string HistoryForm_Xpos;
		public string HistoryForm_Ypos;

		public string SyncStepForm_Xpos ;
		public string SyncStepForm_Ypos ;

		/// <summary>
		/// The per-step arrays hold five entries, or five rows of two. The key tables ss_StepForm,
		/// ss_Addrs, ss_Modes, ss_SVn, ss_LoopCnt and ss_SVsync are sized to match, and the loops
		/// in the constructor and Save index them together.
		/// </summary>
		public string[] StepForm_Xpos ;
		public string[] StepForm_Ypos ;

		public string[] Addrs;
		public string[] Modes;
		public string[] SVn;
		public string[,] SVs;
		public string[,] Tm;
		public string[,] Pri;
		public string[] LoopCnt;

		public string[,] SVsync;

		public string HHsync;
		public string MMsync;
		public string CycHHsync;
		public string CycMMsync;
		public string LoopCntSync;

		public string CtrlMode;

		public string Port;
		public string Protocol;
		public string SamplingPeriod;
		public string DataLength;
		public string Parity;
		public string StopBit;
		public string bps;
		public string BCC;

		public string RecInterval;
		public string RecFile;
		public string RecOption1 ;

		/// <summary>
		/// Each key includes its trailing '=', so Get_param's result begins right after it, and
		/// Save writes key and value with nothing between them.
		/// </summary>
		private const string ss_Language = "Language=";
		private const string ss_Control = "Control=";
		private const string ss_Debag = "Debag=";
		private const string ss_CommDebag = "CommDebag=";

		private const string ss_MainForm = "[MainForm]";
		private const string ss_CommForm = "[CommForm]";
		private const string ss_RecForm = "[RecForm]";
		private const string ss_GraphForm = "[GraphForm]";
		readonly string[] ss_StepForm ={"[StepForm1]","[StepForm2]","[StepForm3]","[StepForm4]","[StepForm5]"};

		private const string ss_HistoryForm = "[HistoryForm]";
		
		private const string ss_SyncStepForm = "[SyncStepForm]";

		private const string ss_VrtComm = "[VertialCommForm]";

		private const string ss_WW = "Width=";
		private const string ss_HH = "Height=";
		private const string ss_Xpos = "Xpos=";
		private const string ss_Ypos = "Ypos=";

		private const string ss_ChCnt = "Channel_Num=";
		private const string ss_TimeDiv = "TimeDiv=";
		private const string ss_Ymax = "Ymax=";
		private const string ss_Ymin = "Ymin=";

		readonly string[] ss_Addrs ={"Addr1=","Addr2=","Addr3=","Addr4=","Addr5="};
		readonly string[] ss_Check ={"Check1=","Check2=","Check3=","Check4=","Check5="};
		readonly string[] ss_Modes ={"Mode1=","Mode2=","Mode3=","Mode4=","Mode5="};
		readonly string[] ss_SVn ={"SVn_1=","SVn_2=","SVn_3=","SVn_4=","SVn_5="};
		readonly string[] ss_LoopCnt ={"LoopCnt1=","LoopCnt2=","LoopCnt3=","LoopCnt4=","LoopCnt5="};
		readonly string[] ss_SVs ={"SVs1=","SVs2="};
		readonly string[,] ss_SVsync = { {"SVsync(1x1)=","SVsync(1x2)="}, 
										 {"SVsync(2x1)=","SVsync(2x2)="}, 
										 {"SVsync(3x1)=","SVsync(3x2)="}, 
										 {"SVsync(4x1)=","SVsync(4x2)="}, 
										 {"SVsync(5x1)=","SVsync(5x2)="} };

		private const string ss_HHsync = "HHsync=";
		private const string ss_MMsync = "MMsync=";
		private const string ss_CycHHsync = "CycHHsync=";
		private const string ss_CycMMsync = "CycMMsync=";
		private const string ss_LoopCntSync = "LoopCntSync=";

		readonly string[] ss_Tm ={"Tm1=","Tm2="} ;
		readonly string[] ss_Pri ={"Pri1=","Pri2="} ;

		private const string ss_CtrlMode = "CtrlMode=";
		private const string ss_Port = "Port=";
		private const string ss_SamplingPeriod = "SamplingPeriod=";
		private const string ss_Protocol = "Protocol=";
		private const string ss_BCC = "BCC=";
		private const string ss_DataLength = "DataLength=";
		private const string ss_Parity = "Parity=";
		private const string ss_StopBit = "StopBit=";
		private const string ss_bps = "bps=";
		private const string ss_RecInterval = "RecInterval=";
		private const string ss_RecFile = "RecFile=";
		private const string ss_Option1 = "Option1=";

		/// <summary>
		/// CtrlModeName is indexed by a cast CtrlModeNum, so both lists must stay in the same
		/// order; CtrlModeNum.Syncro is 1 and names "Sync-2Step".
		/// </summary>
		public static string[] CtrlModeName = new string[]{ "Monitor", "Sync-2Step", "Async-Ctrl" };
		public enum CtrlModeNum { Monitor, Syncro, Asyncro};

		/// <summary>
		/// Finds the first occurrence of header label, then key comp after it, then the next
		/// Environment.NewLine, and returns the text in between; if any of the three is missing,
		/// def comes back unchanged. For "[GraphForm]\r\nTimeDiv=20\r\n" on Windows with comp
		/// "TimeDiv=", the result is "20". A value on the last line with no line break after it
		/// yields def.
		/// </summary>
		public static string Get_param(string buff, string label, string comp, string def)
		{
			int n1 = buff.IndexOf(label);
			if (n1 < 0) return def;
			// The key search runs past the next header, so a key absent from its own section is
			// taken from the first later section that has it.
			int n2 = buff.IndexOf(comp,n1 + 1);
			if (n2 < 0) return def;
			int n3 = buff.IndexOf(Environment.NewLine,n2 + 1);
			if (n3 < 0) return def;
			int n4 = n2 + comp.Length;
			int n5 = n3 - n4;
			return buff.Substring(n4,n5);
		}
		/// <summary>
		/// Same lookup as above, but the text is then parsed with Lib.Get_Val, which turns
		/// unparsable text into 0. If the number falls outside the inclusive range, min or max is
		/// returned instead. With 300..1000, "1200" gives "1000", "abc" gives "300", and "640" is
		/// returned as written.
		/// </summary>
		public static string Get_param(string buff, string label, string comp, string def, int min, int max)
		{
			int n1 = buff.IndexOf(label);
			if (n1 < 0) return def;
			int n2 = buff.IndexOf(comp, n1 + 1);
			if (n2 < 0) return def;
			int n3 = buff.IndexOf(Environment.NewLine, n2 + 1);
			if (n3 < 0) return def;
			int n4 = n2 + comp.Length;
			int n5 = n3 - n4;
			string sk = buff.Substring(n4, n5);
			int k = Lib.Get_Val(sk, 0);
			if (k < min)
			{
				return min.ToString();
			}
			if (k > max)
			{
				return max.ToString();
			}
			return sk;
		}
		/// <summary>
		/// Every field gets a default first, so a missing file or a missing key still leaves a
		/// usable value; each lookup passes the current value as its fallback.
		/// </summary>
		public InitialFile()
		{
			Language = "Jp";
			Debag = "false";
			Control = "false";
			CommDebag = "false";

			MainForm_WW = "400";
			MainForm_HH = "750";
			MainForm_Xpos = "10";
			MainForm_Ypos = "10";

			SettingCommForm_Xpos = "110";
			SettingCommForm_Ypos = "110";

			GraphForm_WW = "920";
			GraphForm_HH = "660";
			GraphForm_Xpos = "432";
			GraphForm_Ypos = "20";

			VrtCommForm_Xpos = "600";
			VrtCommForm_Ypos = "400";

			TimeDiv = "10";
			Ymax = "100";
			Ymin = "0";

			HistoryForm_WW = "400";
			HistoryForm_HH = "400";
			HistoryForm_Xpos = "200";
			HistoryForm_Ypos = "140";

			SyncStepForm_Xpos="100";
			SyncStepForm_Ypos="100";

			StepForm_Xpos = new string[] { "400", "400", "400", "400", "400" };
			StepForm_Ypos = new string[] { " 50", "200", "350", "500", "650" };

			Addrs = new string[] { "5", "4", "3", "2", "1" };
			Modes = new string[] { "NORMAL", "NORMAL", "NORMAL", "NORMAL", "NORMAL" };
			SVn = new string[] { "20.0", "20.0", "20.0", "20.0", "20.0" };
			SVs = new string[,] { { "20.0", "20.0" }, { "20.0", "20.0" }, { "20.0", "20.0" }, { "20.0", "20.0" }, { "20.0", "20.0" } };
			Tm = new string[,] { { "10", "10" }, { "10", "10" }, { "10", "10" }, { "10", "10" }, { "10", "10" } };
			Pri = new string[,] { { "Time", "Time" }, { "Time", "Time" }, { "Time", "Time" }, { "Time", "Time" }, { "Time", "Time" } };
			LoopCnt = new string[] { "0", "0", "0", "0", "0" };

			SVsync = new string[,] { { "20.0", "20.0" }, { "20.0", "20.0" }, { "20.0", "20.0" }, { "20.0", "20.0" }, { "20.0", "20.0" } } ;

			HHsync="12";
			MMsync="00";
			CycHHsync="24";
			CycMMsync="00";
			LoopCntSync="0";

			CtrlMode = CtrlModeName[(int)  CtrlModeNum.Monitor];

			Port = "COM1";
			// Depends on SettingComm_Form.Protocol having at least two entries.
			Protocol = SettingComm_Form.Protocol[1];
			SamplingPeriod = "200";	// サンプリング周期(ms)
			DataLength = "8";
			Parity = "non";
			StopBit = "1";
			bps = "9600";
			BCC =  "ON";

			RecInterval = "1";
			RecFile ="Logger.CSV";
			RecOption1="ON";

			if (File.Exists(ini_fileName))
			{
				//ファイルを開く
				System.IO.StreamReader sr = new System.IO.StreamReader(ini_fileName, Encoding.GetEncoding("Shift_JIS"));
				// The whole file is held in one string, and each Get_param call searches it from
				// the start.
				string strAll = sr.ReadToEnd();
				sr.Close();

				Language = Get_param(strAll, ss_MainForm, ss_Language, Language);
				// "Debag=" would also match inside "CommDebag=", so this relies on the Debag line
				// preceding CommDebag in [MainForm], as Save writes them.
				Debag = Get_param(strAll, ss_MainForm, ss_Debag, Debag);
				CommDebag = Get_param(strAll, ss_MainForm, ss_CommDebag, CommDebag);
				Control = Get_param(strAll, ss_MainForm, ss_Control, Control);

				// A stored Width of 200 comes back as "300". The vertical-comm, history and
				// sync-step values further down are taken without clamping.
				MainForm_WW = Get_param(strAll, ss_MainForm, ss_WW, MainForm_WW, 300, 1000);
				MainForm_HH = Get_param(strAll, ss_MainForm, ss_HH, MainForm_HH, 400, 1000);
				MainForm_Xpos = Get_param(strAll, ss_MainForm, ss_Xpos, MainForm_Xpos, 10, 800);
				MainForm_Ypos = Get_param(strAll, ss_MainForm, ss_Ypos, MainForm_Ypos, 10, 800);

				// Control is read above, so it is known here; any value other than exactly "true"
				// forces Monitor even if the file names another mode.
				if (Control.Equals("true"))
				{
					CtrlMode = Get_param(strAll, ss_MainForm, ss_CtrlMode, CtrlMode);
				}
				else
				{
					CtrlMode = CtrlModeName[(int)CtrlModeNum.Monitor];
				}
				GraphForm_WW = Get_param(strAll, ss_GraphForm, ss_WW, GraphForm_WW, 500, 1000);
				GraphForm_HH = Get_param(strAll, ss_GraphForm, ss_HH, GraphForm_HH, 500, 1000);
				GraphForm_Xpos = Get_param(strAll, ss_GraphForm, ss_Xpos, GraphForm_Xpos, 10, 800);
				GraphForm_Ypos = Get_param(strAll, ss_GraphForm, ss_Ypos, GraphForm_Ypos, 10, 800);
				TimeDiv = Get_param(strAll, ss_GraphForm, ss_TimeDiv, TimeDiv);
				Ymax = Get_param(strAll, ss_GraphForm, ss_Ymax, Ymax);
				Ymin = Get_param(strAll, ss_GraphForm, ss_Ymin, Ymin);

				VrtCommForm_Xpos = Get_param(strAll, ss_VrtComm, ss_Xpos, VrtCommForm_Xpos);
				VrtCommForm_Ypos = Get_param(strAll, ss_VrtComm, ss_Ypos, VrtCommForm_Ypos);

				SettingCommForm_Xpos = Get_param(strAll, ss_CommForm, ss_Xpos, SettingCommForm_Xpos, 10, 500);
				SettingCommForm_Ypos = Get_param(strAll, ss_CommForm, ss_Ypos, SettingCommForm_Ypos, 10, 500);
				Port = Get_param(strAll, ss_CommForm, ss_Port, Port);
				SamplingPeriod = Get_param(strAll, ss_CommForm, ss_SamplingPeriod, SamplingPeriod);
				DataLength = Get_param(strAll, ss_CommForm, ss_DataLength, DataLength);
				Parity = Get_param(strAll, ss_CommForm, ss_Parity, Parity);
				StopBit = Get_param(strAll, ss_CommForm, ss_StopBit, StopBit);
				bps = Get_param(strAll, ss_CommForm, ss_bps, bps);
				Protocol = Get_param(strAll, ss_CommForm, ss_Protocol, Protocol);
				BCC = Get_param(strAll, ss_CommForm, ss_BCC, BCC);
				RecInterval = Get_param(strAll, ss_RecForm, ss_RecInterval, RecInterval);
				RecFile = Get_param(strAll, ss_RecForm, ss_RecFile, RecFile);
				RecOption1 = Get_param(strAll, ss_RecForm, ss_Option1, RecOption1);

				// LoopCnt is read after the step-form header; Save also writes an earlier copy
				// under [MainForm], which this search never reaches.
				for (int i = 0; i < Addrs.Length; i++)
				{
					Addrs[i] = Get_param(strAll, ss_MainForm, ss_Addrs[i], Addrs[i]);
					Modes[i] = Get_param(strAll, ss_MainForm, ss_Modes[i], Modes[i]);
					SVn[i] = Get_param(strAll, ss_MainForm, ss_SVn[i], SVn[i]);
					// Xpos= and Ypos= occur in many sections, so the search starts at this step
					// form's own header.
					StepForm_Xpos[i] = Get_param(strAll, ss_StepForm[i], ss_Xpos, StepForm_Xpos[i]);
					StepForm_Ypos[i] = Get_param(strAll, ss_StepForm[i], ss_Ypos, StepForm_Ypos[i]);
					for (int j = 0; j < 2; j++)
					{
						SVs[i, j] = Get_param(strAll, ss_StepForm[i], ss_SVs[j], SVs[i, j]);
						Tm[i, j] = Get_param(strAll, ss_StepForm[i], ss_Tm[j], Tm[i, j]);
						Pri[i, j] = Get_param(strAll, ss_StepForm[i], ss_Pri[j], Pri[i, j]);
					}
					LoopCnt[i] = Get_param(strAll, ss_StepForm[i], ss_LoopCnt[i], LoopCnt[i]);
				}

				HistoryForm_WW = Get_param(strAll, ss_HistoryForm, ss_WW, HistoryForm_WW);
				HistoryForm_HH = Get_param(strAll, ss_HistoryForm, ss_HH, HistoryForm_HH);
				HistoryForm_Xpos = Get_param(strAll, ss_HistoryForm, ss_Xpos, HistoryForm_Xpos);
				HistoryForm_Ypos = Get_param(strAll, ss_HistoryForm, ss_Ypos, HistoryForm_Ypos);


				SyncStepForm_Xpos = Get_param(strAll, ss_SyncStepForm, ss_Xpos, SyncStepForm_Xpos);
				SyncStepForm_Ypos = Get_param(strAll, ss_SyncStepForm, ss_Ypos, SyncStepForm_Ypos);

				for (int i = 0; i < 5; i++)
				{
					for (int j = 0; j < 2; j++)
					{
						SVsync[i, j] = Get_param(strAll, ss_SyncStepForm, ss_SVsync[i,j], SVsync[i,j]);
					}
				}
				HHsync = Get_param(strAll, ss_SyncStepForm,ss_HHsync,HHsync);
				MMsync = Get_param(strAll, ss_SyncStepForm,ss_MMsync,MMsync);
				CycHHsync = Get_param(strAll, ss_SyncStepForm,ss_CycHHsync,CycHHsync);
				CycMMsync = Get_param(strAll, ss_SyncStepForm,ss_CycMMsync,CycMMsync);
				LoopCntSync = Get_param(strAll,ss_SyncStepForm,ss_LoopCntSync,LoopCntSync);

			}
		}

		/// <summary>
		/// Rewrites the whole file from the current fields. Each WriteLine ends with the writer's
		/// default line break, which is the Environment.NewLine that Get_param looks for.
		/// </summary>
		public void Save()
		{
			System.IO.StreamWriter sw;

			// 設定ファイルがあるかどうか確認する
			if (File.Exists(ini_fileName))
			{
				sw = new System.IO.StreamWriter(ini_fileName, false, System.Text.Encoding.GetEncoding("Shift_JIS"));
			}
			else
			{
				sw = File.CreateText(ini_fileName);
				sw.Close();
				sw = new System.IO.StreamWriter(ini_fileName, false, System.Text.Encoding.GetEncoding("Shift_JIS"));
			}

			sw.WriteLine(ss_MainForm);
			sw.WriteLine(ss_Language+Language);
			sw.WriteLine(ss_Debag + Debag);
			sw.WriteLine(ss_CommDebag + CommDebag);
			sw.WriteLine(ss_Control + Control);

			sw.WriteLine(ss_WW + MainForm_WW);
			sw.WriteLine(ss_HH + MainForm_HH);
			sw.WriteLine(ss_Xpos + MainForm_Xpos);
			sw.WriteLine(ss_Ypos + MainForm_Ypos);
			sw.WriteLine(ss_CtrlMode + CtrlMode);

			// These per-channel lines sit inside [MainForm], ahead of any other section header.
			for (int i = 0; i < Addrs.Length; i++)
			{
				sw.WriteLine(ss_Addrs[i] + Addrs[i]);
				sw.WriteLine(ss_Modes[i] + Modes[i]);
				sw.WriteLine(ss_SVn[i] + SVn[i]);
				sw.WriteLine(ss_LoopCnt[i] + LoopCnt[i]);
			}

			sw.WriteLine(ss_GraphForm);
			sw.WriteLine(ss_WW + GraphForm_WW);
			sw.WriteLine(ss_HH + GraphForm_HH);
			sw.WriteLine(ss_Xpos + GraphForm_Xpos);
			sw.WriteLine(ss_Ypos + GraphForm_Ypos);
			sw.WriteLine(ss_TimeDiv + TimeDiv);
			sw.WriteLine(ss_Ymax + Ymax);
			sw.WriteLine(ss_Ymin + Ymin);

			sw.WriteLine(ss_CommForm);
			sw.WriteLine(ss_Xpos + SettingCommForm_Xpos);
			sw.WriteLine(ss_Ypos + SettingCommForm_Ypos);
			sw.WriteLine(ss_Port + Port);
			sw.WriteLine(ss_SamplingPeriod + SamplingPeriod);
			sw.WriteLine(ss_DataLength + DataLength);
			sw.WriteLine(ss_Parity + Parity);
			sw.WriteLine(ss_StopBit + StopBit);
			sw.WriteLine(ss_bps + bps);
			sw.WriteLine(ss_Protocol + Protocol);
			sw.WriteLine(ss_BCC + BCC);
			sw.WriteLine(ss_RecForm);
			sw.WriteLine(ss_RecInterval + RecInterval);
			sw.WriteLine(ss_RecFile + RecFile);
			sw.WriteLine(ss_Option1 + RecOption1);

			// One [StepFormN] section per channel; Addrs.Length must not exceed the five headers
			// in ss_StepForm.
			for (int i = 0; i < Addrs.Length; i++)
			{
				sw.WriteLine(ss_StepForm[i]);
				sw.WriteLine(ss_Xpos + StepForm_Xpos[i]);
				sw.WriteLine(ss_Ypos + StepForm_Ypos[i]);
				sw.WriteLine(ss_LoopCnt[i] + LoopCnt[i]);
				for (int j = 0; j < 2; j++)
				{
					sw.WriteLine(ss_SVs[j] + SVs[i, j]);
					sw.WriteLine(ss_Tm[j] + Tm[i, j]);
					sw.WriteLine(ss_Pri[j] + Pri[i, j]);
				}

			}

			sw.WriteLine(ss_VrtComm);
			// The vertical comm form position is written only when CommDebag is "true"; otherwise
			// its keys stand empty, so the form takes its own default position when read again.
			if (CommDebag.Equals("true"))
			{
				sw.WriteLine(ss_Xpos + VrtCommForm_Xpos);
				sw.WriteLine(ss_Ypos + VrtCommForm_Ypos);
			}
			else
			{
				sw.WriteLine(ss_Xpos);
				sw.WriteLine(ss_Ypos);
			}
			sw.WriteLine(ss_HistoryForm);
			sw.WriteLine(ss_WW + HistoryForm_WW);
			sw.WriteLine(ss_HH + HistoryForm_HH);
			sw.WriteLine(ss_Xpos + HistoryForm_Xpos);
			sw.WriteLine(ss_Ypos + HistoryForm_Ypos);

			sw.WriteLine(ss_SyncStepForm);
			sw.WriteLine(ss_Xpos + SyncStepForm_Xpos);
			sw.WriteLine(ss_Ypos + SyncStepForm_Ypos);

			for (int i = 0; i < 5; i++)
			{
				for (int j = 0; j < 2; j++)
				{
					sw.WriteLine(ss_SVsync[i,j] + SVsync[i,j]);
				}
			}
			sw.WriteLine(ss_HHsync+HHsync);
			sw.WriteLine(ss_MMsync+MMsync);
			sw.WriteLine(ss_CycHHsync+CycHHsync);
			sw.WriteLine(ss_CycMMsync+CycMMsync);
			sw.WriteLine(ss_LoopCntSync+LoopCntSync);
			// Close flushes the buffered lines and releases the file.
			sw.Close();

		}
	}
}
