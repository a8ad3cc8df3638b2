/*
 * Exposes four boolean player settings as static properties, each reading and writing
 * TTPlayerPrefs under a key equal to its own name; this class caches nothing, so every get calls
 * TTPlayerPrefs again.
 */
namespace ObroVik
{
    /// <summary>
    /// The player's settings, kept in TTPlayerPrefs. Sound, music and vibration start on.
    /// </summary>
    public static class TTUserSettings
    {
        public static bool MusicOn
        {
            get { return TTPlayerPrefs.GetBool("MusicOn", true); }
            set { TTPlayerPrefs.SetBool("MusicOn", value); }
        }

        public static bool SfxOn
        {
            get { return TTPlayerPrefs.GetBool("SfxOn", true); }
            set { TTPlayerPrefs.SetBool("SfxOn", value); }
        }

        public static bool VibratesOn
        {
            get { return TTPlayerPrefs.GetBool("VibratesOn", true); }
            set { TTPlayerPrefs.SetBool("VibratesOn", value); }
        }

        public static bool PurchasesRestored
        {
            // Unlike the three toggles, an unset key reads as false.
            get { return TTPlayerPrefs.GetBool("PurchasesRestored", false); }
            set { TTPlayerPrefs.SetBool("PurchasesRestored", value); }
        }
    }
}
