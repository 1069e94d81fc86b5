// Stand-in for the NIM IM SDK (not served by any package registry): only the members this project uses.
using System;
using System.IO;

namespace NIM
{
    public enum ResponseCode
    {
        kNIMResSuccess = 200,
        kNIMResNotExist = 404,
        kNIMResParameterError = 414
    }

    public enum NIMLoginStep
    {
        kNIMLoginStepLink,
        kNIMLoginStepLogin
    }

    public enum NIMLogoutType
    {
        kNIMLogoutChangeAccout
    }

    public enum NIMAppDataType
    {
        kNIMAppDataTypeImage,
        kNIMAppDataTypeAudio
    }

    public class NIMLoginResult
    {
        public NIMLoginStep LoginStep { get; set; }
        public ResponseCode Code { get; set; }
    }

    public class NIMLogoutResult
    {
        public ResponseCode Code { get; set; }
    }

    public class NIMKickoutResult
    {
        public int KickReason { get; set; }
    }

    public delegate void LoginResultDelegate(NIMLoginResult result);
    public delegate void LogoutResultDelegate(NIMLogoutResult result);

    /// <summary>
    /// Sign-in runs in process: the link step succeeds once Init has run, the login step needs an
    /// app key, account and token, and the logged-in account is kept until Logout or Cleanup.
    /// </summary>
    public static class ClientAPI
    {
        public delegate void KickoutResultHandler(NIMKickoutResult result);

        private static KickoutResultHandler _kickoutCb;
        private static Action _disconnectedCb;
        private static LoginResultDelegate _autoReloginCb;

        public static bool SdkInitialized { get; private set; }

        public static bool Init(string appDataDir, string appInstallDir, object config)
        {
            NimStore.AppDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appDataDir);
            SdkInitialized = true;
            return true;
        }

        public static void Login(string appKey, string account, string token, LoginResultDelegate handler)
        {
            ResponseCode link = SdkInitialized ? ResponseCode.kNIMResSuccess : ResponseCode.kNIMResParameterError;
            handler(new NIMLoginResult { LoginStep = NIMLoginStep.kNIMLoginStepLink, Code = link });
            if (link != ResponseCode.kNIMResSuccess)
            {
                return;
            }
            ResponseCode code = ResponseCode.kNIMResParameterError;
            if (!string.IsNullOrEmpty(appKey) && !string.IsNullOrEmpty(account) && !string.IsNullOrEmpty(token))
            {
                NimStore.SignIn(account);
                code = ResponseCode.kNIMResSuccess;
            }
            handler(new NIMLoginResult { LoginStep = NIMLoginStep.kNIMLoginStepLogin, Code = code });
        }

        public static void Logout(NIMLogoutType type, LogoutResultDelegate handler)
        {
            NimStore.Account = null;
            handler(new NIMLogoutResult { Code = ResponseCode.kNIMResSuccess });
        }

        public static void RegKickoutCb(KickoutResultHandler handler)
        {
            _kickoutCb = handler;
        }

        public static void RegDisconnectedCb(Action handler)
        {
            _disconnectedCb = handler;
        }

        public static void RegAutoReloginCb(LoginResultDelegate handler)
        {
            _autoReloginCb = handler;
        }

        public static void Cleanup()
        {
            NimStore.Account = null;
            _kickoutCb = null;
            _disconnectedCb = null;
            _autoReloginCb = null;
            SdkInitialized = false;
        }
    }

    public static class ToolsAPI
    {
        /// <summary>
        /// Folder for the account's pictures or voice clips under the app data dir, ending in a
        /// separator because callers append the file name directly.
        /// </summary>
        public static string GetUserSpecificAppDataDir(string account, NIMAppDataType type)
        {
            string dir = Path.Combine(NimStore.AppDataDir, account, type == NIMAppDataType.kNIMAppDataTypeImage ? "image" : "audio");
            Directory.CreateDirectory(dir);
            return dir + Path.DirectorySeparatorChar;
        }

        public static string GetUuid()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
