using System;
using System.IO;
using System.Linq;
using fc_talking_manager_org_datalib;
using Xunit;

namespace VeldaRel.Tests.TalkingManager
{
    [CollectionDefinition("appdata", DisableParallelization = true)]
    public class AppDataCollection
    {
    }

    /// <summary>
    /// The chat control's log files. The test points the process-wide appdata variable at its own
    /// folder, so it runs alone, after the tests that run side by side.
    /// </summary>
    [Collection("appdata")]
    public class TalkingManagerLoggerTests
    {
        [Fact]
        public void Init_KeepsTwoHundredLogs_AndWriteLogAppendsToTheReusedOne()
        {
            string appData = Path.Combine(Path.GetTempPath(), "veldarel-chatlog-" + Guid.NewGuid().ToString("N"), "appdata");
            string oldAppData = Environment.GetEnvironmentVariable("appdata");
            Environment.SetEnvironmentVariable("appdata", appData);
            try
            {
                // The logger joins its paths with '\'; off Windows that names a file beside the
                // folder, so each log is created under both spellings (one file on Windows).
                string logDir = appData + "\\VeldaRel\\MessageCenterLog";
                Directory.CreateDirectory(logDir);
                for (int i = 0; i < 201; i++)
                {
                    string name = "TalkingManagerLogFile_" + i.ToString("000") + ".txt";
                    File.WriteAllText(Path.Combine(logDir, name), "");
                    File.WriteAllText(logDir + "\\" + name, "");
                }

                fc_talking_manager_logger.Init();
                fc_talking_manager_logger.WriteLog("sent {0} to {1}", 7, "team");

                string[] kept = Directory.GetFiles(logDir, "*.txt").Select(Path.GetFileName).ToArray();
                Assert.Equal(200, kept.Length);
                string[] written = Directory.GetFiles(Path.GetDirectoryName(logDir + "\\x"), "*TalkingManagerLogFile_*.txt")
                    .Where(f => File.ReadAllText(f).Contains("] sent 7 to team")).ToArray();
                Assert.Single(written);
                Assert.Contains(kept, k => written[0].EndsWith(k));
            }
            finally
            {
                Environment.SetEnvironmentVariable("appdata", oldAppData);
            }
        }
    }
}
