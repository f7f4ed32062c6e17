/*
 * Builds and drives one channel's panel: a group box with a room label, PV and SV boxes, a counter
 * box and STEP/SET buttons, laid out by channel index. The InitialFile strings Control and
 * CtrlMode decide the layout, the colours, which buttons are added and enabled, and where the
 * shown SV and time values come from. Step, loop and counter state live in the shared TempControl.
 * Each tick method advances that state and then mirrors it into the text boxes, the Step_Form and
 * the Command's SV. Both EachTimer instances are created stopped with a 1000 ms interval. This
 * class never starts them or subscribes to their Tick, and the public tick methods take the
 * channel and Command from their caller.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlleLix
{
  class EachPannel
  {
    public GroupBox myGroup;
    LabelWrap myLabel;
    TextWrap cntText;
    TextWrap pvText;
    public TextWrap svText;
    public ButtonWrap stepBtn;
    public ButtonWrap setBtn;
    ToolTip myTips;
    int blinkCnt;
    public EachTimer StepTimer;
    public EachTimer SetTimer;

    Color myColor;
    int Ch;
    InitialFile myInit;
    TempControl myTPC;
    Step_Form myStepCtrl;





    public EachPannel(int ch,InitialFile myInit,TempControl myTPC,Step_Form myStepCtrl)
    {
      this.myInit = myInit;
      this.myTPC = myTPC;
      this.myStepCtrl = myStepCtrl;


      int xp = 10;
      // Panels stack vertically 80 pixels apart (75 high plus a 5 gap), so channel 2 starts at y =
      // 170.
      int yp = 10 + ch * ( 75+5 );
      // When Control is not "true" the buttons are not added, so the group is 40 pixels narrower
      // and each right-hand control shifts left by that offset.
      int ofs = myInit.Control.Equals("true") ? 0 : 40;
      this.Ch = ch;
      myColor = Grap_Form.Draw.LineColor[ch,0];
      string addr = myInit.Addrs[ch];

      blinkCnt = 0;



      myGroup = new GroupBox();
      myGroup.Location = new Point(xp,yp);
      myGroup.Size = new Size(310-ofs, 75);
      myGroup.BackColor = Color.Silver;


      // Rooms are numbered downward from the channel: channel 0 is room 5 and channel 4 is room 1,
      // the same 5 - i numbering FileManager uses in the log header.
      int room = 5 - ch;
      string ss1 = room.ToString() + "室";
      myLabel = new LabelWrap(new Label(), 5, 10, 45, 20, ss1, new Font(Language.Get_Font(myInit.Language), 13));
      myGroup.Controls.Add(myLabel.Lab);
      myTips = new ToolTip();
      myTips.SetToolTip(myLabel.Lab, "ADDR:" + addr);


      LabelWrap myLabel1 = new LabelWrap(new Label(), 150-ofs, 10, 40, 20, "PV", new Font("Arial", 13));
      myGroup.Controls.Add(myLabel1.Lab);


      LabelWrap myLabel2 = new LabelWrap(new Label(), 170-ofs, 48, 30, 20, "SV", new Font("Arial", 11));
      myGroup.Controls.Add(myLabel2.Lab);



      LabelWrap myLabelu = new LabelWrap(new Label(), 270-ofs, 11, 30, 20, "℃", new Font(Language.Get_Font(myInit.Language), 13));
      myGroup.Controls.Add(myLabelu.Lab);


      LabelWrap myLabelw = new LabelWrap(new Label(), 270-ofs, 48, 30, 20, "℃", new Font(Language.Get_Font(myInit.Language), 11));
      myGroup.Controls.Add(myLabelw.Lab);



      if( myInit.Control.Equals("true") )
      {
        cntText = new TextWrap(new TextBox(), 50, 10, 90, 20, new Font("Arial", 11));
      }
      else
      {
        // Without buttons, the counter box moves to the lower-left slot the buttons would
        // otherwise occupy.
        cntText = new TextWrap(new TextBox(), 10, 40, 90, 20, new Font("Arial", 11));
      }
      myGroup.Controls.Add(cntText.myText);


      pvText = new TextWrap(new TextBox(), 190 - ofs, 7, 78, 20, new Font("Arial", 15));
      pvText.myText.ReadOnly = true;
      myGroup.Controls.Add(pvText.myText);
      svText = new TextWrap(new TextBox(), 201 - ofs, 42, 67, 20, new Font("Arial", 13));
      svText.myText.ReadOnly = true;
      // The key filter only matters while Set_PanelColor leaves the SV box writable, which happens
      // in Async-Ctrl mode.
      svText.myText.KeyPress += new KeyPressEventHandler(TextBox_KeyPress);
      myGroup.Controls.Add(svText.myText);



      bool asyncCtrl = myInit.CtrlMode.Equals("Async-Ctrl");

      stepBtn = new ButtonWrap(ch, myInit.Language, 10, 40, 70);
      stepBtn.Set("2STEP", Color.Black, Color.LightGray, "2STEP", Color.White, Grap_Form.Draw.LineColor[ch, 0]);
      // STEP gets Get_Program and SET gets its negation as the second argument, so the two buttons
      // always start with opposite values.
      stepBtn.Set_Ena_Act(asyncCtrl, myTPC.Get_Program(ch,myInit));


      setBtn = new ButtonWrap(ch, myInit.Language, 80, 40, 70);
      setBtn.Set("SET", Color.Black, Color.LightGray, "SET", Color.White, Grap_Form.Draw.LineColor[ch, 0]);
      setBtn.Set_Ena_Act(asyncCtrl, !myTPC.Get_Program(ch, myInit));




      if (myInit.Control.Equals("true") )
      {
        myGroup.Controls.Add(stepBtn);
        myGroup.Controls.Add(setBtn);
      }




      // Both calls dereference the text boxes created above, so they must stay after them.
      Set_PanelColor(ch);
      Set_PanelValue(ch);




      StepTimer = new EachTimer();
      StepTimer.Set_Ch(ch);
      StepTimer.Enabled = false;
      StepTimer.Interval = 1000;
      StepTimer.Stop();

      SetTimer = new EachTimer();
      SetTimer.Set_Ch(ch);
      SetTimer.Enabled = false;
      SetTimer.Interval = 1000;
      SetTimer.Stop();

    }

    public void Set_PanelColor(int ch)
    {
      myGroup.BackColor = Color.LightGray;
      cntText.myText.ReadOnly = true;
      pvText.myText.ReadOnly = true;

      Color fc;
      Color bc;
      // Async-Ctrl shows PV in neutral colours; every other mode paints the PV box in the
      // channel's graph line colour.
      if (myInit.CtrlMode.Equals("Async-Ctrl"))
      {
        fc = Color.Black;
        bc = Color.LightGray;
      }
      else
      {
        fc = Color.White;
        bc = Grap_Form.Draw.LineColor[ch, 0];
      }

      pvText.myText.ForeColor = fc;
      pvText.myText.BackColor = bc;

      // Only Async-Ctrl takes a typed SV, which SET stores and sends.
      svText.myText.ReadOnly = !myInit.CtrlMode.Equals("Async-Ctrl");
      svText.myText.ForeColor = Color.Black;
      svText.myText.BackColor = Color.White;
    }


    public void Set_PanelValue(int ch)
    {
      // Each mode picks where the starting SV comes from. Sync-2Step uses the first sync SV
      // column. Async-Ctrl uses step 1's SV and time when the channel runs a program, or the plain
      // SVn value otherwise. Any other mode blanks both boxes.
      if (myInit.CtrlMode.Equals("Sync-2Step"))
      {
        cntText.myText.Text = "";
        Set_SV(Lib.Get_Val(myInit.SVsync[ch,0],-999.9f));
      }
      else if (myInit.CtrlMode.Equals("Async-Ctrl"))
      {
        if (myTPC.Get_Program(ch, myInit))
        {
          // Tm holds minutes, so an entry of "30" becomes 1800 seconds for the counter.
          Set_Counter(ch, Lib.Get_Val(myInit.Tm[ch,0],0) * 60);

          Set_SV(Lib.Get_Val(myInit.SVs[ch, 0], -999.9f));
        }
        else
        {
          cntText.myText.Text = "";

          Set_SV(Lib.Get_Val(myInit.SVn[ch], -999.9f) );
        }
      }
      else
      {
        cntText.myText.Text = "";
        svText.myText.Text = "";
      }

    }




      /// <summary>
      /// Turns the SV box yellow on every key press and lets through only control keys, digits and
      /// a single decimal point; a minus sign or any other character is swallowed by setting
      /// Handled.
      /// </summary>
      void TextBox_KeyPress(object sender, KeyPressEventArgs e)
    {
      svText.myText.BackColor = Color.Yellow;

      // コントロールキー押下時はそのまま表示
      if (Char.IsControl( e.KeyChar ))
      {
        e.Handled = false;

      }

      //数字キー押下
      else if ( Char.IsDigit(e.KeyChar) )
      {
        e.Handled = false;

      }

      //.キー押下（１回だけ
      else if (e.KeyChar == '.'
         && ((TextBox)sender).Text.IndexOf('.') < 0)
      {
        e.Handled = false;

      }

      else
      {
        e.Handled = true;
      }
    }

    /// <summary>
    /// Leaves exactly one of the two buttons enabled, chosen by whether the channel runs a program;
    /// Free_Btn undoes this by enabling both.
    /// </summary>
    public void Fixed_Btn(int ch)
    {
      if (myTPC.Get_Program(ch, myInit))
      {
        stepBtn.Set_Ena(true);
        setBtn.Set_Ena(false);
      }
      else
      {
        stepBtn.Set_Ena(false);
        setBtn.Set_Ena(true);
      }
    }
    public void Free_Btn()
    {
      stepBtn.Set_Ena(true);
      setBtn.Set_Ena(true);
    }



    public int Get_Step()
    {
      return myTPC.Get_Step();
    }
    public void Set_Step(int n)
    {
      myTPC.Set_Step(n);
    }


    public void Set_Counter(string ss)
    {
      cntText.myText.Text = ss;
    }
    /// <summary>
    /// Stores the seconds in TempControl and shows them with an S1- or S2- prefix only while a
    /// program runs; step 1 gives S1- and any other step gives S2-.
    /// </summary>
    public void Set_Counter(int ch, int sec)
    {
      myTPC.Set_Counter(sec);

      string ss = "";
      if (myTPC.Get_Program(ch, myInit))
      {
        ss = myTPC.Get_Step() == 1 ? "S1-" : "S2-";
      }
      ss += Lib.Sec_to_hhmmss(sec);

      cntText.myText.Text = ss;
    }


    public void Set_SV( float sv )
    {
      // -999.9 is the fallback used throughout this class for a missing value, so anything at or
      // below it shows blank; other values get one decimal, e.g. 25 shows as "25.0".
      svText.myText.Text = (sv <= -999.9f) ? "" : sv.ToString("F1");
    }
    public void Set_SV(string sv)
    {
      svText.myText.Text = sv;
    }
    public string Get_SV()
    {
      return svText.myText.Text;

    }
    public void Set_PV(string pv)
    {
      pvText.myText.Text = pv;
    }
    public string Get_PV()
    {
      return pvText.myText.Text;

    }
    public void Show_AsyncStep()
    {
      // Steps are one-based and rows zero-based, so step 2 selects row 1 and step 0 selects
      // nothing.
      int step = myTPC.Get_Step() - 1;
      if (step >= 0 )
      {
        myStepCtrl.Select_Row(step);
      }

    }


    /// <summary>
    /// Runs one tick of the asynchronous two-step program: it blinks STEP, passes the read PV and
    /// sent SV to TempControl, and shows the returned seconds. When the count runs out, it moves to
    /// the next step and loads that step's time and SV.
    /// </summary>
    public void StepTimer_AsyncTick(int ch, Command myCommand)
    {
      // The parity of blinkCnt toggles the button on each call: odd reverses it, even restores it.
      Blink_Step(blinkCnt++);

      float pv = myCommand.Get_rdPV( ch );
      float sv = myCommand.Get_sdSV( ch );

      int sec = myTPC.Cyclic_AsyncProgram(ch, pv, sv);


      string ss = myTPC.Get_Step() == 1 ? "S1-" : "S2-";
      string ss1 = Lib.Sec_to_hhmmss(sec);
      Set_Counter(ss + ss1);
      myStepCtrl.Show_Counter(ss1);


      // A positive count means the current step is still running, so nothing else changes on this
      // tick.
      if (sec > 0)
      {
        return;
      }



      // Step 1 always goes to step 2. Step 2 returns to step 1 for another loop unless the loop
      // limit is reached, in which case it ends at 0. Any other step also ends at 0.
      int step = myTPC.Get_Step();
      if( step == 1)
      {
        step = 2;
      }
      else if (step == 2)
      {
        bool rst = Is_End_AsyncCtrl(ch);
        if (rst)
        {
          step = 0;
        }
        else
        {
          step = 1;
        }
      }
      else
      {
        step = 0;
      }

      // stp is the zero-based column for the new step in Tm and SVs; for step 2 it is 1.
      int stp = (step - 1);
      myTPC.Set_Step(step);



      if (step> 0 )
      {
        // Tm is in minutes with a fallback of 10, so an unreadable entry gives 600 seconds.
        int tmset = Lib.Get_Val(myInit.Tm[ch,stp], 10) * 60;
        myTPC.Set_Counter(tmset);

        int loop = myTPC.Get_Loop();
        // The loop number is shown one-based.
        myStepCtrl.Show_Loop(loop+1);
        string stepSV = myInit.SVs[ch,stp];
        myStepCtrl.Show_Counter(tmset);



        // The new SV is both displayed and written into the Command as this channel's SV.
        Set_SV(stepSV);
        sv = Lib.Get_Val(stepSV, -999.9f);
        myCommand.Set_sdSV(ch, sv );
      }
    }




      /// <summary>
      /// Unlike the async tick, compares the count from Cyclic_Sync against clock-style thresholds
      /// and changes the step only once a threshold is reached.
      /// </summary>
      public void StepTimer_SyncTick(int ch, Command myCommand)
    {
      float pv = myCommand.Get_rdPV(ch);


      int sec = myTPC.Cyclic_Sync();
      int step = myTPC.Get_Step();
      int loop = myTPC.Get_Loop();

      string ss = step == 1 ? "S1-" : "S2-";
      string ss1 = Lib.Sec_to_hhmmss(sec);
      Set_Counter(ss + ss1);




      int chour,cmin,cset;
      if( step == 1)
      {
        int   shour = Lib.Get_Val(myInit.HHsync, 12);
        int   smin = Lib.Get_Val(myInit.MMsync, 0);
        // HHsync:MMsync is converted to seconds; the defaults 12:00 give 43200, so step 1 ends
        // once the count reaches that.
        int   sset = (shour*60+smin) * 60;
        if (sec >= sset)
        {
          myTPC.Set_Step(2);
        }

      }
      else if (step == 2)
      {
        chour = Lib.Get_Val(myInit.CycHHsync, 24);
        cmin  = Lib.Get_Val(myInit.CycMMsync, 24);
        // The cycle length is built the same way; with both fallbacks it is (24*60+24)*60 = 87840
        // seconds.
        cset  = (chour*60+cmin) * 60;

        if (sec >= cset)
        {

          bool rst = Is_End_SyncCtrl(loop);
          if (rst)
          {
            step = 0;
          }
          else
          {
            // Another loop restarts at step 1 with the counter reset to zero.
            step = 1;
            sec = 0;
            myTPC.Set_Counter(sec);

          }
          myTPC.Set_Step(step);
        }

      }
      else
      {
        myTPC.Set_Step(0);
      }



    }

    /// <summary>
    /// Counts the loop that just finished, stores it, and reports whether the configured loop count
    /// has been reached; a count of zero or less means the loops never end. With LoopCntSync = 3,
    /// loops 1 and 2 return false and loop 3 returns true.
    /// </summary>
    bool Is_End_SyncCtrl(int loop)
    {
      loop++;
      int lset = Lib.Get_Val(myInit.LoopCntSync, 0);
      myTPC.Set_Loop(loop);



      if (lset <= 0)
      {
        return false;
      }

      if (loop < lset)
      {
        return false;
      }

      return true;

    }
    /// <summary>
    /// Same rule as Is_End_SyncCtrl, but it reads the loop from TempControl and takes the limit per
    /// channel from LoopCnt.
    /// </summary>
    bool Is_End_AsyncCtrl(int ch)
    {
      int loop = myTPC.Get_Loop();
      loop++;
      myTPC.Set_Loop(loop);


      int lset = Lib.Get_Val(myInit.LoopCnt[ch], 0);

      if (lset <= 0)
      {
        return false;
      }

      if (loop < lset)
      {
        return false;
      }
      return true;

    }



    /// <summary>
    /// Blinks SET and shows the seconds Cyclic_Normal returns for the read SV, without a step
    /// prefix.
    /// </summary>
    public void SetTimer_Tick(int ch, Command myCommand)
    {
      Blink_Set(blinkCnt++);

      float sv = myCommand.Get_rdSV(ch);
      int sec = myTPC.Cyclic_Normal(sv);
      string ss = Lib.Sec_to_hhmmss(sec);
      cntText.myText.Text = ss;
    }


    void Blink_Step(int i)
    {
      if ((i & 1) == 1)
      {
        stepBtn.Reverse();
      }
      else
      {
        stepBtn.Origin();
      }
    }
    void Blink_Set( int i )
    {
      if ( (i & 1) == 1)
      {
        setBtn.Reverse();
      }
      else
      {
        setBtn.Origin();
      }
    }



    /// <summary>
    /// Timer that also carries the channel number given by Set_Ch, which Get_Ch reads back.
    /// </summary>
    public class EachTimer : Timer
    {
      int Ch;
      public void Set_Ch(int ch) { Ch = ch; }
      public int Get_Ch() { return Ch; }
    }










  }
}
