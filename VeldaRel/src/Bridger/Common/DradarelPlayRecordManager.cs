using System;
using System.Runtime.InteropServices;

namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// The engine's store of what each user watched; the player adds to the current user's
    /// record. The native object lives as long as the process.
    /// </summary>
    public class DradarelPlayRecordManager : DradarelRef
    {
        private static DradarelPlayRecordManager _manager;

        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr DradarelGetPlayRecordManager();

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void PlayRecordManagerSetCurrentUserId(IntPtr ptr, int userId, DradarelClientType type);

        [DllImport("fc_player.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PlayRecordManagerCurrentUserPlayRecord(IntPtr ptr);

        public static DradarelPlayRecordManager Instance()
        {
            return _manager ?? (_manager = new DradarelPlayRecordManager());
        }

        private DradarelPlayRecordManager()
        {
            BasePtr = DradarelGetPlayRecordManager();
        }

        /// <summary>
        /// Records made from now on belong to this user in this role.
        /// </summary>
        public void SetCurrentUserId(int userId, DradarelClientType type)
        {
            PlayRecordManagerSetCurrentUserId(BasePtr, userId, type);
        }

        /// <summary>
        /// Null when the current user has no record.
        /// </summary>
        public DradarelPlayRecord CurrentUserPlayRecord()
        {
            IntPtr ptr = PlayRecordManagerCurrentUserPlayRecord(BasePtr);
            return ptr == IntPtr.Zero ? null : new DradarelPlayRecord(ptr, true);
        }
    }
}
