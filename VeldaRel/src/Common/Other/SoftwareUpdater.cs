/*
 * Holds, in one shared instance created on first use, how the program should exit and which update
 * file goes with that exit.
 */
namespace VeldaRel.Common.Other
{

    public class SoftwareUpdater
    {
            #region 单实例化

            private static SoftwareUpdater _environment;
            public static SoftwareUpdater Instance()
            {
                return _environment ?? (_environment = new SoftwareUpdater());
            }
            #endregion

            public ExitType Type;
            public string UpdateFilePath;

            /// <summary>
            /// This switches to a forced exit and clears any update path, so no update file
            /// accompanies the exit.
            /// </summary>
            public void EndProgram()
            {
                Type = ExitType.ForceExit;
                UpdateFilePath = string.Empty;
            }
    }
}
