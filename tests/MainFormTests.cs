/*
 * Runs MainForm on the Ui thread against the servers that StandIns starts. It searches a card that
 * has firmware 2.1.5 and database 42, checks the rows, then clicks Update and checks what was
 * installed. WaitIdle waits for the background work to finish between the steps.
 */
using System.IO;
using System.Threading;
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
            // The firmware already matches the offered 2.1.5, so its row is expected to have no
            // status image. The database 42 is older than the offered 43, so its row is expected
            // to be marked.
            Card card = new Card().Firmware("fw.bin", "fw", 2, 1, 5, 7).DbAce2(42);
            MainForm form = Ui.Run(() =>
            {
                Lang.Init();
                Lang.SetLang("en-GB");
                var window = new MainForm();
                window.Show();
                window._Serial.Text = "S/N 100001";
                window._SDPath.Text = card.Root;
                window._Search.PerformClick();
                return window;
            });
            // Search does its work in the background, so results are read only after _Search is
            // enabled again.
            WaitIdle(form);
            Ui.Run(() =>
            {
                Assert.Equal("42", form._Rows[UpdateType.DBACE].CurrentVersion.Text);
                Assert.Equal("43", form._Rows[UpdateType.DBACE].UpdateVersion.Text);
                Assert.NotNull(form._Rows[UpdateType.DBACE].Status.Image);
                Assert.Equal("2.1.5", form._Rows[UpdateType.FW].UpdateVersion.Text);
                Assert.Null(form._Rows[UpdateType.FW].Status.Image);
                // The card has no irga.bin, so the refrigerant identifier row is expected to stay
                // hidden.
                Assert.False(form._Rows[UpdateType.FWACIRGA].Title.Visible);
                Assert.Equal("Card languages:  - next diagnosis languages: it;de", form._StatusLine.Text);
                form._Update.PerformClick();
                return 0;
            });
            WaitIdle(form);

            // After the update the card is expected to hold database 43 and the placeholder file
            // for serial 100001.
            Assert.Equal(Lang.GetLangString("IDS_NOCODE"), Ui.Run(() => form._StatusLine.Text));
            Assert.Equal("43", new SdCardManager(card.Root).Content["DBACE"].VersionStr);
            Assert.True(File.Exists(Path.Combine(card.Root, "DRANOVEX581003.dat")));
            Ui.Run(() => { form.Close(); return 0; });
        }

        private static void WaitIdle(MainForm form)
        {
            // Polls up to 300 times at 100 ms, about 30 seconds, then returns without failing. A
            // timeout only shows up in the asserts that follow.
            for (int i = 0; i < 300 && !Ui.Run(() => form._Search.Enabled); i++) Thread.Sleep(100);
        }
    }
}
