/*
 * Exercises UpdateSearcher, ActivatePsa, DranovexManager, FTP and USBEject against the servers
 * StandIns starts on the settings' addresses. xUnit makes one StandIns for all the tests of the
 * class. The constructor sets English for each test, so expected messages can be looked up with
 * Lang.
 */
using System.Collections.Generic;
using System.IO;
using LanvaVex;
using LanvaVex.Config;
using LanvaVex.Properties;
using Xunit;

namespace Tests
{
    public class ServiceTests : IClassFixture<StandIns>
    {
        public ServiceTests()
        {
            Lang.Init();
            Lang.SetLang("en-GB");
        }

        [Fact]
        public void SearchGivesEachVersionAndLanguages()
        {
            var versions = new Dictionary<UpdateType, string>();
            string langs = "";
            // Serial 100001 is expected to be known to the web service and serial 999 not.
            Assert.True(UpdateSearcher.Search("100001", ref versions, ref langs));

            Assert.Equal("43", versions[UpdateType.DBACE]);
            Assert.Equal("3.2.0.0", versions[UpdateType.DBAUTODIA]);
            // An empty string is expected where no update is offered.
            Assert.Equal("", versions[UpdateType.FWACIRGA]);
            Assert.Equal("70001", versions[UpdateType.LANGEFLUID]);
            // dbace43 is the folder StandIns fills with db.zip and index.md5, so the FTP download
            // path follows from this name.
            Assert.Equal("dbace43", UpdateSearcher.GetFtpAddress(UpdateType.DBACE));
            Assert.Equal("it;de", langs);
            Assert.False(UpdateSearcher.Search("999", ref versions, ref langs));
        }

        [Fact]
        public void LicenceCallsAreRefused()
        {
            // An unknown serial gets this marker back, while a known one gets an empty code.
            Assert.Equal("!!__KONSERIE__!!", UpdateSearcher.GetCC("999", UpdateType.FW));
            Assert.Equal("", UpdateSearcher.GetCC("100001", UpdateType.FW));
            Assert.Equal(3, UpdateSearcher.IsKonfortEnabled("100001", "1"));
            string code = "";
            // A refused activation is expected to leave code as it was passed in.
            Assert.Equal(ActivationErrors.GENERIC, UpdateSearcher.GetPAkonfort("100001", "C", "1", true, ref code, "20100", "IT"));
            Assert.Equal("", code);
        }

        [Fact]
        public void ActivateReportsEachFailure()
        {
            string sd = new Card().Root;
            var messages = new List<string>();
            var data = new PaKonfortActivationdata { Serial = "100001", Cliente = "C", PIva = "1", PostalCode = "12", CountryCode = "IT" };
            var psa = new ActivatePsa();

            // Three runs, each with a different failure: first postal code 12 is expected to be
            // refused as invalid, then the valid code expects IDS_NOINDEX, then the web address is
            // pointed at port 1, where nothing answers.
            psa.Activate(data, sd, ok => messages.Add("ok"), messages.Add, wait => { });
            data.PostalCode = "20100";
            psa.Activate(data, sd, ok => messages.Add("ok"), messages.Add, wait => { });
            Settings.Default["WSUpdateInstrumentsUrl"] = "http://127.0.0.1:1/WSUpdateInstruments.asmx";
            psa.Activate(data, sd, ok => messages.Add("ok"), messages.Add, wait => { });
            // Reload drops the changed address so later tests use the saved one.
            Settings.Default.Reload();

            Assert.Equal(new[] { Lang.GetLangString("IDS_INVALIDZIP"), Lang.GetLangString("IDS_NOINDEX"), Lang.GetLangString("IDS_SERVERCONNECTIONFAILED") }, messages);
            // None of the failures may leave a file on the card.
            Assert.Empty(Directory.GetFiles(sd));
        }

        [Fact]
        public void PlaceholderOnlyForDranovex()
        {
            string dranovex = new Card().Root, other = new Card().Root;
            // Only serial 100001 is expected to get the placeholder file; 100002 gets nothing.
            new DranovexManager().InitDranovexSD("100001", dranovex);
            new DranovexManager().InitDranovexSD("100002", other);

            Assert.True(File.Exists(Path.Combine(dranovex, "DRANOVEX581003.dat")));
            Assert.Empty(Directory.GetFiles(other));
        }

        [Fact]
        public void FtpDownloadsWithProgressAndRefusesWrongPassword()
        {
            var ftp = new FTP();
            var progress = new List<int>();
            ftp.FtpDownloadProgress += progress.Add;
            string local = Path.Combine(new Card().Root, "index.md5");

            // Connect is expected to return 0 on success. Through FtpConnection.Login, a refused
            // login throws Win32Exception 12014, which Connect is expected to turn into the 1
            // checked at the end.
            Assert.Equal(0, ftp.Connect(Settings.Default.FtpServer, Settings.Default.FtpUser, Settings.Default.FtpPassword, true));
            Assert.True(ftp.CheckActivePassiveConnection());
            // The path is relative to the FTP root that StandIns serves.
            Assert.True(ftp.Download("dbace43/index.md5", local));
            Assert.Equal(0, ftp.Close());
            Assert.EndsWith("  db.zip\n", File.ReadAllText(local));
            // FtpConnection reports done*100/size, so the last chunk gives 100. If the size cannot
            // be read from the listing, every chunk reports 100.
            Assert.Equal(100, progress[progress.Count - 1]);

            Assert.Equal(1, ftp.Connect(Settings.Default.FtpServer, Settings.Default.FtpUser, "wrong", false));
        }

        [Fact]
        public void EjectGoesThroughKernel32()
        {
            int error = 0;
            // Only the result is checked. error is passed by reference and not examined.
            Assert.True(USBEject.EjectDrive('E', ref error));
        }
    }
}
