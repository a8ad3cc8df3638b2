/*
 * Chooses a splash implementation for the running platform when constructed, passing it the
 * service manager's implementation, and forwards each splash call to that object.
 */
using System;
using UnityEngine;
using TabTale.Plugins.PSDK;

namespace TabTale.Plugins.PSDK
{
    public class PsdkSplashService : IPsdkSplash, IPsdkService
    {
        IPsdkSplash _impl;

        public PsdkSplashService(IPsdkServiceManager sm)
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer: _impl = new IphonePsdkSplash(sm.GetImplementation()); break;
                case RuntimePlatform.Android: _impl = new AndroidPsdkSplash(sm.GetImplementation()); break;
                case RuntimePlatform.WindowsEditor: case RuntimePlatform.OSXEditor: _impl = new UnityEditorPsdkSplash(sm.GetImplementation()); break;
                // Any other platform, a standalone player for example, makes construction throw,
                // so no instance exists there.
                default: throw new Exception("Platform not supported for Splash.");
            }
        }

        public bool SetupSplash()
        {
            return _impl.SetupSplash();
        }

        /// <summary>
        /// Hands out the platform object itself, letting callers skip this forwarding layer.
        /// </summary>
        public IPsdkSplash GetImplementation()
        {
            return _impl;
        }

        #region IPsdkSplash implementation

        public void psdkStartedEvent()
        {
            _impl.psdkStartedEvent();
        }

        #endregion
    }
}
