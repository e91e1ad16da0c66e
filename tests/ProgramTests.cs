/*
 * Tests Lang, Util, XmlManager, SDHelper and UpdateTablehelper directly. Lang keeps one culture
 * for the whole process, so the assembly attribute runs the tests one at a time. Tests that make
 * controls do so inside Ui.Run, on the single message-loop thread.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using LanvaVex;
using LanvaVex.Config;
using Xunit;

// Lang's culture is shared by every test that reads a text.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class LangTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so Init runs before every test in this class.
        /// </summary>
        public LangTests() { Lang.Init(); }

        [Fact]
        public void SetLangPicksTheCultureOrFallsBack()
        {
            Assert.Contains("en-GB", Lang.GetSupportedLangs());
            Assert.Contains("it-IT", Lang.GetSupportedLangs());

            Lang.SetLang("it-IT");
            Assert.Equal("Diagnosi", Lang.GetLangString("IDS_TABLE_ADIA"));
            // An unsupported culture name is expected to fall back to the English strings.
            Lang.SetLang("xx-YY");
            Assert.Equal("Diagnosis", Lang.GetLangString("IDS_TABLE_ADIA"));

            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            // With Default, Lang is expected to follow the thread culture. it-CH is not listed,
            // yet Italian strings are expected, so a region is expected to fall back to its
            // language. The culture is restored before the assert, once SetLang has read it.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("it-CH");
            Lang.SetLang("Default");
            Thread.CurrentThread.CurrentCulture = saved;
            Assert.Equal("Diagnosi", Lang.GetLangString("IDS_TABLE_ADIA"));
        }

        [Fact]
        public void ChangeLanguageIsSavedAndApplied()
        {
            Lang.ChangeLanguage("it-IT");
            // Reload rereads the stored settings, so the check proves the choice was saved and not
            // only held in memory.
            LanvaVex.Properties.Settings.Default.Reload();
            Assert.Equal("it-IT", LanvaVex.Properties.Settings.Default.Lang);
            Assert.Equal("Firmware", Lang.GetLangString("IDS_TABLE_FW"));
            Assert.Equal("CAP non valido.", Lang.GetLangString("IDS_INVALIDZIP"));

            // Resets the saved language so that later runs do not start in Italian.
            Lang.ChangeLanguage("Default");
        }
    }

    public class UtilTests
    {
        [Fact]
        public void ChecksMd5UnzipsAndCopies()
        {
            string dir = new Card().Root;
            string file = Path.Combine(dir, "a.txt");
            File.WriteAllText(file, "abc");
            // The expected hash is given in upper case, so the comparison is expected to ignore
            // case. GetMD5FromFile returns lower case.
            Assert.True(Util.CheckFileMD5(file, "900150983CD24FB0D6963F7D28E17F72"));
            Assert.False(Util.CheckFileMD5(file, "00000000000000000000000000000000"));
            // The file stays open with read sharing while it is hashed, so GetMD5FromFile is
            // expected to open it for reading only.
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Util.GetMD5FromFile(file));
            }

            string zipName = Path.Combine(dir, "p.zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("DIA/CAR/x.res", "x");
                zip.AddEntry("fw.bin", "f");
                zip.Save(zipName);
            }
            Assert.True(Util.Unzip(zipName, Path.Combine(dir, "u1")));
            Assert.True(Util.Unzip2(zipName, Path.Combine(dir, "u2")));
            Assert.Equal("x", File.ReadAllText(Path.Combine(dir, "u1/DIA/CAR/x.res")));
            // A file that is not a zip is expected to give false rather than an exception.
            Assert.False(Util.Unzip2(file, Path.Combine(dir, "u3")));
            using (var zip = new ZipFile())
            {
                // The entry is renamed to point above the target folder. SimpleUnZipper.UnZipTo
                // checks every entry before ExtractAll, so it throws before anything is written,
                // and both unzip methods are expected to report false.
                zip.AddEntry("x.txt", "x").FileName = "../x.txt";
                zip.Save(zipName);
            }
            Assert.False(Util.Unzip2(zipName, Path.Combine(dir, "u4")));
            Assert.False(Util.Unzip(zipName, Path.Combine(dir, "u5")));
            Assert.False(File.Exists(Path.Combine(dir, "x.txt")));

            // Expected to copy subfolders as well as top-level files.
            Util.copyDirectory(Path.Combine(dir, "u2"), Path.Combine(dir, "copy"));
            Assert.Equal("x", File.ReadAllText(Path.Combine(dir, "copy/DIA/CAR/x.res")));
            Assert.Equal("f", File.ReadAllText(Path.Combine(dir, "copy/fw.bin")));
        }
    }

    public class XmlManagerTests
    {
        [Fact]
        public void ValueGoesToTheNodeJustAdded()
        {
            var xml = new XmlManager();
            xml.CreateXml();
            xml.AddtoXml("/root", "Colore", "301");
            // Two nodes share one name. The index picks the nth match, so each value has to be on
            // the node just added, not on the first match.
            xml.AddtoXml("/root", "Colore", "302");
            Assert.Equal("301", xml.LoadFromXml("/root/Colore", 0));
            Assert.Equal("302", xml.LoadFromXml("/root/Colore", 1));
        }
    }

    public class SDHelperTests
    {
        [Fact]
        public void ReadsComparesAndWritesTheCard()
        {
            Card card = Card.Full();
            var sd = new SDHelper(new BralaNix.SdCardManager(card.Root));
            // This card has only a ksys.ini with an empty language list.
            var empty = new SDHelper(new BralaNix.SdCardManager(new Card().Text("ksys.ini", "language=").Root));

            // DBAUTODIA is expected to report the CAR diagnosis version, and LANGEFLUID the fw744
            // language value.
            Assert.Equal("3.1.4.2", sd.GetVersion(UpdateType.DBAUTODIA, "---"));
            Assert.Equal("70000", sd.GetVersion(UpdateType.LANGEFLUID, "---"));
            Assert.Equal("---", empty.GetVersion(UpdateType.FW, "---"));
            // The card holds fw744 3.0.2 and irga 1.4, so 3.1.0 is newer (-1) and 1.3 is older
            // (1).
            Assert.Equal(-1, sd.CompareVersion(UpdateType.FWEFLUID, "3.1.0"));
            Assert.Equal(1, sd.CompareVersion(UpdateType.FWACIRGA, "1.3"));
            // en is expected after the card's languages, and on its own when the card lists none.
            Assert.Equal("it;de;en", sd.GetSDLanguage());
            Assert.Equal("en", empty.GetSDLanguage());
            Assert.True(sd.WriteCC(UpdateType.DBACE, card.Root, "C0DE"));
            Assert.True(File.Exists(Path.Combine(card.Root, "kupd_DBACE.bin")));
        }
    }

    public class UpdateTablehelperTests
    {
        [Fact]
        public void RowsTakeTitlesVisibilityAndStatus()
        {
            Ui.Run(() =>
            {
                Lang.Init();
                Lang.SetLang("en-GB");
                var table = new UpdateTablehelper();
                // The row is built by hand, and AddRow is expected to fill the title from Lang.
                var row = new UpdateTableRow { ID = UpdateType.FWACIRGA, Title = new Label(), CurrentVersion = new Label(), UpdateVersion = new Label(), Status = new PictureBox() };
                table.AddRow(row);
                Assert.Equal("Refrigerant identifier", row.Title.Text);

                // Hiding a row is expected to hide its status picture too. SetStatus still sets
                // the image.
                table.ShowRow(UpdateType.FWACIRGA, false);
                Assert.False(row.Status.Visible);
                table.SetStatus(UpdateType.FWACIRGA, SystemIcons.Error.ToBitmap());
                Assert.NotNull(row.Status.Image);

                Lang.SetLang("it-IT");
                // Titles are set once, so after a language change they change only when
                // RefreshRowsLabels runs.
                table.RefreshRowsLabels();
                Assert.Equal("Identificatore refrigerante", row.Title.Text);
                return 0;
            });
        }
    }
}
