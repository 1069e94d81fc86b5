/*
 * Holds a single lazily created BusinessCommandManager. Command.Do sends commands here for any
 * manager type other than Async and Backgroud. FinalRelease disposes the instance and clears the
 * field so a later call recreates it.
 */
using System.Windows;
using VeldaRel.Log;

namespace VeldaRel.Business.Cmd
{
    public class BusinessCommandManager : CommandManager,ICommandManager
    {
        private static BusinessCommandManager _manager;

        public static BusinessCommandManager Instance()
        {
            return _manager ?? (_manager = new BusinessCommandManager());
        }

        public static void FinalRelease()
        {
            if (_manager != null)
            {
                _manager.Dispose();
                _manager = null;
            }
        }

        public static void Start(Command cmd)
        {
            Instance().Add(cmd);
        }
    }
}
