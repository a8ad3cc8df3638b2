/*
 * Accepts splash setup and image requests without acting on them, and once the SDK reports it has
 * started, tells the app lifecycle manager that the splash is done.
 */
namespace TabTale.Plugins.PSDK

{
    public class UnityEditorPsdkSplash : IPsdkSplash, IPsdkService
    {
        private IPsdkServiceManager _psdkServiceManager;
        public UnityEditorPsdkSplash(IPsdkServiceManager sm)
        {
            _psdkServiceManager = sm;
        }

        public bool SetupSplash()
        {
            return true;
        }

        /// <summary>
        /// Reports success while ignoring the path and minimum display time.
        /// </summary>
        public bool AddSplashImage(string imagePath, long minMillisecondsTime)
        {
            return true;
        }


        public IPsdkSplash GetImplementation()
        {
            return this;
        }

        public void psdkStartedEvent()
        {
            sendSplashIsDoneMessage();
        }

        /// <summary>
        /// The lifecycle implementation is cast with as, so any other implementation type gives
        /// null and no splash-done notice is sent.
        /// </summary>
        private void sendSplashIsDoneMessage()
        {
            ((_psdkServiceManager.GetAppLifecycleManager().GetImplementation()) as UnityEditorPsdkAppLifeCycleManager)?.SplashIsDone();
        }

    }

}
