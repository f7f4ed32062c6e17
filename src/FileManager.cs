/*
 * Keeps two outputs: a Shift_JIS history text file mirrored into a coloured history window, and a
 * CSV recording log whose full text is also held in memory in LoggBuff for timestamped copies.
 * Open_LogFile must run before Add_Log can write, since LogFileOpen starts false. Add_Log writes
 * only on every RecInterval-th call and can roll over to a numbered new file. A static Mutex
 * guards the log writer, LoggBuff and the row count across Open_LogFile, Add_Log, Close_LogFile
 * and the first copy method.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace AlleLix
{
  class FileManager
  {
    /// <summary>
    /// The Mutex is static, so all FileManager instances share one lock.
    /// </summary>
    static Mutex mutex = new Mutex();

    public ShowHistory_Form ShowHis;
    StreamWriter HisWriter;
    StreamWriter LogWriter;
    bool LogFileOpen;
    bool HisFileOpen;
    string LoggBuff;
    int LogFileRowCnt;
    int Counter,Cth;

    /// <summary>
    /// History window with no close box; OK hides it rather than closing it, so the same instance
    /// keeps its accumulated text.
    /// </summary>
    public class ShowHistory_Form : Form
    {
      public const string HisFileName = "ESMon_His.TXT";

      RichTextBox richText;
      Button OkBtn;
      InitialFile myInit;

      public ShowHistory_Form(InitialFile myInit)
      {

        this.myInit = myInit;
        int Xpos = Lib.Get_Val(myInit.HistoryForm_Xpos, 200);
        int Ypos = Lib.Get_Val(myInit.HistoryForm_Ypos, 140);
        int WW = Lib.Get_Val(myInit.HistoryForm_WW, 400);
        int HH = Lib.Get_Val(myInit.HistoryForm_HH, 400);

        ControlBox = false;
        Location = new Point(Xpos, Ypos);
        Size = new Size(WW, HH);
        Text = "History";


        richText = new RichTextBox();
        richText.Size = new Size(WW - 40, HH - 80);
        richText.Location = new Point(10, 10);
        Controls.Add(richText);



        try
        {
          // Existing history is loaded once, at construction; lines containing "<<Alarm" are shown
          // in red and all others in black.
          if (File.Exists(HisFileName))
          {
            Encoding enc = Encoding.GetEncoding("Shift_JIS");
            StreamReader sr = new StreamReader(HisFileName, enc);
            while (sr.Peek() > -1)
            {
              string ss = sr.ReadLine();
              ss += Environment.NewLine;
              if (ss.IndexOf("<<Alarm") >= 0)
              {
                richText.SelectionColor = Color.Red;
              }
              else
              {
                richText.SelectionColor = Color.Black;
              }
              richText.AppendText(ss);
            }
            sr.Close();
          }
        }
        catch (Exception e)
        {
          Console.WriteLine(e.Message);
        }



        Font myFont = new Font("ＭＳ ゴシック", 12, FontStyle.Bold);

        OkBtn = new Button();
        OkBtn.Size = new Size(80, 30);
        OkBtn.Location = new Point(WW / 2 - 40, HH - 70);
        OkBtn.Font = myFont;
        OkBtn.Text = "OK";
        OkBtn.Click += new System.EventHandler(this.OKBtn_Click);
        Controls.Add(OkBtn);






        SizeChanged += new System.EventHandler(this.SizeChange);

      }
      void OKBtn_Click(object sender, EventArgs e)
      {
        // Saves the window's position and size into the settings before hiding it.
        myInit.HistoryForm_Xpos = Location.X.ToString();
        myInit.HistoryForm_Ypos = Location.Y.ToString();
        myInit.HistoryForm_WW = Width.ToString();
        myInit.HistoryForm_HH = Height.ToString();


        Hide();
      }

      void SizeChange(object sender, EventArgs e)
      {
        int WW = Width;
        int HH = Height;

        myInit.HistoryForm_WW = WW.ToString();
        myInit.HistoryForm_HH = HH.ToString();


        // Keeps the margins used at construction: the text box is 40 narrower and 80 shorter than
        // the form, and the OK button sits centred 70 above the bottom.
        richText.Size = new Size(WW - 40, HH - 80);
        OkBtn.Location = new Point(WW / 2 - 40, HH - 70);
      }
      public void Add_Msg(Color myc, string ss)
      {
        string ss1 = ss + Environment.NewLine;
        richText.SelectionColor = myc;
        richText.AppendText(ss1);
      }
    }







    /// <summary>
    /// Counts non-overlapping occurrences by resuming each search just after the previous match;
    /// e.g. "a,b,c" with "," gives 2.
    /// </summary>
    public static int CountOf(string target, string str)
    {
      int count = 0;
      for (int i = target.IndexOf(str, 0); i != -1; i = target.IndexOf(str, i + str.Length))
      {
        count++;
      }
      return count;
    }


    /// <summary>
    /// Returns the next numbered file name: "rec.csv" gives "rec_(1).csv", "rec_(1).csv" gives
    /// "rec_(2).csv", and a name without ".csv" gets "_(1).csv" appended.
    /// </summary>
    public static string Get_NewFileName(string target, string str)
    {
      string targExtStr = "." + str;
      if (target.IndexOf(targExtStr) < 0)
      {
        return target + "_(1)." + str;
      }


      string fw = target.Substring(0,target.Length - targExtStr.Length);
      int ii = fw.IndexOf("_(");
      if (ii < 0)
      {
        return fw + "_(1)." + str;
      }


      // For "rec_(1)", the first "_(" is at index 3, so cs is "_(1)", aa is "rec", and the digits
      // between "_(" and ")" are parsed and incremented.
      int pos = fw.Length - ii;
      string cs = fw.Substring(ii, pos);
      string aa = fw.Substring(0, fw.Length - cs.Length);



      int cc = Lib.Get_Val(cs.Substring(2,cs.Length-3),0);
      cc++;

      return aa + "_(" + cc.ToString() + ")" + targExtStr;

    }



    public FileManager( InitialFile myInit )
    {
      ShowHis = new ShowHistory_Form(myInit);

      LogFileOpen = false;

      Encoding enc = Encoding.GetEncoding("Shift_JIS");

      try
      {
        // The history file is opened for appending; if it is missing it is created first and then
        // reopened with Shift_JIS. On failure HisFileOpen is false and Add_His only updates the
        // window.
        if(System.IO.File.Exists(ShowHistory_Form.HisFileName) )
        {
          HisWriter = new StreamWriter(ShowHistory_Form.HisFileName, true, enc);
        }
        else
        {
          HisWriter = System.IO.File.CreateText(ShowHistory_Form.HisFileName);
          HisWriter.Close();

          HisWriter = new StreamWriter(ShowHistory_Form.HisFileName, true, enc);
        }
        HisFileOpen = true;
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
        HisFileOpen = false;
      }



    }



    public bool Open_LogFile(int cnt,InitialFile myInit)
    {
      Encoding enc = Encoding.GetEncoding("Shift_JIS");
      string fn = myInit.RecFile;

      // RecInterval, default 100, sets how many Add_Log calls pass for each written row.
      Cth = Lib.Get_Val(myInit.RecInterval, 100);
      Counter = 0;



      // The header has a PV and an SV column per channel, with rooms numbered 5 - i; with cnt = 2
      // it reads Date Time,PV-5(℃),SV-5(℃),PV-4(℃),SV-4(℃),
      string ss = "Date Time,";
      for (int i = 0; i < cnt; i++)
      {
        int rm = 5-i;
        ss += "PV-" + rm.ToString() + "(℃),";
        ss += "SV-" + rm.ToString() + "(℃),";
      }
      ss += Environment.NewLine;

      try
      {
        mutex.WaitOne();


        // An existing file's text is loaded into LoggBuff with a fresh header appended, so each
        // open adds a header row to the same file instead of replacing it.
        if (File.Exists(fn) )
        {
          StreamReader rs = new StreamReader(fn, enc);
          LoggBuff = rs.ReadToEnd();
          rs.Close();

          LoggBuff += ss;

        }
        else
        {
          File.Create(fn).Close();
          LoggBuff = ss;

        }

        // The row count includes every header line, and Add_Log compares it with the rollover
        // limit.
        LogFileRowCnt = CountOf(LoggBuff, Environment.NewLine);

        try
        {
          LogWriter = new StreamWriter(fn, true, enc);
          LogWriter.Write(ss);
          LogFileOpen = true;
        }
        catch (Exception e)
        {
          Console.WriteLine(e.Message);
          LogFileOpen = false;
        }
      }
      finally
      {
        mutex.ReleaseMutex();
      }

        return LogFileOpen;

    }



    /// <summary>
    /// After this call HisFileOpen is false, so later Add_His calls only reach the window.
    /// </summary>
    public void Close_HisFile()
    {
      if (HisFileOpen)
      {
        HisWriter.Close();
      }
      HisFileOpen = false;
    }


    public void Close_LogFile()
    {
      try
      {
        mutex.WaitOne();

        if (LogFileOpen)
        {
          LogFileOpen = false;

          LogWriter.Close();
        }
      }
      finally
      {
        // LogFileOpen is cleared even if Close throws, so Add_Log stops writing after any close
        // attempt.
        LogFileOpen = false;
        mutex.ReleaseMutex();
      }


    }


    /// <summary>
    /// Writes one CSV row only on every Cth-th call: with Cth = 100, calls 100, 200 and so on
    /// write, and a Cth of zero or less disables logging. Each written row goes to the file, to
    /// LoggBuff and to the row count.
    /// </summary>
    public void Add_Log(InitialFile myInit,string tm,int cnt,string[] pv,string[] sv)
    {
      if (!LogFileOpen)
      {
        return;
      }


      if (Cth <= 0)
      {
        return;
      }

      Counter++;
      if (Counter < Cth)
      {
        return;
      }
      Counter = 0;




      try
      {
        mutex.WaitOne();




        string ss = tm + ",";
        for (int i = 0; i < cnt; i++)
        {
          if (pv[i].Equals("-999.9f"))
          {
            ss += "--" + ",";
          }
          else
          {
            ss += pv[i] + ",";
          }

          if (sv[i].Equals("-999.9f"))
          {
            ss += "--" + ",";
          }
          else
          {
            ss += sv[i] + ",";
          }


        }


        LogWriter.WriteLine(ss);
        LoggBuff += ss + Environment.NewLine;
        LogFileRowCnt++;

        // With RecOption1 set to "ON", reaching 200000 rows closes the file and continues under
        // the next numbered name from Get_NewFileName, which is stored back into RecFile; LoggBuff
        // then restarts with only the header.
        if ( myInit.RecOption1.Equals("ON") )
        {
          if ( LogFileRowCnt >= 200000 )
          {
            // Close_LogFile waits on the same Mutex this thread already owns; a Mutex can be
            // reacquired by its owning thread, so this nested call does not block.
            Close_LogFile();
            LogFileOpen = false;

            myInit.RecFile = Get_NewFileName(myInit.RecFile, "csv");
            File.Create(myInit.RecFile).Close();

            ss = "Date Time,";
            for (int i = 0; i < cnt; i++)
            {
              int rm = 5 - i;
              ss += "PV-" + rm.ToString() + "(℃),";
              ss += "SV-" + rm.ToString() + "(℃),";
            }
            ss += Environment.NewLine;

            LoggBuff = ss;
            LogFileRowCnt = CountOf(LoggBuff, Environment.NewLine);


            try
            {
              Encoding enc = Encoding.GetEncoding("Shift_JIS");
              LogWriter = new StreamWriter(myInit.RecFile, true, enc);
              LogWriter.Write(ss);
              LogFileOpen = true;
            }
            catch (Exception e)
            {
              Console.WriteLine(e.Message);
              LogFileOpen = false;
            }



          }
        }


      }
      finally
      {
        mutex.ReleaseMutex();
      }
    }

    /// <summary>
    /// Writes LoggBuff to a new file named from RecFile, with its last four characters replaced by
    /// a _yyyyMMdd_HHmmss stamp plus .csv, and returns that name; it returns "--" if RecFile does
    /// not exist.
    /// </summary>
    public string Make_CopyLogFile(InitialFile myInit)
    {
      string fn = myInit.RecFile;

      if (!File.Exists(fn))
      {
        return "--";
      }

      string sn;
      try
      {
        mutex.WaitOne();


        sn = fn.Substring(0, fn.Length - 4);
        sn += DateTime.Now.ToString("_yyyyMMdd_HHmmss");
        sn += ".csv";
        File.Create(sn).Close();


        Encoding enc = Encoding.GetEncoding("Shift_JIS");
        StreamWriter sw = new StreamWriter(sn, false, enc);
        sw.Write(LoggBuff);
        sw.Close();
      }
      finally
      {
        mutex.ReleaseMutex();
      }


      return sn;
    }

    /// <summary>
    /// Makes the same copy from LoggBuff under a name built from LogFileName, but reports a missing
    /// file or any exception in a message box instead of returning a name; WriteLine adds one extra
    /// line break at the end.
    /// </summary>
    public void Make_CopyLogFile(string LogFileName, DataLogger myLogger)
    {
      if (!File.Exists(LogFileName))
      {
        string ss = "ファイルが指定されていません。";
        MessageBox.Show(ss, "エラー",
           MessageBoxButtons.OK,
           MessageBoxIcon.Error);

        return;
      }


      try
      {
        string sn = LogFileName.Substring(0, LogFileName.Length - 4);

        sn += DateTime.Now.ToString("_yyyyMMdd_HHmmss");
        sn += ".csv";

        File.CreateText(sn).Close();





        Encoding enc = Encoding.GetEncoding("Shift_JIS");
        StreamWriter sw = new StreamWriter(sn, true, enc);

        sw.WriteLine(LoggBuff);

        sw.Close();
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message, "エラー",
           MessageBoxButtons.OK,
           MessageBoxIcon.Error);
      }



    }

    /// <summary>
    /// Appends "time,message" to the history file when it is open, and always adds "time:message"
    /// in the given colour to the history window.
    /// </summary>
    public void Add_His(Color myc, string ss)
    {

      string sn = DateTime.Now.ToString();
      string ss1 = DateTime.Now.ToString();

      if (HisFileOpen)
      {
        sn += ",";
        sn += ss;
        HisWriter.WriteLine(sn);
      }


      ss1 += ":";
      ss1 += ss;

      ShowHis.Add_Msg(myc, ss1);

    }
  }
}
