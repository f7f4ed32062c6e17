/*
 * Holds the application's status flags and record file name behind plain getters and setters, and
 * builds a one-line status text from them in Get_Text.
 */
namespace AlleLix
{
    class StatusManager
    {
        bool Connect;                                       // LORRIRIA
        InitialFile.CtrlModeNum CtrlMode;                   // CotrolMode
        bool Run;                                           // remote/localModeもrunFlagが上がった/下がった
        bool REC;
        bool TimerRun;                                      // 時計が動いている
        string RecFile;                                     // ファイル名またはFile空いるがあればUpdateする

        public StatusManager()
        {
            Connect = false;                                // LORRIRIA Off Line
            CtrlMode = InitialFile.CtrlModeNum.Monitor;     // Controll Mode
            Run = false;                                    // 停止状態
            REC = false;                                    // no recode
            TimerRun = false;                               // 時計停止
            RecFile = "-";                                  // 登録なし
        }

        public bool Get_Connect()
        {
            return (Connect);
        }
        public void Set_Connect(bool f)
        {
            Connect = f;
        }
        public void Set_CtrlMode(InitialFile.CtrlModeNum ii)
        {
            CtrlMode = ii;
        }
        public InitialFile.CtrlModeNum Get_CtrlMode()
        {
            return (CtrlMode);
        }
        // RunのFlageとrunLampを独立
        public bool Get_REC()
        {
            return (REC);
        }
        public void Set_REC(bool f)
        {
            REC = f;
        }

        public void Set_Run(bool f)
        {
            Run = f;
        }
        // runLampにする
        public bool Get_Run()
        {
            return (Run);
        }

        /// <summary>
        /// RecFile is read only by Get_Text, and only while REC is true.
        /// </summary>
        public void Set_RecFile(string ss)
        {
            RecFile = ss;
        }
        /// <summary>
        /// TimerRun is kept apart from Run; nothing in this class links the two.
        /// </summary>
        public void Set_TimerRun(bool f)
        {
            TimerRun = f;
        }
        public bool Get_TimerRun()
        {
            return (TimerRun);
        }
        /// <summary>
        /// Builds the text in a fixed order: connection; then Run or Stop, only when connected and
        /// in Syncro or Asyncro mode; then REC with the file name. For example, connected, Syncro,
        /// not running and recording "a.csv" gives "【Connect】【Stop】【REC:a.csv 】". In Monitor mode
        /// the Run/Stop part is left out.
        /// </summary>
        public string Get_Text()
        {
            string ss;
            if (Connect)
            {
                ss = "【Connect】";
            }
            else
            {
                ss = "【Disconnect】";
            }
            bool f;
            if (CtrlMode == InitialFile.CtrlModeNum.Syncro)
            {
                f = true;
            }
            else if (CtrlMode == InitialFile.CtrlModeNum.Asyncro)
            {
                f = true;
            }
            else
            {
                f = false;
            }

            // A non-short-circuit & on two bools; the result is the same as with &&.
            if (Connect & f)
            {
                if (Run)
                    ss = ss + "【Run】";
                else
                    ss = ss + "【Stop】";
            }
            if (REC)
            {
                ss = ss + "【REC:" + RecFile + " 】";
            }
            return (ss);
        }

    }
}
