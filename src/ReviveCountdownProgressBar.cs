using UnityEngine;
using UnityEngine.UI;

namespace ObroVik
{
    /// <summary>
    /// Counts down reviveCounterSeconds of real time on the revive HUD and tells the HUD manager
    /// when it runs out.
    /// </summary>
    public class ReviveCountdownProgressBar : TTBehaviour
    {
        public Text counterText;
        public Image progressImage;

        private bool isCounting;
        private float endTime;

        /// <summary>
        /// Unscaled time, so the count is not slowed by the game speed.
        /// </summary>
        public void StartCount()
        {
            endTime = Time.unscaledTime + dataHolder.generalData.reviveCounterSeconds;
            isCounting = true;
            ShowTimeLeft(dataHolder.generalData.reviveCounterSeconds);
        }

        public void StopCount()
        {
            isCounting = false;
        }

        void Update()
        {
            if (!isCounting)
                return;

            float timeLeft = endTime - Time.unscaledTime;
            if (timeLeft <= 0)
            {
                isCounting = false;
                ShowTimeLeft(0);
                FindObjectOfType<TTHudManager>().ReviveCountExpired();
                return;
            }
            ShowTimeLeft(timeLeft);
        }

        /// <summary>
        /// The text shows whole seconds rounded up, and the image empties as time runs out.
        /// </summary>
        private void ShowTimeLeft(float timeLeft)
        {
            counterText.text = Mathf.CeilToInt(timeLeft).ToString();
            progressImage.fillAmount = timeLeft / dataHolder.generalData.reviveCounterSeconds;
        }

        public override void OnRunContinue()
        {
            StopCount();
        }

        public override void OnRunExit()
        {
            StopCount();
        }
    }
}
