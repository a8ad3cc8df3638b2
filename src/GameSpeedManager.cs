/*
 * Sets Unity's global time scale for each phase of a run: normal play, tutorial, attach moments,
 * pause and end. Every change scales Time.fixedDeltaTime by the same factor as Time.timeScale.
 * This keeps the number of physics steps per real second the same. Pause and end save the current
 * values and set time back to normal speed; resume and continue put the saved values back. After
 * the tutorial, a grace speed starts lower and climbs back toward the configured game speed, one
 * step per SetNormalTimeScale call.
 */
using UnityEngine;

namespace ObroVik
{
    public class GameSpeedManager : TTBehaviour
    {


        private TimeEffect timeEffect;

        private float currentTimeScale = 1f;
        private float pausedTimeScale = 1f, pausedFixedDeltaTime = 1f;

        /// <summary>
        /// A value of -1 means not yet captured. The first OnRunEnter records Unity's default
        /// before any scaling so later factors never compound.
        /// </summary>
        private float baseFixedDeltaTime = -1f;

        /// <summary>
        /// This is the current grace speed; TimeScale exposes it rather than the live
        /// Time.timeScale.
        /// </summary>
        private float graceTimeScale;

        public float TimeScale { get { return graceTimeScale; } }

        public override void OnRunEnter()
        {
            graceTimeScale = dataHolder.generalData.gameSpeed;
            if (baseFixedDeltaTime == -1f)
            {
                baseFixedDeltaTime = Time.fixedDeltaTime;
            }
            if (Tutorial.IsActive)
            {
                // Tutorial runs play at half speed, whatever the configured game speed is.
                currentTimeScale = 0.5f;
                Time.timeScale = currentTimeScale;
                Time.fixedDeltaTime = baseFixedDeltaTime * currentTimeScale;
            }
            else
            {
                currentTimeScale = dataHolder.generalData.gameSpeed;
                Time.timeScale = currentTimeScale;
                Time.fixedDeltaTime = baseFixedDeltaTime * currentTimeScale;
            }
        }

        public override void OnRunPause()
        {
            // Saves the scaled values so OnRunResume can bring back exactly the speed that was
            // active, including an attach or grace speed.
            pausedTimeScale = Time.timeScale;
            pausedFixedDeltaTime = Time.fixedDeltaTime;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = baseFixedDeltaTime;
        }
        public override void OnRunResume()
        {

            Time.timeScale = pausedTimeScale;
            Time.fixedDeltaTime = pausedFixedDeltaTime;
        }

        public override void OnRunEnd()
        {
            pausedTimeScale = Time.timeScale;
            pausedFixedDeltaTime = Time.fixedDeltaTime;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = baseFixedDeltaTime;
        }
        public override void OnRunContinue()
        {
            Time.timeScale = pausedTimeScale;
            Time.fixedDeltaTime = pausedFixedDeltaTime;
        }

        public void SetAttachTimeScale() {
            if (Tutorial.IsActive) {
                Time.timeScale = dataHolder.generalData.tutorialAttachGameSpeed;
                Time.fixedDeltaTime = baseFixedDeltaTime * dataHolder.generalData.tutorialAttachGameSpeed;
            }
            else {
                Time.timeScale = dataHolder.generalData.attachGameSpeed;
                Time.fixedDeltaTime = baseFixedDeltaTime * dataHolder.generalData.attachGameSpeed;
            }
        }

        /// <summary>
        /// Each call raises the grace speed by one step, capped at gameSpeed. For example, starting
        /// from 0.6 with a step of 0.1 and a gameSpeed of 1.0, calls give 0.7, 0.8 and so on up to
        /// 1.0.
        /// </summary>
        public void SetNormalTimeScale()
        {
            graceTimeScale += dataHolder.generalData.ftueGraceGameSpeedIncrease;
            if (graceTimeScale > dataHolder.generalData.gameSpeed)
            {
                graceTimeScale = dataHolder.generalData.gameSpeed;
            }
            Time.timeScale = graceTimeScale;
            Time.fixedDeltaTime = baseFixedDeltaTime * graceTimeScale;
        }
        /// <summary>
        /// Starts the grace ramp from ftueGraceGameSpeed; later SetNormalTimeScale calls raise it
        /// from there.
        /// </summary>
        public void SetFirstBounceAfterTutorialTimeScale()
        {
            graceTimeScale = dataHolder.generalData.ftueGraceGameSpeed;
            Time.timeScale = graceTimeScale;
            Time.fixedDeltaTime = baseFixedDeltaTime * graceTimeScale;
        }
    }
}
