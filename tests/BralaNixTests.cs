/*
 * Each test builds a card folder with Card, reads it with SdCardManager and checks the versions,
 * languages, comparisons and kupd files that come back. Every test makes its own temporary folder,
 * so no card state passes from one test to another.
 */
using System.IO;
using BralaNix;
using Xunit;

namespace Tests
{
    public class BralaNixTests
    {
        [Fact]
        public void ReadsWholeCard()
        {
            var sd = new SdCardManager(Card.Full().Root);

            Assert.Equal("2.1.5", sd.Content["FW"].VersionStr);
            Assert.Equal("3.0.2", sd.Content["FW744"].VersionStr);
            Assert.Equal("70000", sd.Content["FW744_LANGS"].VersionStr);
            Assert.Equal("42", sd.Content["DBACE"].VersionStr);
            Assert.Equal("3.1.4.2", sd.Content["DIA_CAR"].VersionStr);
            // Two language files are written for CAR: it with version 314 and de with version 300.
            // Only the one that matches the database version 314 is expected in the list, with its
            // own patch 3.
            Assert.Equal(new[] { "it 3.1.4.3" }, sd.Content["DIA_CAR"].LanguageList);
            Assert.Equal("1.2.0.0", sd.Content["DIA_TRUCK"].VersionStr);
            Assert.Equal("2.0.5.1", sd.Content["DIA_AGRI"].VersionStr);
            Assert.Equal("1.4", sd.Content["ACIRGA"].VersionStr);
            Assert.Equal("4.3.2", sd.Content["CANBUSFW"].VersionStr);
            Assert.Equal("it;de", sd.Ksys.language);
            Assert.True(sd.RefrIdentifierUpdateSupported);
        }

        [Fact]
        public void DatabasePrefersDb2AndFallsBackToDb()
        {
            // Both database files are written with different versions. The expected 42 is the
            // db2.hex value, so db2.hex is expected to win over db.hex.
            var both = new Card().DbAce2(42).DbAce(9);
            Assert.Equal("42", new SdCardManager(both.Root).Content["DBACE"].VersionStr);

            // db2.hex is overwritten with bytes that Card did not encode, so it can no longer be
            // read and the reader is expected to fall back to db.hex.
            File.WriteAllBytes(Path.Combine(both.Root, "db2.hex"), new byte[32]);
            var old = new SdCardManager(both.Root).Content["DBACE"];
            Assert.Equal("9", old.VersionStr);
            // The long string is built from the single version byte at offset 12 and the digits
            // that DbAce writes from offset 13.
            Assert.Equal("Version: 9.0 [0]\nDate: 01/02/2026", old.VersionLongStr);
        }

        [Fact]
        public void WrongSignatureOrOtherEnvironmentIsNotRead()
        {
            // Each header has a wrong signature for its file (fw744 in fw.bin, fw in irga.bin), or
            // a CAR environment code of 2 where Full uses 1. There is no ksys.ini either, so
            // nothing at all is expected to be read.
            var card = new Card()
                .Firmware("fw.bin", "fw744", 2, 1, 5, 7)
                .Header("irga.bin", "fw", null, 1, 4)
                .Diagnosis("CAR", 314, 2, 2);
            var sd = new SdCardManager(card.Root);

            Assert.Empty(sd.Content);
            Assert.Null(sd.Ksys);
            Assert.False(sd.RefrIdentifierUpdateSupported);
        }

        [Theory]
        [InlineData("FW", "2.1.4", "2.1.5", "2.2.0")]
        [InlineData("FW744", "2.9.9", "3.0.2", "3.0.10")]
        [InlineData("FW744_LANGS", "69999", "70000", "70001")]
        [InlineData("DBACE", "41", "42", "100")]
        [InlineData("DIA_CAR", "3.1.3.9", "3.1.4.2", "3.1.4.3")]
        [InlineData("ACIRGA", "1.3", "1.4", "2.0")]
        [InlineData("CANBUSFW", "4.3.1.9", "4.3.2.0", "4.3.2.1")]
        [InlineData("CANBUSFW", "4.3.1", "4.3.2", "4.3.3")]
        public void CompareVersionWithString(string type, string older, string same, string newer)
        {
            var content = new SdCardManager(Card.Full().Root).Content[type];

            Assert.Equal(1, content.CompareVersion(older));
            Assert.Equal(0, content.CompareVersion(same));
            Assert.Equal(-1, content.CompareVersion(newer));
        }

        [Fact]
        public void WriteKupdWritesEncodedCode()
        {
            var card = new Card();
            // The file is expected to be named after the type. It is decoded with UnCrypt to get
            // the plain code back, and WriteKupd is expected to return false when the folder does
            // not exist.
            Assert.True(SdCardManager.WriteKupd(card.Root, "FW", "AB12"));

            byte[] written = File.ReadAllBytes(Path.Combine(card.Root, "kupd_FW.bin"));
            SdCardCrypt.UnCrypt(ref written, written.Length);
            Assert.Equal("AB12", System.Text.Encoding.ASCII.GetString(written));
            Assert.False(SdCardManager.WriteKupd(Path.Combine(card.Root, "missing"), "FW", "AB12"));
        }
    }
}
