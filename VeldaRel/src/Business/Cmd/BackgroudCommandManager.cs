/*
 * Keeps one lazily created BackgroudCommandManager in a static field. Start queues a command on
 * it. FinalRelease disposes it and clears the field, so the next Instance() call builds a fresh
 * manager.
 */
using System.Windows;
using VeldaRel.Log;

namespace VeldaRel.Business.Cmd
{
    public class BackgroudCommandManager : CommandManager, ICommandManager
    {
        private  static BackgroudCommandManager _manger;

        public static BackgroudCommandManager Instance()
        {
            return _manger ??(_manger = new BackgroudCommandManager());
        }

        public static void FinalRelease()
        {
            if (_manger != null)
            {
                _manger.Dispose();
                _manger = null;
            }
        }

        public static void Start(Command cmd)
        {
            Instance().Add(cmd);
        }
    }
}
