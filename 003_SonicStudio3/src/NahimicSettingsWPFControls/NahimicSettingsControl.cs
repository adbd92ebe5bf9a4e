/*
 * Keeps one settings store object and one observer handler as statics for the whole program. The
 * handler hooks NSControlClass.ApplicationAdded when it is built, and from then on passes each
 * added application's id to every subscribed observer. Subscribing, unsubscribing and notifying
 * all lock the same observer list.
 */
using System;
using System.Collections.Generic;
using NahimicSettingsControlLib;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// Holds the settings store object that every window of the programs shares, and the observers
    /// it tells when the store gains an application.
    /// </summary>
    public class NahimicSettingsControl
    {
        public static NSControl s_NahimicSettings = new NSControlClass();

        public static readonly NahimicSettingsObserverHandler s_NahimicSettingsObserverHandler = new NahimicSettingsObserverHandler();

        public class NahimicSettingsObserverHandler
        {
            readonly List<INahimicSettingsObserver> _observers = new List<INahimicSettingsObserver>();

            internal NahimicSettingsObserverHandler()
            {
                NSControlClass.ApplicationAdded += OnApplicationAdded;
            }

            public void Subscribe(INahimicSettingsObserver observer)
            {
                lock (_observers)
                {
                    // Subscribing the same observer twice does nothing, so each observer is told
                    // once per added application.
                    if (!_observers.Contains(observer))
                    {
                        _observers.Add(observer);
                    }
                }
            }

            public void Unsubscribe(INahimicSettingsObserver observer)
            {
                lock (_observers)
                {
                    _observers.Remove(observer);
                }
            }

            void OnApplicationAdded(Guid appId)
            {
                INahimicSettingsObserver[] observers;
                // The list is copied under the lock and the observers are called outside it, so an
                // observer that subscribes or unsubscribes while being told does not change the
                // loop, and no lock is held during the calls.
                lock (_observers)
                {
                    observers = _observers.ToArray();
                }
                foreach (INahimicSettingsObserver observer in observers)
                {
                    observer.ApplicationAdded(appId);
                }
            }
        }
    }
}
