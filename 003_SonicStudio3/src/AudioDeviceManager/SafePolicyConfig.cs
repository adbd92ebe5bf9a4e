/*
 * Wraps one COM policy-config object and exposes its endpoint-configuration calls through a single
 * set of methods that return raw HRESULTs. The constructor asks the object for IPolicyConfig and,
 * only if that fails, for IPolicyConfigUnknown, so at most one of the two interface fields is
 * non-null. Each method forwards to whichever field is set, preferring IPolicyConfig, and returns
 * E_NOINTERFACE when neither was obtained. The finalizer releases the COM object when the garbage
 * collector reclaims the wrapper.
 */
using System;
using System.Runtime.InteropServices;
using NAudio.CoreAudioApi;

namespace AudioDeviceManager
{
    public class SafePolicyConfig
    {

        /// <summary>
        /// The COM object itself. It is held so the finalizer can release it, and both interface
        /// fields below are casts of this same instance.
        /// </summary>
        PolicyConfigClient policyConfigClient;
        /// <summary>
        /// Set only when the object answers a query for IPolicyConfig. When it is set, every method
        /// uses it and _ipolicyConfigUnknown stays null.
        /// </summary>
        IPolicyConfig _ipolicyConfig;
        /// <summary>
        /// Fallback interface, queried only when IPolicyConfig is unavailable. It may also stay
        /// null, in which case every call returns E_NOINTERFACE.
        /// </summary>
        IPolicyConfigUnknown _ipolicyConfigUnknown;
        /// <summary>
        /// HRESULT for "no such interface". The literal 0x80004002 is 2147500034, too large for
        /// int, so unchecked reinterprets its bits as -2147467262, the signed value COM calls
        /// return.
        /// </summary>
        const int E_NOINTERFACE = unchecked((int)0x80004002);

        public SafePolicyConfig()
        {
            policyConfigClient = new PolicyConfigClient();
            // Use IPolicyConfig if the class implements it.  If not, then one must use IPolicyConfigUnknown
            _ipolicyConfig = policyConfigClient as IPolicyConfig;
            // Using as on a COM object performs a QueryInterface and yields null rather than
            // throwing when the interface is missing, which is what this null check relies on.
            if (_ipolicyConfig == null)
            {
                _ipolicyConfigUnknown = policyConfigClient as IPolicyConfigUnknown;
            }
        }
        /// <summary>
        /// The release happens only when the garbage collector finalizes this wrapper, so the COM
        /// object stays alive until then. The interface fields are cleared first, then the runtime
        /// wrapper shared by all three references is released.
        /// </summary>
        ~SafePolicyConfig()
        {
            if (policyConfigClient != null)
            {
                if (_ipolicyConfig != null)
                {
                    _ipolicyConfig = null;
                }
                if (_ipolicyConfigUnknown != null)
                {
                    _ipolicyConfigUnknown = null;
                }
                Marshal.ReleaseComObject(policyConfigClient);
            }
        }

        /// <summary>
        /// This pattern is used by every forwarding method below. The HRESULT of the underlying
        /// call is returned unchanged, and pointer arguments are passed through without being
        /// allocated, read or freed here.
        /// </summary>
        public int GetMixFormat(string pszDeviceName, System.IntPtr ppFormat)
        {
            if (_ipolicyConfig != null)
            {
                return _ipolicyConfig.GetMixFormat(pszDeviceName, ppFormat);
            }
            else if (_ipolicyConfigUnknown != null)
            {
                return _ipolicyConfigUnknown.GetMixFormat(pszDeviceName, ppFormat);
            }
            return E_NOINTERFACE;
        }
        public int GetDeviceFormat(string pszDeviceName, bool bDefault, System.IntPtr ppFormat)
        {
            if (_ipolicyConfig != null)
            {
                return _ipolicyConfig.GetDeviceFormat(pszDeviceName, bDefault, ppFormat);
            }
            else if (_ipolicyConfigUnknown != null)
            {
                return _ipolicyConfigUnknown.GetDeviceFormat(pszDeviceName, bDefault, ppFormat);
            }
            return E_NOINTERFACE;

        }

        /// <summary>
        /// A failing HRESULT from the chosen interface is returned as is. It is not retried through
        /// the other interface.
        /// </summary>
        public int ResetDeviceFormat(string pszDeviceName)
        {
            if (_ipolicyConfig != null)
            {
                return _ipolicyConfig.ResetDeviceFormat(pszDeviceName);
            }
            else if (_ipolicyConfigUnknown != null)
            {
                return _ipolicyConfigUnknown.ResetDeviceFormat(pszDeviceName);
            }
            return E_NOINTERFACE;
        }

        public int SetDeviceFormat(string pszDeviceName, System.IntPtr pEndpointFormat, System.IntPtr MixFormat)
        {
            if (_ipolicyConfig != null)
            {
                return _ipolicyConfig.SetDeviceFormat(pszDeviceName, pEndpointFormat, MixFormat);
            }
            else if (_ipolicyConfigUnknown != null)
            {
                return _ipolicyConfigUnknown.SetDeviceFormat(pszDeviceName, pEndpointFormat, MixFormat);
            }
            return E_NOINTERFACE;
        }

        /// <summary>
        /// Both period pointers go to the underlying call as given. This wrapper writes nothing to
        /// them, including when it returns E_NOINTERFACE.
        /// </summary>
        public int GetProcessingPeriod(string pszDeviceName, bool bDefault, System.IntPtr pmftDefaultPeriod, System.IntPtr pmftMinimumPeriod)
        {
            if (_ipolicyConfig != null)
            {
                return _ipolicyConfig.GetProcessingPeriod(pszDeviceName, bDefault, pmftDefaultPeriod, pmftMinimumPeriod);
            }
            else if (_ipolicyConfigUnknown != null)
            {
                return _ipolicyConfigUnknown.GetProcessingPeriod(pszDeviceName, bDefault, pmftDefaultPeriod, pmftMinimumPeriod);
            }
            return E_NOINTERFACE;
        }

        public int SetProcessingPeriod(string pszDeviceName, System.IntPtr pmftPeriod)
        {
            if (_ipolicyConfig != null)
            {
                return _ipolicyConfig.SetProcessingPeriod(pszDeviceName, pmftPeriod);
            }
            else if (_ipolicyConfigUnknown != null)
            {
                return _ipolicyConfigUnknown.SetProcessingPeriod(pszDeviceName, pmftPeriod);
            }
            return E_NOINTERFACE;
        }
        public int GetShareMode(string pszDeviceName, System.IntPtr pMode)
        {
            if (_ipolicyConfig != null)
            {
                return _ipolicyConfig.GetShareMode(pszDeviceName, pMode);
            }
            else if (_ipolicyConfigUnknown != null)
            {
                return _ipolicyConfigUnknown.GetShareMode(pszDeviceName, pMode);
            }
            return E_NOINTERFACE;
        }
        public int SetShareMode(string pszDeviceName, System.IntPtr mode)
        {
            if (_ipolicyConfig != null)
            {
                return _ipolicyConfig.SetShareMode(pszDeviceName, mode);
            }
            else if (_ipolicyConfigUnknown != null)
            {
                return _ipolicyConfigUnknown.SetShareMode(pszDeviceName, mode);
            }
            return E_NOINTERFACE;

        }
        /// <summary>
        /// propKey is passed by ref straight to the interface, and propVariant is filled by the
        /// interface call on the two forwarding paths.
        /// </summary>
        internal int GetPropertyValue(string pszDeviceName, bool bFxStore, ref PropertyKey propKey, out PropVariant propVariant)
        {
            if (_ipolicyConfig != null)
            {
                return _ipolicyConfig.GetPropertyValue(pszDeviceName, bFxStore, ref propKey, out propVariant);
            }
            else if (_ipolicyConfigUnknown != null)
            {
                return _ipolicyConfigUnknown.GetPropertyValue(pszDeviceName, bFxStore, ref propKey, out propVariant);
            }
            // An out parameter must be assigned on every path, so the no-interface case hands back
            // an empty PropVariant alongside the error code.
            propVariant = new PropVariant();
            return E_NOINTERFACE;
        }

        internal int SetPropertyValue(string pszDeviceName, bool bFxStore, ref PropertyKey propKey, ref PropVariant propVariant)
        {
            if (_ipolicyConfig != null)
            {
                return _ipolicyConfig.SetPropertyValue(pszDeviceName, bFxStore, ref propKey, ref propVariant);
            }
            else if (_ipolicyConfigUnknown != null)
            {
                return _ipolicyConfigUnknown.SetPropertyValue(pszDeviceName, bFxStore, ref propKey, ref propVariant);
            }
            return E_NOINTERFACE;
        }

        /// <summary>
        /// role is passed to the interface as a plain int with no range check here.
        /// </summary>
        public int SetDefaultEndpoint(string pszDeviceName, int role)
        {
            if (_ipolicyConfig != null)
            {
                return _ipolicyConfig.SetDefaultEndpoint(pszDeviceName, role);
            }
            else if (_ipolicyConfigUnknown != null)
            {
                return _ipolicyConfigUnknown.SetDefaultEndpoint(pszDeviceName, role);
            }
            return E_NOINTERFACE;
        }

        /// <summary>
        /// Like the other methods, this returns E_NOINTERFACE with no side effect when neither
        /// interface was obtained at construction.
        /// </summary>
        public int SetEndpointVisibility(string pszDeviceName, bool bVisible)
        {
            if (_ipolicyConfig != null)
            {
                return _ipolicyConfig.SetEndpointVisibility(pszDeviceName, bVisible);
            }
            else if (_ipolicyConfigUnknown != null)
            {
                return _ipolicyConfigUnknown.SetEndpointVisibility(pszDeviceName, bVisible);
            }
            return E_NOINTERFACE;
        }
    }
}
