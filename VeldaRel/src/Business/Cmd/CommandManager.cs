/*
 * Declares the kinds of command manager and a one-method contract for executing a Command.
 */
using System.Collections.Concurrent;
using System.Windows.Threading;

namespace VeldaRel.Business.Cmd
{
    public enum CommandManagerType
    {
        Async,
        Backgroud,
        Business
    }

    public interface ICommandManager
    {
        void Exectue(Command cmd);
    }

}
