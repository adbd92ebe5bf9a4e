/*
 * Adapts a delegate to the enumeration callback: each enumerated path is passed to the delegate,
 * which returns true to stop.
 */
using System;
using DataSystem;

namespace SonicStudio3
{
    class DeviceRoutingProfileEnumerator : IItemEnumTargetCom
    {
        private EnumeratorCallback _callback;
        public delegate Boolean EnumeratorCallback(string path);

        bool bStop = false;

        public static IItemEnumTargetCom CreateEnumerator(EnumeratorCallback callback)
        {
            IItemEnumTargetCom enumerator = new DeviceRoutingProfileEnumerator() { _callback = callback };
            return enumerator;
        }

        public void OnEnumeratedItem(string szPath, out bool pvbStop)
        {
            if (_callback == null)
            {
                pvbStop = true;
                return;
            }
            else if (!bStop)
            {
                pvbStop = _callback(szPath);
                // The stop request is latched, so later calls report stop without invoking the
                // delegate again; a null delegate stops at once.
                bStop = pvbStop;
            }
            else
            {
                pvbStop = bStop;
            }
        }
    }
}
