/*
 * A small error window that reuses one form instance. Show_Message updates the title and text, and
 * shows the form only when it is not already visible. The OK button hides it again, so the next
 * error can show it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;



namespace AlleLix
{
    public class CommError_MessageBox : System.Windows.Forms.Form
    {
        /// <summary>
        /// True while the form is shown through Show_Message; Btn_Click clears it, so repeated
        /// errors only replace the text instead of calling Show again.
        /// </summary>
        bool Flag;
        Label Message;
        Button btn;
        public CommError_MessageBox()
        {
            Flag = false;
            this.Size = new Size(250, 110);
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(500, 350);
            this.Text = "Comm Port Error";
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            // With no control box, the OK button is the only way to dismiss the window.
            this.ControlBox = false;
            Message = new Label();
            Message.Location = new System.Drawing.Point(20, 10);
            Message.Size = new System.Drawing.Size(200, 30);
            Message.Font = new Font("ＭＳ ゴシック", 11);
            this.Controls.Add(Message);

            btn = new Button();
            btn.Location = new System.Drawing.Point(100, 40);
            btn.Font = new Font("ＭＳ ゴシック", 11);
            btn.Text = "OK";
            btn.Click += new EventHandler(Btn_Click);
            this.Controls.Add(btn);

        }
        private void Btn_Click(object sender, EventArgs e)
        {
            this.Hide();
            Flag = false;
        }
        public void Show_Message(string lab, string ss)
        {
            this.Text = lab;
            Message.Text = ss;
            if (!Flag)
            {
                this.Show();
                Flag = true;
            }
        }
    }
}
