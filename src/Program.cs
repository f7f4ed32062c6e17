/*
 * Entry point: enables visual styles, calls Win32ApiExecutionState.PreventSleep, then runs
 * MainForm on the STA thread that WinForms requires until that form closes.
 */
using System;
using System.Windows.Forms;


namespace AlleLix
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Win32ApiExecutionState.PreventSleep();      // Skeep OFF
            Application.Run(new MainForm());

        }

    }
}
