/*
 * Keeps a growing history of process values, one float list per channel, with Cnt counting the
 * samples added. Strings go in and out through one shared encoding: -999.9 means no value, 1201
 * and above shows as "HHHHH", and -1 and below as "LLLLL".
 */
using System;
using System.Collections.Generic;

namespace AlleLix
{
    class DataLogger
    {
        List<float>[] PV;
        int Cnt;
        int Num;
        float[] LastPV;

        public DataLogger(int num)
        {
            Num = num;
            Init(num);
        }
        public void Init(int n)
        {
            Cnt = 0;
            PV = new List<float>[n];
            LastPV = new float[n];
            for (int i = 0; i < n; i++)
            {
                PV[i] = new List<float>();
                LastPV[i] = -999.9F;
            }
        }

        public int Get_Num()
        {
            return Num;
        }
        public int Get_Cnt()
        {
            return Cnt;
        }

        public float Get_ValPV(int ch, int n)
        {
            return PV[ch][n];
        }

        /// <summary>
        /// The checks run in order, so -999.9 shows "--" before the "LLLLL" test is reached. For
        /// example, 1201.0 shows "HHHHH" and 25.04 shows "25.0".
        /// </summary>
        public string Get_PV(int ch, int n)
        {
            float f = PV[ch][n];
            float max = 1201F;
            float min = -1F;
            if (f <= -999.9F) return "--";
            if (f >= max) return "HHHHH";
            if (f <= min) return "LLLLL";
            return f.ToString("F1");
        }

        public void Add(float[] pv)
        {
            // Reads Num entries from pv, so the array needs at least that many.
            for (int i = 0; i < Num; i++)
            {
                PV[i].Add(pv[i]);
                LastPV[i] = pv[i];
            }
            Cnt++;
        }
        public void Add(string[] pv)
        {
            float[] p = new float[Num];
            for (int i = 0; i < Num; i++)
            {
                // The over and under markers map back to the limits Get_PV uses, so a logged
                // marker reads back as the same marker.
                if (pv[i].Equals("HHHHH"))
                {
                    p[i] = 1201F;
                    continue;
                }
                if (pv[i].Equals("LLLLL"))
                {
                    p[i] = -1F;
                    continue;
                }
                p[i] = Lib.Get_Val(pv[i], -999.9F);
            }
            Add(p);
        }
    }
}
