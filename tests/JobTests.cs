using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace AlleLix.Tests
{
    /// <summary>One test a job of JOBS.md, through MainForm as the user drives it.</summary>
    public class JobTests
    {
        [Fact]
        public void Job03_Connect_polls_five_controllers_and_disconnect_closes_the_port()
        {
            using (App app = new App())
            {
                app.Connect();
                for (int i = 0; i < 30; i++) app.Cycle();
                Assert.Equal("【Connect】", app.Status);
                Assert.Equal("20.0", app.Pannel.eachPanel[0].Get_PV());
                Assert.Equal("25.0", app.Pannel.eachPanel[4].Get_SV());
                // The UART Comm window shows the last request and reply.
                Assert.StartsWith("[STX]", app.SCI.myLab[0, 1].Lab.Text);
                Assert.StartsWith("[STX]", app.SCI.myLab[1, 1].Lab.Text);

                Priv.Click(app.Btn(0, 1));
                Assert.Equal("【Disconnect】", app.Status);
                Assert.Equal(MainForm.St.Noconnect, app.State);
            }
        }
    }
}
