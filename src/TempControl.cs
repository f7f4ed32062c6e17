namespace AlleLix
{
    /// <summary>
    /// Step, counter and loop of one channel's running program. The counter counts seconds: down
    /// for a 2STEP step, up for Sync-2Step and a fixed set value.
    /// </summary>
    class TempControl
    {
        int Step;
        int Counter;
        int Loop;

        /// <summary>
        /// The channel and the settings are handed again to each call that needs them, so nothing
        /// is kept here; step, counter and loop start at 0.
        /// </summary>
        public TempControl(int ch, InitialFile myInit)
        {
        }

        public bool Get_Program(int ch, InitialFile myInit)
        {
            return myInit.Modes[ch].Equals("PROGRAM");
        }

        public int Get_Step() { return Step; }
        public void Set_Step(int n) { Step = n; }
        public int Get_Counter() { return Counter; }
        public void Set_Counter(int sec) { Counter = sec; }
        public int Get_Loop() { return Loop; }
        public void Set_Loop(int n) { Loop = n; }

        /// <summary>
        /// One second of a 2STEP step. Pri "Time" is the only priority, so the step runs by the
        /// clock alone; returns the seconds left.
        /// </summary>
        public int Cyclic_AsyncProgram(int ch, float pv, float sv)
        {
            Counter--;
            return Counter;
        }

        /// <summary>
        /// One second of Sync-2Step; returns the seconds counted since the loop began.
        /// </summary>
        public int Cyclic_Sync()
        {
            Counter++;
            return Counter;
        }

        /// <summary>
        /// One second of a fixed set value; returns the seconds counted since control began.
        /// </summary>
        public int Cyclic_Normal(float sv)
        {
            Counter++;
            return Counter;
        }
    }
}
