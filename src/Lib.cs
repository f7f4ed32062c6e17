/*
 * Small shared helpers for the user interface and for converting between text, numbers and byte
 * arrays. Language picks a font name from a language code, and LabelWrap and TextWrap configure an
 * existing control in place. Lib holds static parsing, clamping, time formatting and buffer
 * routines that work on ASCII digits and pad with '0'.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace AlleLix {
    class Language
    {
        /// <summary>
        /// The comparison is exact and case-sensitive; codes other than "Jp" and "Cn" get Arial,
        /// and a null lang throws.
        /// </summary>
        public static string Get_Font(string lang)
        {
            string Font;
            if (lang.Equals( "Jp"))
            {
                Font = "ＭＳ ゴシック";
            }
            else if (lang.Equals( "Cn"))
            {
                Font = "SimSun";
            }
            else
            {
                Font = "Arial";
            }
            return Font;
        }
    }
    class LabelWrap
    {
        public Label Lab;
        /// <summary>
        /// Both constructors modify the label passed in and keep it in Lab; the second turns on
        /// AutoSize and leaves the text as it was.
        /// </summary>
        public LabelWrap(Label myLab, int x, int y, int w, int h, string ss, Font font)
        {
            Lab = myLab;
            Lab.Font = font;
            Lab.Location = new Point(x, y);
            Lab.Size = new System.Drawing.Size(w, h);
            Lab.Text = ss;
        }
        public LabelWrap(Label myLab, Font font, int x, int y, Color fc, Color bc)
        {
            Lab = myLab;
            Lab.Font = font;
            Lab.Location = new Point(x, y);
            Lab.AutoSize = true;
            Lab.ForeColor = fc;
            Lab.BackColor = bc;
            Lab.TextAlign = ContentAlignment.MiddleLeft;
        }
    }
    class TextWrap
    {
        public TextBox myText;
        /// <summary>
        /// Takes an existing TextBox, sets its font, position and size, and keeps the reference in
        /// myText; the box is changed in place.
        /// </summary>
        public TextWrap(TextBox myText, int x, int y, int w, int h, Font font)
        {
            this.myText = myText;
            myText.Font = font;
            myText.Location = new Point(x, y);
            myText.Size = new Size(w, h);
        }
    }
    class Lib
    {
        /// <summary>
        /// Inclusive clamp: (5,10,20) gives 10 and (25,10,20) gives 20.
        /// </summary>
        public static int Get_MinMaxVal(int val, int min, int max)
        {
            if (val <= min) return min;
            if (val >= max) return max;
            return val;
        }
        /// <summary>
        /// Returns d when ss is null or not an integer, for example Get_Val("12a", 0) gives 0.
        /// </summary>
        public static int Get_Val(string ss, int d)
        {
            int num;
            if (!int.TryParse(ss, out num))
            {
                num = d;
            }
            return num;
        }
        public static float Get_Val(string ss, float d)
        {
            float num;
            if (!float.TryParse(ss, out num))
            {
                num = d;
            }
            return num;
        }
        /// <summary>
        /// On failure val is -999.9f, so callers should test the returned bool.
        /// </summary>
        public static bool Get_Val(string ss, out float val)
        {
            float num;
            bool b;
            if (float.TryParse(ss, out num))
            {
                val =num;
                b = true;
            }
            else
            {
                val = -999.9f;
                b = false;
            }
            return b;
        }
        /// <summary>
        /// Parses len ASCII bytes starting at offset n: for "X025.5", n 1 and len 5 give 25.5.
        /// Reading past the end of ans throws.
        /// </summary>
        public static bool Get_Val(Byte[] ans, int n, int len, out float val)
        {
            Byte[] b = new Byte[len];
            for (int i = 0; i < b.Length; i++) b[i] = ans[i + n];
            if (float.TryParse(System.Text.Encoding.ASCII.GetString(b), out val))
                return true;
            return false;
        }
        public static bool Get_Val(Byte[] ans, int n, int len, out int val)
        {
            Byte[] b = new Byte[len];
            for (int i = 0; i < b.Length; i++) b[i] = ans[i + n];
            if (int.TryParse(System.Text.Encoding.ASCII.GetString(b), out val))
                return true;
            return false;
        }
        /// <summary>
        /// 3725 gives "01:02:05"; hours are not wrapped, so 90000 gives "25:00:00".
        /// </summary>
        public static string Sec_to_HHMMSS(int sec)
        {
            int se = sec % 60;
            int mi= sec / 60;
            int ho = mi / 60;
            int mm = mi % 60;
            return ho.ToString("00") + ":" + mm.ToString("00") + ":" + se.ToString("00");
        }

        /// <summary>
        /// Unparsable input gives "0.0" whatever f asks for.
        /// </summary>
        public static string Format_FloatStrings(string ss, string f)
        {
            float num;
            if (float.TryParse(ss, out num))
            {
                return num.ToString(f);
            }
            return "0.0";
        }
        /// <summary>
        /// "90" becomes 5400 seconds, giving "01:30:00".
        /// </summary>
        public static string Min_to_HHMMSS(string min)
        {
            return Sec_to_HHMMSS(Get_Val(min, 0) * 60);
        }
        public static string Min_to_hhmm(int val)
        {
            int mm = val % 60;
            int hh = val / 60;
            string ss = hh.ToString("d2") + ":" + mm.ToString("d2");

            return ss;
        }
        public static string Sec_to_hhmmss(int val)
        {
            if (val < 0) return "";
            int dd = val % 60;
            int mm = val / 60;
            int hh = mm / 60;
            mm = mm % 60;
            string ss = hh.ToString("d2") + ":" + mm.ToString("d2") + ":" + dd.ToString("d2");
            return ss;
        }
        /// <summary>
        /// "12" gives '1' here and '2' from the Lo version; a single "5" gives 0x30 ('0') and '5'.
        /// </summary>
        public static byte Get_Addr_HiByte(string ss)
        {
            if (ss.Length <= 0) return 0x30;
            if (ss.Length <= 1) return 0x30;
            return (byte)ss[0];
        }
        public static byte Get_Addr_LoByte(string ss)
        {
            if (ss.Length <= 0) return 0x30;
            if (ss.Length <= 1) return (byte)ss[0];
            return (byte)ss[1];
        }

        /// <summary>
        /// Right-aligns ss with leading '0' bytes, so "25" in four bytes is "0025"; a longer ss
        /// keeps only its first val.Length characters.
        /// </summary>
        public static void Get_FormatVal(string ss, Byte[] val)
        {
            int num1 = ss.Length;
            int num2 = val.Length;
            int num3 = num2 - num1;
            if (num3 < 0) num3 = 0;
            for (int i = 0; i < num3; i++)
            {
                val[i] = 0x30;
            }
            for (int i = num3; i < num2; i++)
            {
                val[i] = (byte)ss[i - num3];
            }
        }
        /// <summary>
        /// Fills val from the start of the formatted text, so 7 with "D3" in three bytes is "007";
        /// shorter text throws.
        /// </summary>
        public static void Get_ValString(byte[] val,int num,string dgt)
        {
            string ss = num.ToString(dgt);
            int len = val.Length;
            for (int i = 0; i < len; i++)
            {
                val[i] = (byte)ss[i];
            }
        }
		/// <summary>
		/// Formats with one decimal and pads on the left, so 2.5 in five bytes is "002.5".
		/// </summary>
		public static void Get_ValString(byte[] val, float num, string fp)
		{
			string ss = num.ToString("F1");
			int len = val.Length;
			int z = len - ss.Length;
			int j = 0;
			for (int i = 0; i < len; i++)
			{
				if (z > 0) 
				{
					z--;
					val[i] = 0x30;
				}
				else 
					val[i] = (byte)ss[j++];
			}
		}
		/// <summary>
		/// {0x02, 0x41} gives "02 41 ", trailing space included.
		/// </summary>
		public static string DimByte_to_HexString(int len, byte[] bb)
        {
            string ss = "";
            for (int i = 0; i < len; i++)
            {
                ss += bb[i].ToString("X2");
                ss += " ";
            }
            return ss;
        }
        public static string DimByte_to_HexString(string r)
        {
            int len = r.Length;
            byte[] bb = new byte[len];
            for (int i = 0; i < len; i++)
            {
                bb[i] = (byte)r[i];
            }
            return DimByte_to_HexString(len,bb);
        }
        /// <summary>
        /// Both msg and dim must be at least n long.
        /// </summary>
        public static int String_to_ByteDim(int n,string msg,byte[] dim)
        {
            for(int i=0;i<n;i++)
            {
                dim[i]=(byte) msg[i];
            }
            return n;
        }
    }
}
