using System.Runtime.InteropServices;

namespace AlleLix
{
    /// <summary>
    /// Keeps the PC awake while the program runs, so logging and the clock go on when it is left
    /// unattended.
    /// </summary>
    static class Win32ApiExecutionState
    {
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_CONTINUOUS = 0x80000000;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// ES_CONTINUOUS keeps the request in force until it is changed, so one call at start is
        /// enough.
        /// </summary>
        public static void PreventSleep()
        {
            SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED);
        }
    }
}
