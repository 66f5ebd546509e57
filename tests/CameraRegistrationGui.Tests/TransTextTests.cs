/*
 * Exercises the TransText class in three xunit facts: picking the language at Init from two
 * UCPINFO.INI files, built-in English lookup with format flags OR-ed into the ID, and behaviour
 * when the text database has no text table. The first and last facts run inside a Machine scope
 * created with connect false, and its Data directory is where the ini files are written and what
 * Init is given. The middle fact needs no setup, so Get works on a fresh instance without Init.
 */
using System.IO;
using Xunit;

namespace CameraRegistrationGui.Tests
{
    /// <summary>TransText: UI text by ID, the language setting, and the text database calls.</summary>
    public class TransTextTests
    {
        [Fact]
        public void InitTakesTheNewerQueueLanguageAndSetLangSavesBoth()
        {
            using (var machine = new Machine(connect: false))
            {
                string ils = Path.Combine(machine.Data, "ULSILS", "UCPINFO.INI"), mvx = Path.Combine(machine.Data, "ULSMVX", "UCPINFO.INI");
                Directory.CreateDirectory(Path.GetDirectoryName(mvx));
                File.WriteAllText(ils, "[SETTINGS]\nLang=2\n");
                File.WriteAllText(mvx, "[SETTINGS]\nLang=3\n");
                // Backdating the ULSILS file makes the ULSMVX file the newer one, so Init is
                // expected to load its Lang=3 into m_nLang, while GetSavedLang still reports the
                // ULSILS value 2.
                File.SetLastWriteTime(ils, System.DateTime.Now.AddHours(-1));

                var text = new TransText.TransText();
                text.Init(new FileUtilities().GetPELVEBEXDirectory("ULSILS", null).TrimEnd('\\'), machine.Data);
                Assert.Equal(3, Machine.Field<int>(text, "m_nLang"));
                Assert.Equal(2, text.GetSavedLang());

                // SetLang(1) must update both places: GetSavedLang returns 1 and the ULSMVX file
                // now holds Lang=1.
                Assert.True(text.SetLang(1));
                Assert.Equal(1, text.GetSavedLang());
                Assert.Contains("Lang=1", File.ReadAllText(mvx));
                text.Cleanup();
            }
        }

        [Fact]
        public void GetGivesBuiltInEnglishWithFormatFlags()
        {
            var text = new TransText.TransText();
            Assert.Equal("Capture Location", text.Get(60017));
            // Flags are OR-ed into the ID. SFX_COLON appends a colon, and CAP_ALL, SFX_ELLIPSIS
            // and PFX_AMPERSAND together turn the base text of 60013 into "&CLOSE...".
            Assert.Equal("Capture Location:", text.Get((int)(TransText.FMT.SFX_COLON | 60017)));
            Assert.Equal("&CLOSE...", text.Get((int)(TransText.FMT.CAP_ALL | TransText.FMT.SFX_ELLIPSIS | TransText.FMT.PFX_AMPERSAND | 60013)));
            // IDs with no built-in text return the "????" placeholder, both for a low ID and for
            // one near the built-in range.
            Assert.Equal("????", text.Get(12000));
            Assert.Equal("????", text.Get(60030));
        }

        [Fact]
        public void TextDatabaseWithoutItsTableReportsItAndKeepsEnglish()
        {
            using (var machine = new Machine(connect: false))
            {
                var text = new TransText.TransText();
                text.Init(machine.Data, machine.Data);
                // AnswerDialogs runs the call and returns the dialog texts it shows. Init got the
                // machine data directory for both arguments, and no text table was placed there,
                // so InitStrings reports the open error.
                var dialogs = Machine.AnswerDialogs(() => text.InitStrings(60001, 60025));
                Assert.Contains("Error opening text table.", dialogs);
                text.SetMinWrapChars(20);
                // Once the table fails to open, system strings come back empty while Get still
                // serves built-in English.
                Assert.Equal("", text.GetSysString(10002, -1));
                Assert.Equal("Undo", text.Get(60019));
                text.Cleanup();
            }
        }
    }
}
