/*
 * Wraps a caller-supplied NumericUpDown, setting its position, size, font, range and starting
 * value in one constructor call.
 */
using System.Windows.Forms;
using System.Drawing;

namespace AlleLix
{
    class NumericUpDownWrap
    {
        public NumericUpDown myNumUpDown;
        public NumericUpDownWrap(NumericUpDown myNumUpDown, int xx, int yy, int ww, int hh, int max,int min, int val)
        {
            this.myNumUpDown = myNumUpDown;
            myNumUpDown.Location = new Point(xx, yy);
            myNumUpDown.Size = new Size(ww, hh);
            myNumUpDown.Font = new Font("Arial", 13);
            myNumUpDown.TextAlign = HorizontalAlignment.Right;
            // The range is set before Value because NumericUpDown rejects a Value outside
            // Minimum..Maximum, so val must lie within min..max.
            myNumUpDown.Minimum = (decimal)min;
            myNumUpDown.Maximum = (decimal)max;
            myNumUpDown.Value = (decimal)val;
        }
    }
}
