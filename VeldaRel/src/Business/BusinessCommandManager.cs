/*
 * Keeps a single lazily created BusinessCommandManager, reached through Instcane, and the static
 * Start passes each Command to that instance's inherited Add.
 */
using System.Net.Http;

namespace VeldaRel.Business
{
    public class BusinessCommandManager : CommandManager
    {
        static BusinessCommandManager _manager;

        /// <summary>
        /// The first call creates the instance and later calls return the same one;
        /// Command.OnNotify clears it on disconnect.
        /// </summary>
        public static BusinessCommandManager Instcane()
        {
            if (_manager == null)
            {
                _manager = new BusinessCommandManager();
            }
            return _manager;
        }

        /// <summary>
        /// 添加得到队列中等待执行
        /// </summary>
        /// <param name="cmd"></param>
        public static void Start(Command cmd)
        {
            Instcane().Add(cmd);
        }
    }
}
