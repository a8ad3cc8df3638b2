using UnityEngine;

namespace ObroVik
{
    /// <summary>
    /// fixedDeltaTime is always scaled with timeScale, so physics steps per real second stay the
    /// same. With base 0.02 and scale 0.5 the step is 0.01, still 50 per second.
    /// </summary>
    public class GameSpeedManager : TTBehaviour
    {


        private TimeEffect timeEffect;

        private float currentTimeScale = 1f;
        private float pausedTimeScale = 1f, pausedFixedTimeScale = 1f;

        /// <summary>
        /// The -1 sentinel makes the unscaled step be captured only once, on the first run entry.
        /// </summary>
        private float baseFixedTimeScale = -1f;

        private float graceTimeScale;

        public float TimeScale { get { return graceTimeScale; } }

        public override void OnRunEnter()
        {
            graceTimeScale = dataHolder.generalData.gameSpeed;
            if (baseFixedTimeScale == -1f)
            {
                baseFixedTimeScale = Time.fixedDeltaTime;
            }
            // The tutorial always starts at half speed, whatever gameSpeed is set to.
            if (Tutorial.IsActive)
            {
                currentTimeScale = 0.5f;
                Time.timeScale = currentTimeScale;
                Time.fixedDeltaTime = baseFixedTimeScale * currentTimeScale;
            }
            else
            {
                currentTimeScale = dataHolder.generalData.gameSpeed;
                Time.timeScale = currentTimeScale;
                Time.fixedDeltaTime = baseFixedTimeScale * currentTimeScale;
            }
        }

        /// <summary>
        /// Pause and end share the saved values, so resume and continue both restore whichever was
        /// saved last.
        /// </summary>
        public override void OnRunPause()
        {
            pausedTimeScale = Time.timeScale;
            pausedFixedTimeScale = Time.fixedDeltaTime;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = baseFixedTimeScale;
        }
        public override void OnRunResume()
        {

            Time.timeScale = pausedTimeScale;
            Time.fixedDeltaTime = pausedFixedTimeScale;
        }

        public override void OnRunEnd()
        {
            pausedTimeScale = Time.timeScale;
            pausedFixedTimeScale = Time.fixedDeltaTime;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = baseFixedTimeScale;
        }
        public override void OnRunContinue()
        {
            Time.timeScale = pausedTimeScale;
            Time.fixedDeltaTime = pausedFixedTimeScale;
        }

        /// <summary>
        /// Leaves graceTimeScale unchanged, so TimeScale still reports the grace speed while
        /// attached.
        /// </summary>
        public void SetAttachTimeScale() {
            if (Tutorial.IsActive) {
                Time.timeScale = dataHolder.generalData.tutorialAttachGameSpeed;
                Time.fixedDeltaTime = baseFixedTimeScale * dataHolder.generalData.tutorialAttachGameSpeed;
            }
            else {
                Time.timeScale = dataHolder.generalData.attachGameSpeed;
                Time.fixedDeltaTime = baseFixedTimeScale * dataHolder.generalData.attachGameSpeed;
            }
        }

        /// <summary>
        /// Each call raises the grace speed by one step, capped at gameSpeed. From 0.6 with steps
        /// of 0.1 and a cap of 1, repeated calls give 0.7, 0.8 and so on up to 1.
        /// </summary>
        public void SetNormalTimeScale()
        {
            graceTimeScale += dataHolder.generalData.ftueGraceGameSpeedIncrease;
            if (graceTimeScale > dataHolder.generalData.gameSpeed)
            {
                graceTimeScale = dataHolder.generalData.gameSpeed;
            }
            Time.timeScale = graceTimeScale;
            Time.fixedDeltaTime = baseFixedTimeScale * graceTimeScale;
        }
        public void SetFirstBounceAfterTutorialTimeScale()
        {
            graceTimeScale = dataHolder.generalData.ftueGraceGameSpeed;
            Time.timeScale = graceTimeScale;
            Time.fixedDeltaTime = baseFixedTimeScale * graceTimeScale;
        }
    }
}
