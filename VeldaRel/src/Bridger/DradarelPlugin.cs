/*
 * Holds a raw plugin handle, fixed at construction and returned unchanged through Plugin, with no
 * release or reference counting.
 */
using System;

namespace VeldaRel.Bridger
{
    /// <summary>
    /// 插件对象
    /// </summary>
    public class DradarelPlugin
    {
        private readonly IntPtr _plugin;

        public DradarelPlugin(IntPtr plugin)
        {
            _plugin = plugin;
        }

        /// <summary>
        /// 获取插件dll的原始句柄
        /// </summary>
        public IntPtr Plugin
        {
            get { return _plugin; }
        }
    }
}
