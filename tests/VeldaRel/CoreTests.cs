using System;
using System.IO;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Common.Win32;
using VeldaRel.Log;
using Xunit;

namespace VeldaRel.Tests
{
    /// <summary>
    /// The ini settings file and the log file.
    /// </summary>
    public class CoreTests
    {
        private static string TempFile()
        {
            // A new folder per call keeps tests from sharing a file; IniFile creates it on first
            // write.
            return Path.Combine(Path.GetTempPath(), "veldarel-core-" + Guid.NewGuid().ToString("N"), "User.ini");
        }

        [Fact]
        public void IniFile_ValuesWrittenAreReadBack()
        {
            var path = TempFile();
            var ini = new IniFile(path);
            // A missing file or key gives back the default passed in.
            Assert.Equal("1.0", ini.IniReadValue("Software", "Volume", "1.0"));

            ini.IniWriteValue("manual", "Id", "15");
            ini.IniWriteValue("Net", "ServerUrl", "http://127.0.0.1:1/");
            // Writing an existing key replaces its value rather than adding a second line.
            ini.IniWriteValue("manual", "Id", "16");

            var again = new IniFile(path);
            // Section and key names match case-insensitively.
            Assert.Equal("16", again.IniReadValue("MANUAL", "id", "0"));
            Assert.Equal("http://127.0.0.1:1/", again.IniReadValue("net", "ServerUrl", ""));
            Assert.Equal("0", again.IniReadValue("manual", "Logged", "0"));
        }

        [Fact]
        public void IniFile_NewKeyGoesIntoItsOwnSection()
        {
            var path = TempFile();
            var ini = new IniFile(path);
            ini.IniWriteValue("manual", "Id", "1");
            ini.IniWriteValue("Photo", "CameraIndex", "2");
            ini.IniWriteValue("manual", "Logged", "True");

            // A new key in an existing section goes at that section's end, ahead of later
            // sections, with no blank lines between sections.
            Assert.Equal(new[] { "[manual]", "Id=1", "Logged=True", "[Photo]", "CameraIndex=2" }, File.ReadAllLines(path));
        }

        [Fact]
        public void LogHelper_AppendsToTodaysFile()
        {
            var marker = Guid.NewGuid().ToString("N");
            LogHelper.WriteException(new InvalidOperationException(marker), "failed:");

            // The log file is named by the local date as yyyy-MM-dd.log under the log path.
            var file = Path.Combine(SitePathConst.LogPath, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            var text = File.ReadAllText(file);
            Assert.Contains("failed: System.InvalidOperationException: " + marker, text);
        }

        [Fact]
        public void ContentDecoder_OptionsSurviveTheRoundTripAndEmptyOnesAreDropped()
        {
            var text = ContentDecoder.OptionListToString(new[] { "A", "", "B" });

            // Options are joined with {%}; an empty option leaves two separators side by side.
            Assert.Equal("A{%}{%}B", text);
            Assert.Equal(new[] { "A", "B" }, ContentDecoder.StringToOptionList(text));
            // Whitespace-only text gives null, not an empty list.
            Assert.Null(ContentDecoder.StringToOptionList(" "));
        }
    }
}
