/*
 * Shows a fixed-size information dialog with an image, the version string passed in, and fixed
 * text, plus four buttons. The first button shows the history form handed to the constructor; the
 * other three open PDF documents from the Doc folder through Process.Start, or report that the
 * file is missing. OK closes the dialog.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace AlleLix
{
	class Information_Form : Form
	{
		private PictureBox pictureBox;
		private Button OkBtn;
		private const string AppName = "ESMon for LORRIRIA (JALVORIO Simple Monitor)";
		private const string Co = "TOKYO VALRAVIA Co,Ltd";
		private const string CopyRight = "Copyright 2022-2024";
		private FileManager.ShowHistory_Form myHis_Form;
		public Button[] myBtn = new Button[4];

		public Information_Form(string version, FileManager.ShowHistory_Form show_history )
		{
			myHis_Form = show_history;

			// Without a control box, the dialog is closed through the OK button.
			ControlBox = false;
			Location = new Point(200, 320);
			Size = new Size(400, 280);
			this.Text = AppName;
			Icon = new Icon("Graph\\EPMon.ico");

			pictureBox = new PictureBox();
			pictureBox.ImageLocation = "Graph\\Icon.png";
			pictureBox.Location = new Point(10, 10);
			pictureBox.Size = new Size(150, 130);
			this.Controls.Add(pictureBox);

			Font myfont = new Font("ＭＳ ゴシック", 10, FontStyle.Regular);
			Label label1 = new Label();
			label1.Size = new Size(200, 20);
			label1.Location = new Point(170, 10);
			label1.Font = myfont;
			label1.Text = version;
			this.Controls.Add(label1);
			Label label2 = new Label();
			label2.Size = new Size(200, 20);
			label2.Location = new Point(170, 35);
			label2.Font = myfont;
			label2.Text = Co;
			this.Controls.Add(label2);
			Label label3 = new Label();
			label3.Size = new Size(200, 20);
			label3.Location = new Point(170, 60);
			label3.Font = myfont;
			label3.Text = CopyRight;
			this.Controls.Add(label3);

			// Shared bold font for the four buttons and OK; the buttons stack 35 px apart from y =
			// 90.
			Font myfont1 = new Font("ＭＳ ゴシック", 11, FontStyle.Bold);
			for (int i = 0; i < myBtn.Length; i++)
			{
				myBtn[i] = new Button();
				myBtn[i].Size = new Size(170, 30);
				myBtn[i].Location = new Point(170, 90 + i*35);
				myBtn[i].Font = myfont1;
				myBtn[i].Click += new EventHandler(myBtn_Click);
				this.Controls.Add(myBtn[i]);
			}
			myBtn[0].Text = "履歴";
			myBtn[1].Text = "概要";
			myBtn[2].Text = "セットアップ方法";
			myBtn[3].Text = "マニュアル";

			OkBtn = new Button();
			OkBtn.Size = new Size(80, 30);
			OkBtn.Location = new Point(40, 195);
			OkBtn.Font = myfont1;
			OkBtn.Text = "OK";
			OkBtn.Click += new EventHandler(OKBtn_Click);
			this.Controls.Add(OkBtn);
		}
		private void myBtn_Click(object sender, EventArgs e)
		{
			if (sender.Equals(myBtn[0]))
			{
				// The same history form instance is reused; it is moved and shown only when it is
				// not already visible.
				if (!myHis_Form.Visible)
				{
					myHis_Form.Location = new Point(200, 140);
					myHis_Form.Show();
				}
				return;
			}
			if (sender.Equals(myBtn[1]))
			{
				String FName;
				FName = "Doc\\Outline.pdf";
				// Relative paths resolve against the current working directory, so the check fails
				// if the program runs from elsewhere.
				if(File.Exists(FName))
				{
					System.Diagnostics.Process.Start(FName);
				}
				else	
				{
					MessageBox.Show("Can't find Document.");
				}
				return;
			}
			if (sender.Equals(myBtn[2]))
			{
				String FName;
				FName = "Doc\\Setup.pdf";
				if (File.Exists(FName))
				{
					System.Diagnostics.Process.Start(FName);
				}
				else
				{
					MessageBox.Show("Can't find Document.");
				}
				return;
			}
			if (sender.Equals(myBtn[3]))
			{
				String FName;
				FName = "Doc\\ESMon _for_LORRIRIA.pdf";
				if (File.Exists(FName))
				{
					System.Diagnostics.Process.Start(FName);
				}
				else
				{
					MessageBox.Show("Can't find Document.");
				}
				return;
			}
		}

		/// <summary>
		/// Closing this dialog does not close the history form it may have opened.
		/// </summary>
		private void OKBtn_Click(object sender, EventArgs e)
		{
			Close();
		}

	}
}
