using MvvmFoundation.Wpf;

namespace VeldaRel.Utils.Agent
{
    /// <summary>
    /// 视图模型与界面之间共用的消息中转
    /// </summary>
    public static class MessengerAgent
    {
        /// <summary>
        /// One shared instance; senders and receivers only reach each other through this same
        /// object.
        /// </summary>
        public static readonly Messenger Messenger = new Messenger();
    }
}
