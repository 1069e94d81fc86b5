// Stand-in for MvvmFoundation.Wpf's Messenger (not served by any package registry): only the members VeldaRel uses.
using System;
using System.Collections.Generic;

namespace MvvmFoundation.Wpf
{
    /// <summary>
    /// Passes a message, named by a string, from the code that sends it to every callback registered for that name.
    /// </summary>
    public class Messenger
    {
        private readonly Dictionary<string, List<Delegate>> _callbacks = new Dictionary<string, List<Delegate>>();
        private readonly object _locker = new object();

        public void Register<T>(string message, Action<T> callback)
        {
            lock (_locker)
            {
                List<Delegate> list;
                if (!_callbacks.TryGetValue(message, out list))
                    _callbacks[message] = list = new List<Delegate>();
                list.Add(callback);
            }
        }

        public void NotifyColleagues(string message, object parameter)
        {
            Delegate[] callbacks;
            lock (_locker)
            {
                List<Delegate> list;
                if (!_callbacks.TryGetValue(message, out list))
                    return;
                callbacks = list.ToArray();
            }
            foreach (var callback in callbacks)
                callback.DynamicInvoke(parameter);
        }
    }
}
