/*
 * A fixed-height (30 px) bold button that holds two looks, a normal one (nT, nFC, nBC) and an
 * active one (pT, pFC, pBC), and paints itself from the Ena and Act flags. Callers load both looks
 * with Set, then change the flags through Set_Ena, Set_Act or Set_Ena_Act, each of which repaints
 * through Refine. Reverse and Origin repaint the colours directly and leave the flags alone.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AlleLix
{
    class ButtonWrap : Button
    {
        // ***********************************************************
        int Ch;
        // ***********************************************************
        bool Ena;
        bool Act;

        /// <summary>
        /// Texts for the normal (n) and active (p) looks. Until Set is called both are empty and
        /// all four colours are ColorDisable.
        /// </summary>
        string nT;
        string pT;

        Color nFC;
        Color nBC;
        Color pFC;
        Color pBC;

        // ***********************************************************
        static Color ColorDisable = Color.WhiteSmoke;

        // ***********************************************************
        public ButtonWrap(string lang, int xx, int yy, int ww)
        {
            Ena = false;
            Act = false;
            Size = new Size(ww, 30);
            Location = new Point(xx, yy);
            Font = new Font(Language.Get_Font(lang), 12, FontStyle.Bold);

            nT = "";
            pT = "";

            nFC = ColorDisable;
            nBC = ColorDisable;
            pFC = ColorDisable;
            pBC = ColorDisable;
        }

        /// <summary>
        /// Only this constructor stores a channel id; with the other constructors Get_Ch returns 0.
        /// </summary>
        public ButtonWrap(int id, string lang, int xx, int yy, int ww)
        {
            Ch = id;
            Ena = false;
            Act = false;
            Size = new Size(ww, 30);
            Location = new Point(xx, yy);
            Font = new Font(Language.Get_Font(lang), 12, FontStyle.Bold);

            nT = "";
            pT = "";

            nFC = ColorDisable;
            nBC = ColorDisable;
            pFC = ColorDisable;
            pBC = ColorDisable;
        }

        public ButtonWrap(string lang, int xx, int yy)
        {
            Ena = false;
            Act = false;
            Size = new Size(60, 30);
            Location = new Point(xx, yy);
            // This overload passes lang straight in as the font family name, with no
            // Language.Get_Font lookup, and fixes the width at 60.
            Font = new Font(lang, 12, FontStyle.Bold);

            nT = "";
            pT = "";

            nFC = ColorDisable;
            nBC = ColorDisable;
            pFC = ColorDisable;
            pBC = ColorDisable;
        }

        /// <summary>
        /// Stores the looks without repainting; they show at the next Set_Ena, Set_Act or
        /// Set_Ena_Act call.
        /// </summary>
        public void Set(string nT, Color nFC, Color nBC, string pT, Color pFC, Color pBC)
        {
            this.nT = nT;
            this.nFC = nFC;
            this.nBC = nBC;

            this.pT = pT;
            this.pFC = pFC;
            this.pBC = pBC;
        }

        public void Set(bool ena, bool act, string nT, Color nFC, Color nBC, string pT, Color pFC, Color pBC)
        {
            Set(nT, nFC, nBC, pT, pFC, pBC);
            Set_Ena_Act(ena, act);
        }

        /// <summary>
        /// A disabled button ignores both looks and shows a blank space on silver, whatever Act
        /// holds.
        /// </summary>
        private void Refine()
        {
            if (Ena)
            {
                Text = (Act) ? pT : nT;
                ForeColor = (Act) ? pFC : nFC;
                BackColor = (Act) ? pBC : nBC;
            }
            else
            {
                Text = " ";
                ForeColor = Color.Silver;
                BackColor = Color.Silver;
            }
        }

        public void Set_Ena(bool ena)
        {
            Ena = ena; Refine();
        }

        public void Set_Act(bool act)
        {
            Act = act; Refine();
        }

        public void Set_Ena_Act(bool ena, bool act)
        {
            Ena = ena; Act = act; Refine();
        }

        /// <summary>
        /// Paints the active colours swapped (foreground pBC, background pFC). Only a disabled
        /// button, whose text Refine blanked, gets its Act-selected text back. Origin restores the
        /// unswapped active colours the same way. Neither method changes Ena or Act, so the next
        /// Refine overrides them.
        /// </summary>
        public void Reverse()
        {
            if (!Ena)
            {
                Text = (Act) ? pT : nT;
            }
            ForeColor = pBC;
            BackColor = pFC;
        }

        public void Origin()
        {
            if (!Ena)
            {
                Text = (Act) ? pT : nT;
            }
            ForeColor = pFC;
            BackColor = pBC;
        }

        public int Get_Ch() { return Ch; }
        public bool Get_Act() { return Act; }
        public bool Get_Ena() { return Ena; }
    }
}
