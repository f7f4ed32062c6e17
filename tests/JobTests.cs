/*
 * End-to-end tests that drive MainForm the way a user would. Each Fact builds an App from ini
 * lines inside a using block and works the controls through Priv, which reaches private fields and
 * handlers by name. It then checks both the screen and the InitialFile settings. Serial traffic
 * and time are advanced by hand through app.Cycle, app.Second and direct timer-tick calls, so each
 * test decides exactly how many polls or seconds pass. The exit test reads the saved ini back
 * after the form is gone.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace AlleLix.Tests
{
    /// <summary>One test a job, through MainForm as the user drives it.</summary>
    public class JobTests
    {
        /// <summary>
        /// The ini lines that switch control on; With appends further section headers or key=value
        /// lines after them.
        /// </summary>
        static readonly string[] Control = { "[MainForm]", "Control=true" };
        static string[] With(params string[] more) { return Control.Concat(more).ToArray(); }

        [Fact]
        public void Start_blocks_sleep_and_shows_five_panels_six_buttons_and_the_graph()
        {
            // The call sets ES_CONTINUOUS with ES_SYSTEM_REQUIRED; the test fails here if that
            // call throws before the form is built.
            Win32ApiExecutionState.PreventSleep();
            using (App app = new App())
            {
                Assert.Equal("【Disconnect】", app.Status);
                // Btn takes row and column of the button grid; (1, 1) is left out because it must
                // still be disabled.
                string[] texts = { app.Btn(0, 0).Text, app.Btn(0, 1).Text, app.Btn(1, 0).Text, app.Btn(2, 0).Text, app.Btn(2, 1).Text };
                Assert.Equal(new[] { "通信設定", "通信接続", "記録設定", "お知らせ", "終了" }, texts);
                Assert.False(app.Btn(1, 1).Get_Ena());      // 記録開始 waits for a connection
                // Rooms run 5 down to 1 because channel n is room 5 - n, the same mapping
                // Step_Form and SyncStep_Form use.
                string[] rooms = app.Pannel.eachPanel.Select(p => Priv.Get<LabelWrap>(p, "myLabel").Lab.Text).ToArray();
                Assert.Equal(new[] { "5室", "4室", "3室", "2室", "1室" }, rooms);
                Grap_Form graph = Priv.Get<Grap_Form>(app.Form, "myDrawGrap");
                Assert.True(graph.Visible);
                // The title carries the port path, which before any settings change is
                // app.Line.Slave.
                Assert.Equal("ESMon for LORRIRIA [ " + app.Line.Slave + "]", graph.Text);
            }
        }

        [Fact]
        public void Comm_settings_store_port_protocol_and_debug_values_and_give_the_buttons_back()
        {
            string link = "/dev/ttyS77";     // SerialPort.GetPortNames lists /dev/ttyS*
            using (App app = new App("[MainForm]", "Debag=true"))
            {
                // Clears a link left by an earlier failed run, since ln -s refuses a name that
                // already exists.
                File.Delete(link);
                try
                {
                    // WaitForExit makes sure the link exists before the dialog lists the ports, so
                    // comb[0] can select it by value.
                    System.Diagnostics.Process.Start("ln", "-s " + app.Line.Slave + " " + link).WaitForExit();
                    Priv.Click(app.Btn(0, 0));
                    // While the settings dialog is open, the connect button stays disabled.
                    Assert.False(app.Btn(0, 1).Get_Ena());
                    SettingComm_Form f = Priv.Get<SettingComm_Form>(app.Form, "mySettingCommForm");
                    ComboBox[] comb = Priv.Get<ComboBox[]>(f, "myComb");
                    comb[0].SelectedItem = link;
                    comb[1].SelectedIndex = 0;              // RKC frames
                    comb[6].SelectedItem = "OFF";           // BCC
                    // Channel 0's address of 7 is stored as the string "7" in Addrs[0].
                    Priv.Get<NumericUpDown[]>(f, "addrNumUpDown")[0].Value = 7;
                    Button[] btn = Priv.Get<Button[]>(f, "buttons");
                    // btn[0] writes the dialog values into app.Init; btn[1] closes the dialog,
                    // gives both buttons back and renames the graph.
                    Priv.Click(btn[0]);
                    Assert.Equal(link, app.Init.Port);
                    Assert.Equal("LORRIRIA-1000", app.Init.Protocol);
                    Assert.Equal("OFF", app.Init.BCC);
                    Assert.Equal("7", app.Init.Addrs[0]);
                    Priv.Click(btn[1]);
                    Assert.True(app.Btn(0, 0).Get_Ena() && app.Btn(0, 1).Get_Ena());
                    Assert.Equal("ESMon for LORRIRIA [ " + link + "]", Priv.Get<Grap_Form>(app.Form, "myDrawGrap").Text);
                }
                finally
                {
                    // Runs even when an assert fails, so no link is left for the next run.
                    File.Delete(link);
                }
            }
        }

        [Fact]
        public void Connect_polls_five_controllers_and_disconnect_closes_the_port()
        {
            using (App app = new App())
            {
                app.Connect();
                // Thirty cycles give every channel time to have its PV and SV read back.
                for (int i = 0; i < 30; i++) app.Cycle();
                Assert.Equal("【Connect】", app.Status);
                // 20.0 and 25.0 are the controllers' starting PV and SV; the PV has not moved
                // because nothing was set running.
                Assert.Equal("20.0", app.Pannel.eachPanel[0].Get_PV());
                Assert.Equal("25.0", app.Pannel.eachPanel[4].Get_SV());
                // The UART Comm window shows the last request and reply.
                Assert.StartsWith("[STX]", app.SCI.myLab[0, 1].Lab.Text);
                Assert.StartsWith("[STX]", app.SCI.myLab[1, 1].Lab.Text);

                Priv.Click(app.Btn(0, 1));
                Assert.Equal("【Disconnect】", app.Status);
                Assert.Equal(MainForm.St.Noconnect, app.State);
                // After a disconnect the PV box is blanked; Trim allows for padding.
                Assert.Equal("", app.Pannel.eachPanel[0].Get_PV().Trim());

                app.Connect();
                for (int i = 0; i < 10; i++)                    // closed and opened again at once; the close runs on a pool thread
                {
                    // The assert inside the loop checks after each reopen, so a late close from
                    // the pool thread must not shut the new port.
                    app.SCI.Port_Close();
                    app.SCI.Port_Open(app.Init);
                    app.Cycle();
                    Assert.True(app.SCI.myPort.IsOpen);
                }
            }
        }

        [Fact]
        public void Five_silent_cycles_time_out_and_the_link_recovers_from_channel_0()
        {
            using (App app = new App())
            {
                app.Connect();
                for (int i = 0; i < 30; i++) app.Cycle();
                // Cycle(false) sends but delivers no reply; four misses keep Connected and the
                // fifth gives Timeout, so five misses in a row is the limit.
                for (int i = 0; i < 4; i++) app.Cycle(false);
                Assert.Equal(MainForm.St.Connected, app.State);
                app.Cycle(false);
                Assert.Equal(MainForm.St.Timeout, app.State);
                Assert.Equal("MTI無応答", app.ErrMsg);
                // On a timeout the PV shows a single space, not the empty text seen after a
                // disconnect.
                Assert.Equal(" ", app.Pannel.eachPanel[0].Get_PV());

                // Index 2 is the second address digit in both frame types (STX a a or EOT a a), so
                // '5' means address 05, channel 0.
                byte[] first = app.Cycle();
                Assert.Equal((byte)'5', first[2]);                  // check again from channel 0 (address 5)
                // Four more answered cycles bring back Connected with the reconnect message.
                for (int i = 0; i < 4; i++) app.Cycle();
                Assert.Equal(MainForm.St.Connected, app.State);
                Assert.Equal("MTI再接続成功", app.ErrMsg);

                app.Disconnect();
                // A path that does not exist makes the open fail, so the state stays Noconnect.
                app.Init.Port = "/dev/alleLix-no-such-port";
                Priv.Click(app.Btn(0, 1));
                Assert.Equal("COMMオープン失敗", app.ErrMsg);
                Assert.Equal(MainForm.St.Noconnect, app.State);
            }
        }

        [Fact]
        public void Each_second_the_counter_advances_PV_is_logged_and_drawn()
        {
            using (App app = new App())
            {
                app.Connect();
                for (int i = 0; i < 30; i++) app.Cycle();
                app.Second();                                   // the first second only sets the start
                app.Second();
                app.Second();
                // Three calls count two seconds because the first only sets the start, giving
                // 00:00:02.
                Assert.Equal("00:00:02", Priv.Get<TextWrap>(app.Form, "CntTb").myText.Text);
                DataLogger log = Priv.Get<DataLogger>(app.Form, "myLogger");
                // The log holds one row per counted second, and the logged PV is the 20.0 read
                // from the controller.
                Assert.Equal(2, log.Get_Cnt());
                Assert.Equal(20.0f, log.Get_ValPV(0, 1));
            }
        }

        [Fact]
        public void Graph_window_scales_jumps_scrolls_and_clears_after_asking()
        {
            using (App app = new App())
            {
                Grap_Form g = Priv.Get<Grap_Form>(app.Form, "myDrawGrap");
                NumericUpDown ymax = Priv.Get<NumericUpDown>(g, "YmaxUpDown");
                NumericUpDown ymin = Priv.Get<NumericUpDown>(g, "YminUpDown");
                ymax.Value = 50;
                Assert.Equal(50, g.Ymax);
                // Raising Ymin to 50 pushes Ymax to 60 to keep the span of 10, and the new Ymax is
                // saved as "60".
                ymin.Value = 50;                                // Ymax keeps 10 above Ymin
                Assert.Equal(60, g.Ymax);
                Assert.Equal("60", app.Init.Ymax);
                // Index 0 of the time scale means 1, saved as TimeDiv "1".
                Priv.Get<ComboBox>(g, "XscalComb").SelectedIndex = 0;
                Assert.Equal(1, g.Xscal);
                Assert.Equal("1", app.Init.TimeDiv);

                DataLogger log = Priv.Get<DataLogger>(app.Form, "myLogger");
                // 2000 rows of five PVs are enough data to scroll the window.
                for (int i = 0; i < 2000; i++) log.Add(new[] { 20f, 21f, 22f, 23f, 24f });
                // Xlen is the plot width that the click positions below are computed from.
                int xlen = Priv.Get<int>(g, "Xlen");
                Action<int, int, int, int> drag = (x0, y0, x1, y1) =>
                {
                    // Press and release go through the private handlers; the same point for both
                    // acts as a click.
                    Priv.Call(g, "Mouse_Down", g.myTime, new MouseEventArgs(MouseButtons.Left, 1, x0, y0, 0));
                    Priv.Call(g, "Mouse_Up", g.myTime, new MouseEventArgs(MouseButtons.Left, 1, x1, y1, 0));
                };
                // A click right of the plot end jumps to the latest data: with Xscal 1, (2000 - 72
                // * 9) / 60 = 1352 / 60 = 22 in integer division.
                drag(xlen + 15, 40, xlen + 15, 40);             // jump to the latest
                Assert.Equal((2000 - 72 * 9) / 60, g.Xofs);
                // dx is one of twelve divisions; dragging right by 2 * dx + 2 pixels moves the
                // view back two divisions, from 22 to 20, and the extra 2 pixels carry the drag
                // just past two full divisions.
                int dx = xlen / 12;
                drag(300, 60, 300 + 2 * dx + 2, 60);            // drag right by two divisions
                Assert.Equal((2000 - 72 * 9) / 60 - 2, g.Xofs);
                // A click near the left edge jumps back to the start of the data.
                drag(25, 40, 25, 40);                           // jump to the start
                Assert.Equal(0, g.Xofs);

                // Answer replies Yes to the confirmation and returns its text; only after Yes are
                // the log and the counter box cleared.
                string asked = Priv.Answer(DialogResult.Yes, () => Priv.Click(g.BtnClear));
                Assert.Contains("クリア", asked);
                Assert.Equal(0, log.Get_Cnt());
                Assert.Equal("", Priv.Get<TextWrap>(app.Form, "CntTb").myText.Text);
            }
        }

        [Fact]
        public void Record_settings_store_interval_file_and_option()
        {
            using (App app = new App())
            {
                // While the record dialog is open, its own button is disabled.
                Priv.Click(app.Btn(1, 0));
                Assert.False(app.Btn(1, 0).Get_Ena());
                SettingREC_Form f = Priv.Get<SettingREC_Form>(app.Form, "mySettingREC_Form");
                // Combo index 3 is stored as an interval of "10".
                Priv.Get<ComboBox>(f, "myComb").SelectedIndex = 3;
                Priv.Get<TextBox>(f, "myText").Text = "/tmp/alleLix-rec.csv";   // as the save dialog leaves it
                // An unchecked option is stored as "OFF".
                Priv.Get<CheckBox>(f, "myChk").Checked = false;
                Button[] btn = Priv.Get<Button[]>(f, "myBtns");
                Priv.Click(btn[0]);
                Assert.Equal("10", app.Init.RecInterval);
                Assert.Equal("/tmp/alleLix-rec.csv", app.Init.RecFile);
                Assert.Equal("OFF", app.Init.RecOption1);
                Priv.Click(btn[1]);
                Assert.True(app.Btn(1, 0).Get_Ena());
                Assert.False(app.Btn(1, 1).Get_Ena());          // not connected: no recording yet
            }
        }

        [Fact]
        public void Recording_writes_a_header_and_a_row_a_second_and_copies_the_log()
        {
            string rec = Path.GetFullPath("recording.csv");
            // Removes old recordings and copies, so Assert.Single counts only the copy made in
            // this run.
            foreach (string f in Directory.GetFiles(".", "recording*")) File.Delete(f);
            using (App app = new App())
            {
                app.Connect();
                for (int i = 0; i < 30; i++) app.Cycle();
                app.Init.RecFile = rec;
                app.Init.RecInterval = "1";
                // Once connected, the record button starts writing to RecFile; the status shows
                // the file, and the settings button becomes the copy button.
                Priv.Click(app.Btn(1, 1));
                Assert.Contains("【REC:" + rec, app.Status);
                Assert.Equal("記録複製", app.Btn(1, 0).Text);
                // Three seconds write two data rows, since the first only sets the start; with the
                // header that makes three lines.
                app.Second();
                app.Second();
                app.Second();
                Priv.Click(app.Btn(1, 0));                      // 記録複製
                Assert.Single(Directory.GetFiles(".", "recording_*.csv"));
                Priv.Click(app.Btn(1, 1));                      // 記録停止
                Assert.Equal("記録設定", app.Btn(1, 0).Text);
            }
            // Read after the using block so the program has finished with the file; Shift_JIS
            // decoding is what reads the ℃ header correctly.
            string[] lines = File.ReadAllLines(rec, Encoding.GetEncoding("Shift_JIS"));
            Assert.Equal("Date Time,PV-5(℃),SV-5(℃),PV-4(℃),SV-4(℃),PV-3(℃),SV-3(℃),PV-2(℃),SV-2(℃),PV-1(℃),SV-1(℃),", lines[0]);
            Assert.Equal(3, lines.Length);
            // Each row gives PV then SV per room, from room 5 down to 1, with a trailing comma
            // like the header.
            Assert.EndsWith(",20.0,25.0,20.0,25.0,20.0,25.0,20.0,25.0,20.0,25.0,", lines[2]);
        }

        [Fact]
        public void Information_shows_version_history_and_says_when_a_document_is_missing()
        {
            using (App app = new App())
            {
                Priv.Click(app.Btn(2, 0));
                Information_Form inf = Priv.Get<Information_Form>(app.Form, "myInf_Form");
                // The information window shows the version as a label.
                Assert.Contains(inf.Controls.Cast<Control>(), c => c.Text == "Ver.1.10");
                Priv.Click(inf.myBtn[0]);
                Assert.True(Priv.Get<FileManager>(app.Form, "myFile").ShowHis.Visible);

                // With Setup.pdf moved away, the third button shows "Can't find Document.";
                // finally puts the file back for later tests.
                File.Move("Doc/Setup.pdf", "Setup.pdf.away");
                try
                {
                    Assert.Equal("Can't find Document.", Priv.Answer(DialogResult.OK, () => Priv.Click(inf.myBtn[2])));
                }
                finally
                {
                    File.Move("Setup.pdf.away", "Doc/Setup.pdf");
                }
            }
        }

        [Fact]
        public void Comm_debug_builds_and_sends_a_frame_and_shows_the_reply()
        {
            using (App app = new App())
            {
                Priv.Call(app.Form, "CommDebag");               // Alt + お知らせ
                CommDebagForm d = Priv.Get<CommDebagForm>(app.Form, "myCommDebag");
                TextBox[] t = Priv.Get<TextBox[]>(d, "myText");
                // Address, command letter and the rest of the command go into three boxes, and
                // BtnMake[0] builds a Toho frame from them.
                t[0].Text = "05";
                t[1].Text = "R";
                t[2].Text = " DP";
                Priv.Click(Priv.Get<Button[]>(d, "BtnMake")[0]);    // Toho
                Priv.Click(Priv.Get<Button>(d, "BtnSend"));
                byte[] sent = app.Line.Read();
                Assert.Equal(Encoding.ASCII.GetBytes("\u000205R DP\u0003"), sent.Take(8).ToArray());
                // STX 05 R DP ETX is eight bytes; the ninth is the trailing BCC.
                Assert.Equal(9, sent.Length);
                // The reply is delivered by hand; the receive boxes show byte 0 as 0x02 and byte
                // 3, which follows the address, as ACK.
                app.Deliver(app.Far.Toho(sent));
                Assert.Equal("0x02", Priv.Get<TextBox[]>(d, "myRecvText")[0].Text);
                Assert.Equal("ACK", Priv.Get<TextBox[]>(d, "myRecvAscii")[3].Text);
                // Btn[0] sends a single EOT byte.
                Priv.Click(Priv.Get<Button[]>(d, "Btn")[0]);        // EOT
                Assert.Equal(new byte[] { Command.EOT }, app.Line.Read());
            }
        }

        [Fact]
        public void Exit_asks_while_connected_and_saves_all_settings()
        {
            using (App app = new App(With("CtrlMode=Async-Ctrl")))
            {
                app.Connect();
                // Answering No to the exit question leaves the form open.
                Assert.Contains("終了", Priv.Answer(DialogResult.No, () => Priv.Click(app.Btn(2, 1))));
                Assert.False(app.Form.IsDisposed);
                // Breaking the link while control runs is confirmed first.
                Assert.Contains("中断", Priv.Answer(DialogResult.OK, () => Priv.Click(app.Btn(0, 1))));
                Assert.Equal(MainForm.St.Noconnect, app.State);
                // Row 1, cell 1 of channel 2's table is the step-2 SV of room 3, saved under
                // [StepForm3] as SVs2.
                app.Pannel.AsyncCtrl[2].myView.Rows[1].Cells[1].Value = "33.3";
                // SVsync[4, 1] is saved under the one-based key SVsync(5x2).
                app.Init.SVsync[4, 1] = "44.4";
                // Now disconnected, exit closes with no question, and disposal saves the settings.
                Priv.Click(app.Btn(2, 1));
                Assert.True(app.Form.IsDisposed);
            }
            string ini = File.ReadAllText(App.Ini);
            Assert.Contains("Control=true", ini);
            Assert.Contains("CtrlMode=Async-Ctrl", ini);
            Assert.Contains("[StepForm3]", ini);
            Assert.Contains("SVs2=33.3", ini);
            Assert.Contains("SVsync(5x2)=44.4", ini);
        }

        [Fact]
        public void Control_mode_selector_shows_the_sync_table_or_enables_2STEP_and_SET()
        {
            using (App app = new App(Control))
            {
                ComboBox mode = Priv.Get<ComboBox>(app.Form, "CtrlComb");
                // Index 1 is Sync-2Step: the shared table appears and the per-channel SET is
                // disabled.
                mode.SelectedIndex = 1;
                Assert.Equal("Sync-2Step", app.Init.CtrlMode);
                Assert.True(app.Pannel.SyncCtrl.Visible);
                Assert.False(app.Pannel.eachPanel[0].setBtn.Get_Ena());
                // Index 2 hides the table and enables both SET and 2STEP.
                mode.SelectedIndex = 2;
                Assert.False(app.Pannel.SyncCtrl.Visible);
                Assert.True(app.Pannel.eachPanel[0].setBtn.Get_Ena() && app.Pannel.eachPanel[0].stepBtn.Get_Ena());
                // Index 0 is Monitor, which disables 2STEP.
                mode.SelectedIndex = 0;
                Assert.Equal("Monitor", app.Init.CtrlMode);
                Assert.False(app.Pannel.eachPanel[0].stepBtn.Get_Ena());
            }
        }

        [Fact]
        public void Run_and_Stop_are_sent_until_read_back_and_the_button_follows()
        {
            using (App app = new App(With("CtrlMode=Async-Ctrl", "SVn_1=31.0")))
            {
                app.Connect();                                  // control starts with the connection
                ButtonWrap run = Priv.Get<ButtonWrap>(app.Form, "RunStopBtn");
                // Cycles until the button is both enabled and active, with 40 cycles as the limit.
                for (int i = 0; i < 40 && !(run.Get_Ena() && run.Get_Act()); i++) app.Cycle();
                Assert.Equal(1, app.Far.State["05"][0]);
                // The controller at address 05 reports running (1) and an SV of 310 tenths, which
                // is 31.0.
                Assert.Equal(310, app.Far.State["05"][1]);
                Assert.Equal("Stop", run.Text);
                Assert.Contains("【Run】", app.Status);

                Priv.Click(run);
                for (int i = 0; i < 40 && !(run.Get_Ena() && !run.Get_Act()); i++) app.Cycle();
                // Address 01 is polled last, so its stopped state shows that Stop reached all
                // five.
                Assert.Equal(0, app.Far.State["01"][0]);
                Assert.Equal("Run", run.Text);
                Assert.Contains("【Stop】", app.Status);
            }
        }

        [Fact]
        public void Async_SET_takes_a_typed_SV_stores_and_sends_it()
        {
            using (App app = new App(With("CtrlMode=Async-Ctrl")))
            {
                app.Connect();
                EachPannel p = app.Pannel.eachPanel[1];
                TextBox sv = p.svText.myText;
                Assert.False(sv.ReadOnly);
                // A letter is swallowed, and the box turns yellow to mark an edit not yet set.
                KeyPressEventArgs letter = new KeyPressEventArgs('a');
                Priv.Call(sv, "OnKeyPress", letter);
                Assert.True(letter.Handled);
                Assert.Equal(Color.Yellow, sv.BackColor);
                sv.Text = "30.5";
                // SET keeps the text, stores it in SVn and turns the box white again.
                Priv.Click(p.setBtn);
                Assert.Equal("30.5", sv.Text);
                Assert.Equal(Color.White, sv.BackColor);
                Assert.Equal("30.5", app.Init.SVn[1]);
                for (int i = 0; i < 25; i++) app.Cycle();
                // After 25 cycles, channel 1's SV of 30.5 has reached address 04 as 305 tenths.
                Assert.Equal(305, app.Far.State["04"][1]);

                Priv.Call(app.Form, "CtrlPanel_SetTimerTick", p.SetTimer, EventArgs.Empty);
                // A fixed set value counts up from 0, so one tick shows 00:00:01.
                Assert.Equal("00:00:01", Priv.Get<TextWrap>(p, "cntText").myText.Text);
            }
        }

        [Fact]
        public void Async_2STEP_counts_down_step_1_then_2_and_ends_at_the_loop_count()
        {
            // Channel 0 runs a program: step 1 at 30.0 for 1 minute, step 2 at 40.0 for 1 minute,
            // one loop.
            using (App app = new App(With("CtrlMode=Async-Ctrl", "Mode1=PROGRAM",
                                          "[StepForm1]", "LoopCnt1=1", "SVs1=30.0", "Tm1=1", "SVs2=40.0", "Tm2=1")))
            {
                app.Connect();
                EachPannel p = app.Pannel.eachPanel[0];
                Action tick = () => Priv.Call(app.Form, "CtrlPanel_StepTimerTick", p.StepTimer, EventArgs.Empty);
                // The step-1 SV is sent as soon as the connection starts control.
                Assert.Equal(30.0f, app.Cmd.Get_sdSV(0));
                Assert.True(p.stepBtn.Get_Ena() && !p.setBtn.Get_Ena());    // a program channel keeps 2STEP
                tick();
                // The counter starts at Tm * 60 = 60 and counts down, so the first tick shows 59
                // in step 1.
                Assert.Equal("S1-00:00:59", Priv.Get<TextWrap>(p, "cntText").myText.Text);
                // With the first tick, that makes sixty: step 2 begins, its SV of 40.0 is sent,
                // and table row 1 is selected.
                for (int i = 1; i < 60; i++) tick();
                Assert.Equal(2, app.Pannel.myTPC[0].Get_Step());
                Assert.Equal(40.0f, app.Cmd.Get_sdSV(0));
                Assert.True(app.Pannel.AsyncCtrl[0].myView.Rows[1].Selected);
                // Sixty more seconds end step 2; with a loop count of 1 the step returns to 0, the
                // end text shows and the timer stops.
                for (int i = 0; i < 60; i++) tick();
                Assert.Equal(0, app.Pannel.myTPC[0].Get_Step());
                Assert.Equal("2step-End.", Priv.Get<TextWrap>(p, "cntText").myText.Text);
                Assert.False(p.StepTimer.Enabled);
            }
        }

        [Fact]
        public void Sync_2Step_updates_the_step_1_SVs_and_all_chambers_step_together()
        {
            // Step 1 lasts 0 h 1 min, a whole cycle 0 h 2 min, and the loop runs once.
            using (App app = new App(With("CtrlMode=Sync-2Step",
                                          "[SyncStepForm]", "HHsync=0", "MMsync=1", "CycHHsync=0", "CycMMsync=2", "LoopCntSync=1")))
            {
                SyncStep_Form table = app.Pannel.SyncCtrl;
                Assert.True(table.Visible);
                // Update starts disabled; an edit in an SV column enables it, and clicking it
                // takes the values into SVsync and disables it again.
                Assert.False(table.Update.Enabled);
                table.myView.Rows[0].Cells[1].Value = "35.0";
                Assert.True(table.Update.Enabled);
                Priv.Click(table.Update);
                Assert.False(table.Update.Enabled);
                Assert.Equal("35.0", app.Init.SVsync[0, 0]);
                Assert.Equal(35.0f, app.Cmd.Get_sdSV(0));

                app.Connect();
                for (int i = 0; i < 40; i++) app.Cycle();        // PV is read in the second round
                Label info = Priv.Get<Label>(table, "myInfo");
                // Loop index 0 shows as Loop1 because Set_Info adds 1.
                Assert.Equal("(Loop1):(00:00:00):(Step1)", info.Text);
                Action second = () =>
                {
                    foreach (EachPannel p in app.Pannel.eachPanel)
                        Priv.Call(app.Form, "CtrlPanel_StepTimerTick", p.StepTimer, EventArgs.Empty);
                };
                // One tick of every panel's step timer is one shared second; after 60 of them
                // every channel is in step 2.
                for (int i = 0; i < 60; i++) second();
                Assert.Equal("(Loop1):(00:01:00):(Step1)", info.Text);
                Assert.All(app.Pannel.myTPC, t => Assert.Equal(2, t.Get_Step()));
                // Row 2 is room 3, and its PV column holds the reading as text.
                Assert.Equal("20.0", table.myView.Rows[2].Cells[3].Value);
                // After the switch, room 5's step-2 SV cell takes channel 0's line colour as its
                // background.
                Assert.Equal(Grap_Form.Draw.LineColor[0, 0], table.myView.Rows[0].Cells[2].Style.BackColor);
                // Sixty more seconds complete the 2-minute cycle; the single loop ends, and every
                // step returns to 0 with the finish text shown.
                for (int i = 0; i < 60; i++) second();
                Assert.All(app.Pannel.myTPC, t => Assert.Equal(0, t.Get_Step()));
                Assert.Equal("(Syncro-2Step Control) Finish. ", info.Text);
            }
        }
    }
}
