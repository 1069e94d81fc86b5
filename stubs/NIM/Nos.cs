// Stand-in for the NIM IM SDK (not served by any package registry): only the members this project uses.
using System;
using System.IO;

namespace NIM.Nos
{
    public delegate void DownloadMediaResultDelegate(int rescode, string filePath, string callId, string resId);

    /// <summary>
    /// Downloads copy a stored file (kept by MD5 when it was sent) into the signed-in account's
    /// picture or voice folder.
    /// </summary>
    public static class NosAPI
    {
        private static DownloadMediaResultDelegate _downloadCb;

        public static void RegDownloadCb(DownloadMediaResultDelegate handler)
        {
            _downloadCb = handler;
        }

        public static void DownloadMedia(NIMIMMessage message, DownloadMediaResultDelegate handler, Action<long> progress, Action<long> speed)
        {
            string md5 = message.Media != null ? message.Media.MD5 : null;
            string target = ToolsAPI.GetUserSpecificAppDataDir(NimStore.Account, message.MessageType == NIMMessageType.kNIMMessageTypeAudio ? NIMAppDataType.kNIMAppDataTypeAudio : NIMAppDataType.kNIMAppDataTypeImage) + md5;
            string source = md5 != null ? Path.Combine(NimStore.MediaDir(), md5) : null;
            if (source == null || !File.Exists(source))
            {
                handler((int)ResponseCode.kNIMResNotExist, target, message.ClientMsgID, md5);
                return;
            }
            File.Copy(source, target, true);
            handler((int)ResponseCode.kNIMResSuccess, target, message.ClientMsgID, md5);
        }
    }
}
