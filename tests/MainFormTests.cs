using System;
using System.Threading;
using System.Windows.Forms;
using BralaNix;
using LanvaVex;
using LanvaVex.Config;
using Xunit;

namespace Tests
{
    public class MainFormTests : IClassFixture<StandIns>
    {
        [Fact]
        public void SearchMarksOlderRowAndUpdateInstallsIt()
        {
            Card card = new Card().Firmware("fw.bin", "fw", 2, 1, 5, 7).DbAce2(42);
            Lang.Init();
            Lang.SetLang("en-GB");
            MainForm form = null;
            var shown = new ManualResetEvent(false);
            var ui = new Thread(() =>
            {
                form = new MainForm();
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            shown.WaitOne();
            Func<Func<object>, object> on = f => form.Invoke(f);

            on(() => { form._Serial.Text = "S/N 100001"; form._SDPath.Text = card.Root; form._Search.PerformClick(); return null; });
            WaitIdle(form, on);
            Assert.Equal("42", on(() => form._Rows[UpdateType.DBACE].CurrentVersion.Text));
            Assert.Equal("43", on(() => form._Rows[UpdateType.DBACE].UpdateVersion.Text));
            Assert.NotNull(on(() => form._Rows[UpdateType.DBACE].Status.Image));
            Assert.Equal("2.1.5", on(() => form._Rows[UpdateType.FW].UpdateVersion.Text));
            Assert.Null(on(() => form._Rows[UpdateType.FW].Status.Image));
            Assert.False((bool)on(() => form._Rows[UpdateType.FWACIRGA].Title.Visible));
            Assert.Equal("Card languages:  - next diagnosis languages: it;de", on(() => form._StatusLine.Text));

            on(() => { form._Update.PerformClick(); return null; });
            WaitIdle(form, on);
            Assert.Equal(Lang.GetLangString("IDS_NOCODE"), on(() => form._StatusLine.Text));
            Assert.Equal("43", new SdCardManager(card.Root).Content["DBACE"].VersionStr);
            Assert.True(System.IO.File.Exists(card.Root + "/DRANOVEX581003.dat"));
            on(() => { form.Close(); return null; });
        }

        private static void WaitIdle(MainForm form, Func<Func<object>, object> on)
        {
            Thread.Sleep(200);
            for (int i = 0; i < 300 && !(bool)on(() => form._Search.Enabled); i++) Thread.Sleep(100);
        }
    }
}
