/*
 * Turns a 10 ms WinForms timer into a once-per-second event by watching the wall-clock seconds.
 * Each tick compares DateTime.Now.Second with the last second seen and counts a change as one
 * elapsed second. Start resets the count, and Get_NowTime and Get_Counter format that count as a
 * time of day or as a duration.
 */
using System;
using System.Windows.Forms;

namespace AlleLix
{
    class OneSecClock
    {
        public Timer myTimer;       	                // Timer　のインスタンス 10ms
        public int Counter;                             // Tick数     
        int mySecond;                                   // 処理された秒
        DateTime StartTime;                             // カウンタ=0の時刻 
                                                        //********************************************************
        /*** CyCleTimer Methods ***/

        public OneSecClock(Timer timer)
        {
            myTimer = timer;
            myTimer.Enabled = false;
            myTimer.Interval = 10;
            myTimer.Tick += new EventHandler(Timer_Tick);
            myTimer.Stop();
        }
        // スタート　//
        public void Start()
        {
            // Does nothing while the timer runs, so a second Start does not reset the count.
            if (!myTimer.Enabled)
            {
                // Counter starts at -1 so the first, partial second is discarded. The first change
                // brings it to 0; the second records StartTime and brings it to 1; CyclicEvent
                // first fires on the third change.
                Counter = -1;
                mySecond = System.DateTime.Now.Second;
                myTimer.Enabled = true;
                myTimer.Start();
            }
        }
        //  on time  event　//

        public delegate void	// 委譲
            CyclicEventHandler(object sender, CyclicEventArgs e);
        public event CyclicEventHandler CyclicEvent;

        protected virtual void OnTime(CyclicEventArgs e)
        {
            if (CyclicEvent != null) CyclicEvent(this, e);

        }

        // optional arguments //
        public class CyclicEventArgs : System.EventArgs
        {
            public CyclicEventArgs()
            {
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (mySecond != System.DateTime.Now.Second)
            {
                mySecond = System.DateTime.Now.Second;
                if (Counter >= 0)
                {
                    if(Counter == 0)
                    {
                        StartTime = DateTime.Now;
                    }
                    else 
                    {
                        OnTime(new CyclicEventArgs());
                    }
                   
                }
                Counter++;
            }
        }
        public string Get_NowTime()
        {
            // Adds Counter, as minutes and seconds, to StartTime; for example, 125 gives 2 min 5
            // s. TimeSpan accepts minutes above 59.
            int m = Counter / 60;
            int s = Counter % 60;
            var ss = new TimeSpan(0, 0, m, s);
            string sss = (StartTime + ss).ToString();
            return (sss);
        }
        public string Get_Counter()
        {
            string ss = Lib.Sec_to_hhmmss(Counter);
            return (ss);
        }

    }
}
