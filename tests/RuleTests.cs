/*
 * Tests for the chamber program's rules: request framing, reply parsing, link states, step timers,
 * table editing, settings and logging. Most tests build a Link, which joins Command, ControlPannel
 * and FileManager around one InitialFile with no window, so each can change a setting on Init and
 * see its effect on the next frame or reply. The link-state tests instead run the whole MainForm
 * through App, answering its requests over a pseudo-terminal. Because Link and the settings tests
 * delete the INI file first, each test starts from InitialFile defaults. Tests must run one at a
 * time because they share the working folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace AlleLix.Tests
{
    /// <summary>
    /// The command object, the panels and the history file as MainForm joins them, without the
    /// window: for the rules the jobs rest on.
    /// </summary>
    sealed class Link : IDisposable
    {
        /// <summary>
        /// Shared by Cmd, Pannel and Files, so a setting changed here reaches the next frame built
        /// or the next reply checked.
        /// </summary>
        public readonly InitialFile Init;
        public readonly Command Cmd;
        public readonly ControlPannel Pannel;
        /// <summary>
        /// One alarm text box per channel; the index is the channel that Check_RcvData writes run
        /// and SV changes to.
        /// </summary>
        public readonly TextBox[] Alarm = Enumerable.Range(0, 5).Select(i => new TextBox()).ToArray();
        /// <summary>
        /// Per-channel counters handed to Check_RcvData; tests set an entry to 1 so that the first
        /// accepted PV is shown rather than only counted.
        /// </summary>
        public readonly int[] Cnt = new int[5];
        public readonly FileManager Files;

        public Link(bool toho = true, string bcc = "ON")
        {
            // Deleting the INI makes InitialFile start from defaults instead of values saved by an
            // earlier test.
            File.Delete(App.Ini);
            Init = new InitialFile();
            // Index 1 selects the protocol that Is_Toho recognises, and index 0 selects the other.
            Init.Protocol = SettingComm_Form.Protocol[toho ? 1 : 0];
            Init.BCC = bcc;
            Cmd = new Command(Init);
            Pannel = new ControlPannel(Init);
            Files = new FileManager(Init);
        }

        /// <summary>
        /// This is read on every call, so changing Init.Protocol later switches the framing of the
        /// next Poll, Write or Receive.
        /// </summary>
        public bool Toho { get { return SettingComm_Form.Is_Toho(Init.Protocol); } }

        /// <summary>
        /// Make_PollingReq fills the 64-byte buffer and returns the number of bytes it wrote, so
        /// Take cuts the frame to exactly that length.
        /// </summary>
        public byte[] Poll(int ch, int cd)
        {
            byte[] b = new byte[64];
            return b.Take(Cmd.Make_PollingReq(Toho, ch, cd, b)).ToArray();
        }

        public byte[] Write(int ch, int cd)
        {
            byte[] b = new byte[64];
            return b.Take(Cmd.Make_CommandReq(Toho, ch, cd, b)).ToArray();
        }

        /// <summary>Chunks of one reply as the port hands them on; null while the frame is not whole.</summary>
        public bool? Receive(params byte[][] chunks)
        {
            // The buffer is cleared first, so a partial frame left by an earlier call never joins
            // this one.
            Cmd.Clr_RcvBuff();
            bool full = false;
            // Each chunk is appended through Is_RcvFull, and only the result after the last chunk
            // is kept, so the frame must be complete by the final chunk.
            foreach (byte[] c in chunks) full = Cmd.Is_RcvFull(Toho, Encoding.ASCII.GetString(c));
            if (!full) return null;
            // This returns true or false for an accepted or refused frame and writes its effects
            // to panels, alarm boxes, counters and the history.
            return Cmd.Check_RcvData(Toho, Pannel.eachPanel, Alarm, Cnt, Files);
        }

        public void Dispose()
        {
            // The history file is closed so that the next Link or App can open it again.
            Files.Close_HisFile();
            Files.ShowHis.Dispose();
        }
    }

    public class FrameTests
    {
        static byte[] A(string s) { return Encoding.ASCII.GetBytes(s); }

        [Fact]
        public void Toho_frames_carry_address_command_five_value_digits_and_the_XOR_of_all_bytes()
        {
            using (Link l = new Link())
            {
                byte[] b = new byte[64];
                // The check request for channel 0 goes to address 05 and asks for " DP". The DP
                // reply that follows sets one decimal place for that channel.
                Assert.Equal(A("\u000205R DP\u0003\u0062"), b.Take(l.Cmd.Make_CheckReq(true, 0, b)).ToArray());
                l.Receive(Chambers.Toho_Reply("05", Command.ACK, " DP", "00001"));   // one decimal place
                l.Cmd.Set_sdSV(0, 25.3f);
                // With one decimal place, 25.3 is sent as 00253, which is 25.3 × 10 written as
                // five digits.
                Assert.Equal(A("\u000205WSV100253\u0003\u0053"), l.Write(0, 4));
                l.Cmd.Set_sdRun(0, 1);
                // STX, two address bytes, four command bytes, five digits and ETX make 13 bytes,
                // so Take(13) drops the BCC. Run value 1 is sent as 00001.
                Assert.Equal(A("\u000205BPRM00001\u0003"), l.Write(0, 3).Take(13).ToArray());
                l.Poll(1, 0);
                // Channel 1 is at address 04. A DP of 00000 leaves it unscaled, so 25 is sent as
                // 00025.
                l.Receive(Chambers.Toho_Reply("04", Command.ACK, " DP", "00000"));   // integer scale
                l.Cmd.Set_sdSV(1, 25f);
                Assert.Equal(A("\u000204WSV100025\u0003"), l.Write(1, 4).Take(13).ToArray());
                // BCC is read when each frame is built, so the frames after this end at ETX.
                l.Init.BCC = "OFF";
                Assert.Equal(A("\u000201RPV1\u0003"), l.Poll(4, 1));
                // The address comes from Init.Addrs at build time. Setting entry 2 to "12" changes
                // channel 2's frame at once.
                l.Init.Addrs[2] = "12";
                Assert.Equal(A("\u000212RSV1\u0003"), l.Poll(2, 2));
            }
        }

        [Fact]
        public void RKC_polls_have_no_BCC_and_writes_carry_six_characters_and_the_XOR_after_STX()
        {
            using (Link l = new Link(toho: false))
            {
                // Channel 4 is at address 01. A PV poll is EOT, address, M1 and ENQ, with no BCC
                // even while BCC is ON.
                Assert.Equal(A("\u000401M1\u0005"), l.Poll(4, 1));
                l.Cmd.Set_sdSV(0, 25.3f);
                // The value is sent as six characters with its decimal point, so 25.3 becomes
                // 0025.3.
                Assert.Equal(A("\u000405\u0002S10025.3\u0003\u007b"), l.Write(0, 4));
                l.Cmd.Set_sdRun(0, 0);
                // Run value 0 is encoded as 000000.
                Assert.Equal(A("\u000405\u0002SR000000\u0003"), l.Write(0, 3).Take(13).ToArray());
                l.Init.BCC = "OFF";
                // With BCC OFF, a write is EOT, two address bytes, STX, two command bytes, six
                // data bytes and ETX: 1+2+1+2+6+1 = 13.
                Assert.Equal(13, l.Write(0, 4).Length);
            }
        }
    }

    public class ReplyTests
    {
        static byte[] A(string s) { return Encoding.ASCII.GetBytes(s); }

        [Fact]
        public void Toho_reply_is_joined_across_chunks_and_scaled_by_the_decimal_places()
        {
            using (Link l = new Link())
            {
                // The check request for channel 0 makes Command wait for a " DP" reply.
                l.Cmd.Make_CheckReq(true, 0, new byte[64]);
                byte[] dp = Chambers.Toho_Reply("05", Command.ACK, " DP", "00002");
                // The 14-byte reply arrives in four chunks. The first carries a stray '#' before
                // STX, and the last holds only the BCC, so the frame is complete only after the
                // fourth chunk.
                Assert.True(l.Receive(A("#\u0002"), dp.Skip(1).Take(5).ToArray(), dp.Skip(6).Take(7).ToArray(), dp.Skip(13).ToArray()));
                // The first 13 bytes end at ETX, and Receive returns null until the BCC byte
                // arrives.
                Assert.Null(l.Receive(dp.Take(13).ToArray()));      // BCC still missing
                l.Poll(0, 1);
                byte[] pv = Chambers.Toho_Reply("05", Command.ACK, "PV1", "01234");
                l.Receive(pv);                                      // the first PV only counts the link
                l.Receive(pv);
                // With two decimal places, 01234 becomes 12.34. The panel text shows one decimal
                // place, while Get_rdPV keeps 12.34.
                Assert.Equal("12.3", l.Pannel.eachPanel[0].Get_PV());
                Assert.Equal(12.34f, l.Cmd.Get_rdPV(0), 3);
            }
        }

        [Fact]
        public void Toho_reply_with_a_wrong_BCC_or_NAK_is_refused_and_the_address_picks_the_channel()
        {
            using (Link l = new Link())
            {
                // Channels 2 and 3 have already counted the link, so their first accepted PV goes
                // straight to the panel.
                l.Cnt[2] = l.Cnt[3] = 1;
                l.Poll(2, 1);
                byte[] ok = Chambers.Toho_Reply("03", Command.ACK, "PV1", "HHHHH");
                byte[] bad = (byte[])ok.Clone();
                // Flipping the lowest bit of the BCC leaves every other byte valid, so the BCC
                // alone causes the refusal.
                bad[bad.Length - 1] ^= 1;
                Assert.False(l.Receive(bad));
                Assert.False(l.Receive(Chambers.Toho_Reply("03", Command.NAK, "PV1", "00250")));
                Assert.True(l.Receive(ok));
                Assert.Equal("HHHHH", l.Pannel.eachPanel[2].Get_PV());
                // No poll for channel 3 is made, yet address 02 routes the reply to panel 3.
                Assert.True(l.Receive(Chambers.Toho_Reply("02", Command.ACK, "PV1", "LLLLL")));
                Assert.Equal("LLLLL", l.Pannel.eachPanel[3].Get_PV());
                // Address 09 belongs to no channel, so the reply is refused.
                Assert.False(l.Receive(Chambers.Toho_Reply("09", Command.ACK, "PV1", "00250")));
            }
        }

        [Fact]
        public void Toho_run_and_SV_changes_go_to_the_alarm_line_and_the_history()
        {
            using (Link l = new Link())
            {
                l.Poll(1, 0);
                // A run state of 00001 from address 04 is written to alarm box 1, which belongs to
                // channel 1.
                l.Receive(Chambers.Toho_Reply("04", Command.ACK, "PRM", "00001"));
                Assert.Equal("4室:運転", l.Alarm[1].Text);
                // DP 1 is received before the SV reply, so 00305 is read as 30.5.
                l.Receive(Chambers.Toho_Reply("04", Command.ACK, " DP", "00001"));
                l.Poll(1, 2);
                l.Receive(Chambers.Toho_Reply("04", Command.ACK, "SV1", "00305"));
                Assert.Equal("4室:SV30.5℃", l.Alarm[1].Text);
                // The same SV text is also appended to the history window's rich text box.
                Assert.Contains("4室:SV30.5℃", Priv.Get<RichTextBox>(l.Files.ShowHis, "richText").Text);
            }
        }

        [Fact]
        public void RKC_reply_needs_its_BCC_single_byte_answers_end_a_frame_and_high_PV_shows_HHHHH()
        {
            using (Link l = new Link(toho: false))
            {
                l.Cnt[0] = 1;
                l.Poll(0, 1);
                // A PV of 0700.0 is above the display range, so the panel shows HHHHH.
                byte[] pv = Chambers.RKC_Reply("M1", "0700.0");
                byte[] bad = (byte[])pv.Clone();
                bad[bad.Length - 1] ^= 1;
                Assert.False(l.Receive(bad));
                // The split at byte 5 checks that a reply can be joined across chunks here too.
                Assert.True(l.Receive(pv.Take(5).ToArray(), pv.Skip(5).ToArray()));
                Assert.True(l.Receive(A("#").Concat(pv).ToArray()));     // a stray byte before STX
                Assert.Equal("HHHHH", l.Pannel.eachPanel[0].Get_PV());
                // A lone ACK, such as the answer to a write, counts as a complete frame and is
                // accepted.
                Assert.True(l.Receive(new[] { Command.ACK }));
                l.Poll(0, 0);
                // A run-state reply of 000000 puts the run text for channel 0 on alarm box 0.
                Assert.True(l.Receive(Chambers.RKC_Reply("SR", "000000")));
                Assert.Equal("5室:運転", l.Alarm[0].Text);
            }
        }
    }

    public class LinkStateTests
    {
        [Fact]
        public void Connecting_resends_the_same_check_twice_and_gives_up_on_the_third_silent_cycle()
        {
            using (App app = new App())
            {
                // Button (0,1) is the connect button, and clicking it sends the first check
                // request.
                Priv.Click(app.Btn(0, 1));
                byte[] check = app.Line.Read();
                // Each tick without a reply resends the same bytes, and the third tick gives up.
                app.Tick();
                Assert.Equal(check, app.Line.Read());
                app.Tick();
                Assert.Equal(check, app.Line.Read());
                app.Tick();
                Assert.Equal(MainForm.St.Noconnect, app.State);
            }
        }

        [Fact]
        public void Timeout_checks_channel_0_again_every_fifth_silent_cycle_and_a_receive_failure_disconnects()
        {
            using (App app = new App())
            {
                app.Connect();
                // A connected link reaches Timeout after five command periods with no answer.
                for (int i = 0; i < 5; i++) app.Cycle(false);
                Assert.Equal(MainForm.St.Timeout, app.State);
                byte[] check = app.Line.Read();                         // channel 0 is checked again
                // Index 2 is the second address byte, so '5' shows the check goes to channel 0 at
                // address 05.
                Assert.Equal((byte)'5', check[2]);
                // The next four periods send nothing, and the fifth tick sends the same check
                // again.
                for (int i = 0; i < 4; i++) Assert.Empty(app.Cycle(false));
                app.Tick();
                Assert.Equal(check, app.Line.Read());

                // A receive failure reported by the port handler drops the link at once, in any
                // state.
                Priv.Call(app.Form, "CommRcvFail_Event", app.SCI, new CommFailEventArgs("Fail_Recv"));
                Assert.Equal(MainForm.St.Noconnect, app.State);
            }
        }

        [Fact]
        public void RKC_link_opens_and_closes_with_EOT()
        {
            using (App app = new App("[CommForm]", "Protocol=LORRIRIA-1000"))
            {
                Priv.Click(app.Btn(0, 1));
                // Connecting sends a lone EOT first, then a run-state poll of address 05.
                Assert.Equal(Encoding.ASCII.GetBytes("\u0004\u000405SR\u0005"), app.Line.Read());
                app.Disconnect();
                // Disconnecting sends only EOT.
                Assert.Equal(new[] { Command.EOT }, app.Line.Read());
            }
        }
    }

    public class ProgramTests
    {
        /// <summary>Seconds of 2STEP on channel 0: step and loop after each.</summary>
        static List<int[]> Run_2Step(string loopCnt, int seconds)
        {
            using (Link l = new Link())
            {
                // Step 1 lasts 1 minute and step 2 lasts 2 minutes. Each tick is one second, and
                // each list entry records the step and loop after that tick.
                l.Init.Modes[0] = "PROGRAM";
                l.Init.Tm[0, 0] = "1";
                l.Init.Tm[0, 1] = "2";
                l.Init.LoopCnt[0] = loopCnt;
                l.Pannel.Start_AsyncControl(0, l.Cmd);
                List<int[]> seen = new List<int[]>();
                for (int i = 0; i < seconds; i++)
                {
                    l.Pannel.eachPanel[0].StepTimer_AsyncTick(0, l.Cmd);
                    seen.Add(new[] { l.Pannel.myTPC[0].Get_Step(), l.Pannel.myTPC[0].Get_Loop() });
                }
                return seen;
            }
        }

        [Fact]
        public void TwoStep_runs_each_step_for_its_own_minutes_and_ends_after_the_loop_count()
        {
            List<int[]> s = Run_2Step("2", 360);
            // Entry 58 is the state after 59 ticks. After 60 ticks, step 1's minute is over.
            Assert.Equal(new[] { 1, 0 }, s[58]);
            Assert.Equal(new[] { 2, 0 }, s[59]);                // step 1: 60 s
            Assert.Equal(new[] { 2, 0 }, s[178]);
            // 60 + 120 = 180 ticks end the first loop, so entry 179 shows loop 1 back at step 1.
            Assert.Equal(new[] { 1, 1 }, s[179]);               // step 2: 120 s, then loop 2
            Assert.Equal(new[] { 2, 1 }, s[358]);
            // After 360 ticks, two full loops have run, and step 0 marks the end.
            Assert.Equal(new[] { 0, 2 }, s[359]);               // two loops: the end
        }

        [Fact]
        public void TwoStep_with_loop_count_0_never_ends()
        {
            List<int[]> s = Run_2Step("0", 900);
            // A loop count of 0 keeps cycling: 900 ticks / 180 = 5 completed loops, and the run is
            // back at step 1.
            Assert.Equal(new[] { 1, 5 }, s[899]);
        }

        [Fact]
        public void Sync_steps_at_the_step_1_time_restarts_each_cycle_and_ends_after_the_loop_count()
        {
            using (Link l = new Link())
            {
                // Step 1 is 0 h 1 min and the cycle is 0 h 3 min, so step 2 starts at 60 s and the
                // next cycle restarts step 1 at 180 s.
                l.Init.HHsync = "0";
                l.Init.MMsync = "1";
                l.Init.CycHHsync = "0";
                l.Init.CycMMsync = "3";
                l.Init.LoopCntSync = "2";
                l.Pannel.Start_SyncControl(2, l.Cmd);
                TempControl t = l.Pannel.myTPC[2];
                int[] steps = new int[360];
                for (int i = 0; i < 360; i++)
                {
                    l.Pannel.eachPanel[2].StepTimer_SyncTick(2, l.Cmd);
                    steps[i] = t.Get_Step();
                }
                // Steps change at 60 and 240 s, restart at 180 s, and stop at 360 s after two
                // cycles.
                Assert.Equal(new[] { 1, 2, 2, 1, 1, 2, 2, 0 }, new[] { steps[58], steps[59], steps[178], steps[179], steps[238], steps[239], steps[358], steps[359] });
                Assert.Equal(2, t.Get_Loop());
            }
        }

        [Fact]
        public void Fixed_SV_counts_up_from_the_start_of_control()
        {
            using (Link l = new Link())
            {
                l.Pannel.Start_AsyncControl(3, l.Cmd);
                // Sixty-one SetTimer ticks make the control time counter read 00:01:01.
                for (int i = 0; i < 61; i++) l.Pannel.eachPanel[3].SetTimer_Tick(3, l.Cmd);
                Assert.Equal("00:01:01", Priv.Get<TextWrap>(l.Pannel.eachPanel[3], "cntText").myText.Text);
            }
        }

        [Fact]
        public void Editing_the_2STEP_table_stores_its_values_and_reloads_the_step_1_time()
        {
            using (Link l = new Link())
            {
                l.Init.Modes[1] = "PROGRAM";
                Step_Form f = l.Pannel.AsyncCtrl[1];
                // Column 2 holds the step time in minutes and column 1 holds the SV, one row per
                // step. Edits go straight into Init.
                f.myView.Rows[0].Cells[2].Value = "5";
                f.myView.Rows[1].Cells[1].Value = "45.5";
                Assert.Equal("5", l.Init.Tm[1, 0]);
                Assert.Equal("45.5", l.Init.SVs[1, 1]);
                // The step 1 counter is reloaded from the new time: 5 min × 60 = 300 s.
                Assert.Equal(300, l.Pannel.myTPC[1].Get_Counter());
                Assert.Equal("00:05:00", Priv.Get<Label>(f, "myCounter").Text);
                f.numLoopCnt.Value = 3;
                Assert.Equal("3", l.Init.LoopCnt[1]);

                f.Select_Row(1);
                f.myView.ClearSelection();
                // Called with no argument, Select_Row reselects row 1, the last row it was given.
                // Passing -1 clears the selection.
                f.Select_Row();
                Assert.True(f.myView.Rows[1].Selected);
                f.Select_Row(-1);
                Assert.Empty(f.myView.SelectedRows.Cast<DataGridViewRow>());
                f.Set_ReadOnly(true);
                Assert.True(f.myView.ReadOnly && !f.numLoopCnt.Enabled);
            }
        }

        [Fact]
        public void Sync_table_enables_Update_on_user_edits_only_and_takes_all_values()
        {
            using (Link l = new Link())
            {
                SyncStep_Form f = l.Pannel.SyncCtrl;
                // Column 3 shows the live PV, and writing to it from code must not enable Update.
                f.myView.Rows[1].Cells[3].Value = "22.2";           // live PV
                Assert.False(f.Update.Enabled);
                NumericUpDownWrap[] num = Priv.Get<NumericUpDownWrap[]>(f, "myNum");
                // Changing a numeric field as a user would enables Update.
                num[3].myNumUpDown.Value = 30;
                Assert.True(f.Update.Enabled);
                f.myView.Rows[4].Cells[2].Value = "18.5";
                // Update_DataGrid stores the numeric fields and the grid cells into Init.
                f.Update_DataGrid();
                Assert.Equal("30", l.Init.CycMMsync);
                Assert.Equal("18.5", l.Init.SVsync[4, 1]);
                f.Set_Info(1, "00:02:03", 2);
                Assert.Equal("(Loop2):(00:02:03):(Step2)", Priv.Get<Label>(f, "myInfo").Text);
            }
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void Saved_settings_are_read_back_and_window_sizes_are_clamped()
        {
            File.Delete(App.Ini);
            InitialFile a = new InitialFile();
            a.Control = "true";
            a.CtrlMode = "Sync-2Step";
            a.Port = "/dev/ttyS20";
            a.Protocol = SettingComm_Form.Protocol[0];
            a.BCC = "OFF";
            a.Addrs[3] = "12";
            a.Modes[4] = "PROGRAM";
            a.SVn[0] = "31.5";
            a.SVs[2, 1] = "44.0";
            a.Tm[2, 0] = "7";
            a.LoopCnt[2] = "9";
            a.SVsync[4, 1] = "18.0";
            a.HHsync = "3";
            a.LoopCntSync = "4";
            a.RecFile = "/tmp/x.csv";
            a.MainForm_WW = "2000";
            a.Save();
            InitialFile b = new InitialFile();
            // Every value is read back as saved except the window width. Here 2000 is limited to
            // 1000.
            Assert.Equal(new[] { "true", "Sync-2Step", "/dev/ttyS20", "LORRIRIA-1000", "OFF", "12", "PROGRAM", "31.5", "44.0", "7", "9", "18.0", "3", "4", "/tmp/x.csv", "1000" },
                         new[] { b.Control, b.CtrlMode, b.Port, b.Protocol, b.BCC, b.Addrs[3], b.Modes[4], b.SVn[0], b.SVs[2, 1], b.Tm[2, 0], b.LoopCnt[2], b.SVsync[4, 1], b.HHsync, b.LoopCntSync, b.RecFile, b.MainForm_WW });
            // The INI is deleted so that later tests start from defaults.
            File.Delete(App.Ini);
        }

        [Fact]
        public void Without_Control_the_mode_read_back_is_Monitor()
        {
            File.Delete(App.Ini);
            InitialFile a = new InitialFile();
            a.CtrlMode = "Async-Ctrl";
            a.Save();
            // Control was left unset when saving, so the saved Async-Ctrl mode is read back as
            // Monitor.
            Assert.Equal("Monitor", new InitialFile().CtrlMode);
            File.Delete(App.Ini);
        }
    }

    public class LogTests
    {
        static readonly string[] PV = { "20.0", "21.0", "22.0", "23.0", "24.0" };
        static readonly string[] SV = { "25.0", "25.0", "25.0", "25.0", "25.0" };

        [Fact]
        public void A_row_is_written_every_interval_and_200000_lines_roll_over_to_a_numbered_file()
        {
            string rec = Path.GetFullPath("logtest.csv");
            foreach (string f in Directory.GetFiles(".", "logtest*")) File.Delete(f);
            using (Link l = new Link())
            {
                l.Init.RecFile = rec;
                // With an interval of 2, only every second Add_Log call writes a row: t1, t3, t5
                // and so on.
                l.Init.RecInterval = "2";
                Assert.True(l.Files.Open_LogFile(5, l.Init));
                for (int i = 0; i < 4; i++) l.Files.Add_Log(l.Init, "t" + i, 5, PV, SV);
                // The row count is set to 199999. The next row written, t5, brings it to 200000,
                // and the log then rolls over to logtest_(1).csv.
                Priv.Set(l.Files, "LogFileRowCnt", 199999);
                l.Files.Add_Log(l.Init, "t4", 5, PV, SV);
                l.Files.Add_Log(l.Init, "t5", 5, PV, SV);
                Assert.Equal(Path.GetFullPath("logtest_(1).csv"), l.Init.RecFile);
                l.Files.Add_Log(l.Init, "t6", 5, PV, SV);
                l.Files.Add_Log(l.Init, "t7", 5, PV, SV);
                l.Files.Close_LogFile();
            }
            string[] first = File.ReadAllLines(rec, Encoding.GetEncoding("Shift_JIS"));
            Assert.Equal(new[] { "t1", "t3", "t5" }, first.Skip(1).Select(r => r.Split(',')[0]).ToArray());
            // A row holds the time, then a PV and SV pair for each channel, and ends with a
            // trailing comma.
            Assert.Equal("t1,20.0,25.0,21.0,25.0,22.0,25.0,23.0,25.0,24.0,25.0,", first[1]);
            string[] next = File.ReadAllLines("logtest_(1).csv", Encoding.GetEncoding("Shift_JIS"));
            // The new file starts with its own header line.
            Assert.StartsWith("Date Time,PV-5(℃),SV-5(℃)", next[0]);
            Assert.StartsWith("t7,", next.Last());
        }

        [Fact]
        public void Rollover_names_count_up()
        {
            Assert.Equal("rec_(1).csv", FileManager.Get_NewFileName("rec.csv", "csv"));
            Assert.Equal("rec_(2).csv", FileManager.Get_NewFileName("rec_(1).csv", "csv"));
            // Only a matching extension is replaced. Otherwise the counter and the given extension
            // are appended to the whole name.
            Assert.Equal("rec.txt_(1).csv", FileManager.Get_NewFileName("rec.txt", "csv"));
        }
    }
}
