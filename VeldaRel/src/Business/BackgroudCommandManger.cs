/*
 * Keeps one lazily created BackgroudCommandManger, and the static Start hands each Command to it
 * through the Add method inherited from CommandManager.
 */
using System.Collections.Concurrent;
using System.Windows.Threading;
using System.Windows;

namespace VeldaRel.Business
{
    /// <summary>
    /// 后台命令管理器
    /// </summary>
    public class BackgroudCommandManger : CommandManager
    {
        private static BackgroudCommandManger _manger = null;

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static BackgroudCommandManger Instance()
        {
            if (_manger == null)
            {
                _manger = new BackgroudCommandManger();
            }
            return _manger;
        }

        public static void Start(Command cmd)
        {
            Instance().Add(cmd);
        }
    }
}
