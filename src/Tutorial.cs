using UnityEngine;

namespace ObroVik
{
    /// <summary>
    /// The first run, or a run replayed from How to play, is the tutorial: each round the player
    /// moves the platform until the trajectory turns green, then the platform stops under the
    /// landing by itself. After tutorialBounceRounds rounds the run goes on as a normal run.
    /// </summary>
    public class Tutorial : TTBehaviour
    {
        public GameObject hint;

        /// <summary>
        /// Set by the trajectory to the predicted landing x.
        /// </summary>
        public float decelerateStopX;

        private bool roundDone;
        private bool stopIgnoreTouch;
        private int rounds;
        private int step;

        /// <summary>
        /// Read from the flow's tutorial state, so it holds before the Enter event is sent and
        /// turns false once the tutorial is completed.
        /// </summary>
        public static bool IsActive
        {
            get { return gameFlow && gameFlow.Tutorial_State != TTGameFlow.TutorialState.After; }
        }

        public bool IsTutorialIgnoreTouch()
        {
            return roundDone;
        }

        public bool IsTutorialDecelerate()
        {
            return roundDone;
        }

        /// <summary>
        /// True once after touches count again, so a finger that is still held takes effect.
        /// </summary>
        public bool IsTutorialStopIgnoreTouch()
        {
            bool value = stopIgnoreTouch;
            stopIgnoreTouch = false;
            return value;
        }

        /// <summary>
        /// Called every step while the trajectory is green; only the first call in flight counts
        /// the round.
        /// </summary>
        public void PlatformInPosition()
        {
            if (roundDone || BallController2.verticalState == BallController2.BallVerticalState.OnPlatform)
                return;
            roundDone = true;
            hint.SetActive(false);
            rounds++;
            LogStep("Round" + rounds);
        }

        /// <summary>
        /// Called by the ball at each launch: touches count again, and after the last round the
        /// tutorial is completed.
        /// </summary>
        public void BallLaunched()
        {
            if (roundDone)
            {
                roundDone = false;
                stopIgnoreTouch = true;
                ShowHint();
            }

            if (IsActive && rounds >= dataHolder.generalData.tutorialBounceRounds)
            {
                TTPlayerPrefs.SetBool("TutorialCompleted", true);
                gameFlow.Tutorial_State = TTGameFlow.TutorialState.After;
                gameFlow.RunState = TTGameFlow.IngameState.Normal;
                gameSpeedManager.SetFirstBounceAfterTutorialTimeScale();
                hint.SetActive(false);
                LogStep("Completed");
            }
        }

        public void TouchStarted()
        {
            hint.SetActive(false);
        }

        public void TouchStopped()
        {
            if (IsPlaying())
                ShowHint();
        }

        /// <summary>
        /// The hint shows while the tutorial waits for the finger: until the round is done.
        /// </summary>
        private void ShowHint()
        {
            hint.SetActive(IsActive && !roundDone);
        }

        private void LogStep(string stepName)
        {
            step++;
            PSDKWrapper.Instance.LogDDNATutorialStep(step, stepName);
        }

        private void ResetRound()
        {
            roundDone = false;
            stopIgnoreTouch = false;
            hint.SetActive(false);
        }

        public override void OnRunEnter()
        {
            ResetRound();
            rounds = 0;
            step = 0;
            if (IsActive)
            {
                LogStep("Started");
            }
            ShowHint();
        }

        public override void OnRunLose()
        {
            hint.SetActive(false);
        }

        public override void OnRunContinue()
        {
            ResetRound();
            ShowHint();
        }

        public override void OnRunExit()
        {
            ResetRound();
        }
    }
}
