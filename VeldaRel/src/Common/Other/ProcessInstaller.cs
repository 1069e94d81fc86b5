/*
 * Starts an installer executable through the shell, adding the /S argument when FunConst.Islocked
 * finds the virtualdesktop process. A failed start is logged and not rethrown, so the caller
 * cannot tell whether the launch succeeded.
 */
using System;
using System.Diagnostics;
using VeldaRel.Log;

namespace VeldaRel.Common.Other
{

    public class ProcessInstaller
    {
        public static void StartUpdate(string setupPath)
        {
            try
            {
                var psi = new ProcessStartInfo {FileName = setupPath, UseShellExecute = true};
                if (FunConst.Islocked())
                {
                    psi.Arguments = "/S";
                }
                Process.Start(psi);             
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
    }
}
