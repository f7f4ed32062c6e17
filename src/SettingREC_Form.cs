/*
 * A recording settings dialog for the interval, the CSV file path and the automatic-file-add
 * option kept in an InitialFile. The path box is read-only, so the file can be changed only
 * through a SaveFileDialog, which Get_FileName and Get_Holder seed from the current path. The 更新
 * button copies the interval, path and option into myInit; 閉じる only closes the dialog.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;


namespace AlleLix
{
    class SettingREC_Form : Form
    {
        /// <summary>
        /// Recording interval choices in seconds; the selected text itself is stored.
        /// </summary>
        public static string[] Interval = new string[] { "1", "2", "5", "10", "15", "20", "30", "60", "120", "180", "300" };
        InitialFile myInit;
        ComboBox myComb;
        TextBox myText;
        Button myBtn;
        CheckBox myChk;
        Button[] myBtns = new Button[2];
        //--------------
        public SettingREC_Form(InitialFile myInit)
        {
            // 【条件番号　設定】
            this.myInit = myInit;

            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(300, 300);
            this.Size = new System.Drawing.Size(690, 240);
            this.Text = "記録設定";
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            //**************************************************
            Label[] myLabels = new Label[2];
            for (int i = 0; i < 2; i++)
            {
                myLabels[i] = new Label();
                myLabels[i].Location = new Point(10, 23 + 35 * i);
                myLabels[i].Size = new Size(120, 30);
                myLabels[i].Font = new Font(Language.Get_Font(myInit.Language), 12);
                this.Controls.Add(myLabels[i]);
            }
            myLabels[0].Text = "記録間隔(秒):";
            myLabels[1].Text = "ファイル名:";
            //************
            myComb = new ComboBox();
            myComb.Size = new System.Drawing.Size(160, 30);
            myComb.Location = new Point(130, 20);
            myComb.Font = new Font(Language.Get_Font(myInit.Language), 13);
            // A saved interval that is not in the list selects the first entry, 1 second.
            int c = 0;
            for (int i = 0; i < Interval.Length; i++)
            {
                myComb.Items.Add(Interval[i]);
                if (myInit.RecInterval.Equals(Interval[i]))
                    c = i;
            }
            myComb.SelectedIndex = c;
            this.Controls.Add(myComb);
            //************
            myText = new TextBox();
            myText.Location = new Point(130, 55);
            myText.Size = new Size(400, 25);
            myText.Font = new Font(Language.Get_Font(myInit.Language), 13);
            myText.Text = myInit.RecFile;
            myText.ReadOnly = true;         // 文字列編集不可
            this.Controls.Add(myText);
            //***********
            myBtn = new Button();
            myBtn.Location = new Point(540, 52);
            myBtn.Size = new Size(120, 30);
            myBtn.Font = new Font(Language.Get_Font(myInit.Language), 11);
            myBtn.Text = "ファイル選択";
            myBtn.Click += new EventHandler(Btn_Click);
            this.Controls.Add(myBtn);
            //**************
            myChk = new CheckBox();
            myChk.Location = new Point(95, 108);
            myChk.Size = new Size(20, 20);
            // Only the exact text "ON" checks the box; the update button writes back "ON" or
            // "OFF".
            if (myInit.RecOption1.Equals("ON"))
                myChk.Checked = true;
            else
                myChk.Checked = false;
            this.Controls.Add(myChk);

            Label myLab = new Label();
            myLab.Location = new Point(120, 110);
            myLab.Font = new Font(Language.Get_Font(myInit.Language), 12);
            myLab.Size = new Size(200, 50);
            myLab.Text = ":自動ファイル追加";
            this.Controls.Add(myLab);

            //***********************************************************
            for (int i = 0; i < 2; i++)
            {
                myBtns[i] = new Button();
                myBtns[i].Location = new Point(150 + i * 140, 160);
                myBtns[i].Size = new Size(100, 30);
                myBtns[i].Font = new Font(Language.Get_Font(myInit.Language), 13);
                myBtns[i].Click += new EventHandler(Btn_Click);
                this.Controls.Add(myBtns[i]);

            }
            myBtns[0].Text = "更新";
            myBtns[1].Text = "閉じる";
            //***************************************


        }
        /// <summary>
        /// One handler serves the file button and both bottom buttons, told apart by comparing
        /// sender.
        /// </summary>
        private void Btn_Click(object sender, EventArgs e)
        {
            // 【登録ファイル指定】
            if (sender.Equals(myBtn))
            {
                SaveFileDialog mysd = new SaveFileDialog();
                // SaveFileDialogクラスのインスタンスを作成
                mysd.FileName = Get_FileName(myText.Text);
                // getHolderName
                string ss = Get_Holder(myText.Text);
                // "--" from Get_Holder means no usable folder, so the dialog starts in the
                // process's current directory.
                if (ss.Equals("--"))
                    mysd.InitialDirectory = System.IO.Directory.GetCurrentDirectory();
                else
                    mysd.InitialDirectory = ss;
                mysd.Filter = "CSV File(*.csv)|*.csv|All File(*.*)|*.*";
                mysd.FilterIndex = 0;   // はじめに選択されているもの
                mysd.Title = "Select save file";

                if (mysd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Console.WriteLine(mysd.FileName);
                    myText.Text = mysd.FileName;
                    // The chosen path goes into myInit at once, even if the dialog is later closed
                    // without pressing 更新.
                    myInit.RecFile = mysd.FileName;
                }
            }
            // 【更新】
            if (sender.Equals(myBtns[0]))
            {
                // SelectedIndex indexes Interval directly because the combo items were added in
                // the same order.
                myInit.RecInterval = Interval[myComb.SelectedIndex];
                myInit.RecFile = myText.Text;
                if (myChk.Checked)
                    myInit.RecOption1 = "ON";
                else
                    myInit.RecOption1 = "OFF";

            }
            // 【閉じる】
            if (sender.Equals(myBtns[1]))
            {
                Close();

            }

        }
        //***********************************************
        //　記録ファイルName 
        public static string Get_FileName(string ss)
        {
            // Returns the text after the last backslash, or the whole string if there is none. For
            // "C:\data\log.csv" the last backslash is at 7, so j = 15 - 8 = 7 and the result is
            // "log.csv". A trailing backslash gives an empty name.
            int i = ss.LastIndexOf("\\");
            if (i < 0)
                return (ss);
            int j = ss.Length - (i + 1);
            string myFileName = ss.Substring(i + 1, j);
            return (myFileName);
        }
        //　記録ファイル　カレントディレクトリチェック
        public static string Get_Holder(string ss)
        {
            // Returns the part before the last backslash when that folder exists, e.g. "C:\data"
            // for "C:\data\log.csv". No backslash, or a folder that does not exist, gives "--".
            int i = ss.LastIndexOf("\\");
            if (i < 0)
                return ("--");
            string s = ss.Substring(0, i);
            if (Directory.Exists(s))
                return (s);
            else
                return ("--");          //current directroy
        }
 
    }
}
