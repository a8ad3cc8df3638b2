/*
 * Drives the player's platform. Touch input moves a horizontal state machine through static,
 * accelerating, full speed and decelerating, and FixedUpdate turns a 0-to-1 base speed ratio into
 * tilt and rightward movement. A ball hit reported through BallHitPlatform records where the ball
 * landed relative to the center, counts bounce statistics, and updates combo and colors. It also
 * starts a vertical state sequence that waits for the bouncing body to rise back to rest, then
 * detaches the ball and lets PlatformSides break or heal its sides. Both state fields are static,
 * so every instance shares them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObroVik
{
    public class PlatformController2 : TTBehaviour
    {
        /// <summary>
        /// Static and shared by every instance. OnRunExit resets both states, while OnRunLose
        /// resets only the horizontal one.
        /// </summary>
        public static PlatformVerticalState verticalState;
        public static PlatformHorizontalState horizontalState;

        public enum PlatformHorizontalState { Static, Accelerate, MaxSpeed, Decelerate, TutorialPause};
        public enum PlatformVerticalState { NoBall, HasBallMoveDown, HasBallMoveUp, ReadyToReleaseBall }
        /// <summary>
        /// True only while the platform is gaining or holding speed; a platform that is
        /// decelerating still moves but reports false.
        /// </summary>
        public static bool IsMoving
        {
            get
            {
                return horizontalState == PlatformHorizontalState.Accelerate || horizontalState == PlatformHorizontalState.MaxSpeed;
            }
        }

        public BallController2 ball;
        private bool mouseDown;
        public float moveSpeed;
        /// <summary>
        /// Speed factor taken from speedCurve at baseSpeedRatio each fixed step; moveSpeed is this
        /// factor times the max speed.
        /// </summary>
        public float speedRatio;
        public GameObject effects;
        public GameObject platformRB;
        public ScoreLineManager scoreLineManager;
        public PlatformColors platformColors;
        public AnimationCurve speedCurve;
        /// <summary>
        /// Linear ramp between 0 (static) and 1 (max speed), stepped in FixedUpdate and fed both to
        /// speedCurve and to the tilt angle.
        /// </summary>
        public float baseSpeedRatio;
        private float speedIncreaseStep;
        private float speedDecreaseStep;

        public PlatformSides platformSides;

        private Vector3 defaultPlatformPosition;
        public ComboModeManager comboModeManager;
        public Tutorial tutorial;

        public Text horizontalStateText;
        public Text verticalStateText;

        /// <summary>
        /// Copied once from PlatformSides.centerWidth in Start, so later changes there are not seen
        /// here; it is the unit for the hit ratio.
        /// </summary>
        private float centerWidth = 2;
        /// <summary>
        /// Local y of the platform body at the previous fixed step, compared to detect when the
        /// body starts rising after a hit.
        /// </summary>
        private float platformPrevLocalY;
        /// <summary>
        /// Count of consecutive perfect bounces outside the tutorial. A side hit clears it, as do
        /// run enter, exit and lose.
        /// </summary>
        private int perfectBounceCount = 0;
        private float lastHitRatio;
        /// <summary>
        /// Set on run exit so that the next non-playing FixedUpdate puts the platform back at its
        /// start pose, once.
        /// </summary>
        private bool setPositionAfterExit = false;

        public override void Awake()
        {
            base.Awake();
            // Subscribed in Awake and removed in OnDestroy, so the static InputListener events
            // stop calling this object once it is destroyed.
            InputListener.TouchScreen += InputListener_TouchScreen;
            InputListener.ReleaseScreen += InputListener_ReleaseScreen;
            InputListener.HoldScreen += InputListener_HoldScreen;

        }

        public void Start()
        {
            defaultPlatformPosition = transform.position;
            centerWidth = platformSides.centerWidth;
        }

        private void OnDestroy()
        {
            InputListener.TouchScreen -= InputListener_TouchScreen;
            InputListener.ReleaseScreen -= InputListener_ReleaseScreen;
            InputListener.HoldScreen -= InputListener_HoldScreen;
            base.OnDestroy();
        }

        private void InputListener_TouchScreen(Vector3 touchPosition)
        {
            Debug.LogFormat("InputListener_TouchScreen,isPlayeing:{0},isTutor:{1},state:{2}", IsPlaying(), tutorial.IsTutorialIgnoreTouch(), gameFlow.State);
            // A touch counts only during play and when the tutorial is not ignoring touches. A
            // touch while already accelerating or at max speed leaves the state unchanged.
            if (IsPlaying() && !tutorial.IsTutorialIgnoreTouch())
            {
                mouseDown = true;
                if (horizontalState == PlatformHorizontalState.Static || horizontalState == PlatformHorizontalState.Decelerate)
                {
                    horizontalState = PlatformController2.PlatformHorizontalState.Accelerate;
                }
                tutorial.TouchStarted();
                
            }
        }

        private void InputListener_HoldScreen(Vector3 touchPosition)
        {
            
                // A hold can start acceleration when the tutorial stops ignoring touches in the
                // middle of a press. It acts as a release if the tutorial starts ignoring touches
                // while the press is down.
                if (tutorial.IsTutorialStopIgnoreTouch())
                {
                mouseDown = true;
                if (horizontalState == PlatformHorizontalState.Static || horizontalState == PlatformHorizontalState.Decelerate)
                {
                    horizontalState = PlatformController2.PlatformHorizontalState.Accelerate;
                }
                tutorial.TouchStarted();
            }

            if (mouseDown && tutorial.IsTutorialIgnoreTouch())
            {
                InputListener_ReleaseScreen(touchPosition);
            }
        }

        private void InputListener_ReleaseScreen(Vector3 touchPosition)
        {
            // Calls tutorial.TouchStopped for every release, even one that did not start movement;
            // a Static platform stays Static.
            mouseDown = false;
            if (horizontalState == PlatformHorizontalState.Accelerate || horizontalState == PlatformHorizontalState.MaxSpeed)
            {
                horizontalState = PlatformController2.PlatformHorizontalState.Decelerate;
            }
            tutorial.TouchStopped();
        }

        private void FixedUpdate()         
        {
            // Outside play, the only work done is the pending post-exit reset, and all movement is
            // skipped.
            if (!IsPlaying())
            {
                if (setPositionAfterExit)
                {
                    transform.position = defaultPlatformPosition;
                    transform.rotation = Quaternion.Euler(Vector3.zero);
                    setPositionAfterExit = false;
                }
                return;
            }

            // Movement runs only in the Normal and Tutorial in-game states; other run states
            // freeze speed and position.
            if (gameFlow.RunState != TTGameFlow.IngameState.Normal && gameFlow.RunState != TTGameFlow.IngameState.Tutorial) return;

            // Each step is a fraction of the full ramp. For example, with a 0.02 s step and a 0.5
            // s time to max speed, baseSpeedRatio rises by 0.04 per step and reaches 1 after 25
            // steps.
            speedIncreaseStep = Time.fixedDeltaTime / dataHolder.generalData.platformTimeToMaxSpeed;
            speedDecreaseStep = Time.fixedDeltaTime / dataHolder.generalData.platformTimeToMinSpeed;

            if (horizontalState == PlatformHorizontalState.Accelerate)
            {
                baseSpeedRatio += speedIncreaseStep;
                if (baseSpeedRatio >= 1)
                {
                    baseSpeedRatio = 1;
                    horizontalState = PlatformHorizontalState.MaxSpeed;
                }
            }
            else if (horizontalState == PlatformHorizontalState.Decelerate)
            {
                baseSpeedRatio -= speedDecreaseStep;

                // During the tutorial's decelerate phase, reaching decelerateStopX stops the
                // platform at once instead of letting it coast.
                if (tutorial.IsTutorialDecelerate() && transform.position.x >= tutorial.decelerateStopX)
                {
                    baseSpeedRatio = 0;
                }

                if (baseSpeedRatio <= 0)
                {
                    baseSpeedRatio = 0;
                    horizontalState = PlatformHorizontalState.Static;
                }              
            }

            // Vertical sequence after a hit: wait while the body moves down, switch once its y
            // rises above the previous step's, snap to rest once y reaches -0.01 or higher, then
            // release the ball on the following step.
            if (verticalState == PlatformVerticalState.HasBallMoveDown)
            {
                if (platformRB.transform.localPosition.y > platformPrevLocalY)
                {
                    verticalState = PlatformVerticalState.HasBallMoveUp;
                }
            }
            else if (verticalState == PlatformVerticalState.HasBallMoveUp)
            {
                if (platformRB.transform.localPosition.y >= -0.01f)
                {
                    // Snapping to zero removes any leftover offset, so the next hit starts from
                    // the rest position.
                    platformRB.transform.localPosition = Vector3.zero;
                    verticalState = PlatformVerticalState.ReadyToReleaseBall;
                }
            }

            else if (verticalState == PlatformVerticalState.ReadyToReleaseBall)
            {
                verticalState = PlatformVerticalState.NoBall;

                // The ball is detached and the sides break or heal only here, after the rebound,
                // using the ratio and streak stored by BallHitPlatform.
                ball.DetachFromPlatform();
                platformSides.BallHitPlatform(lastHitRatio, perfectBounceCount);
            }
            // The curve shapes speed, but the tilt stays linear in baseSpeedRatio; for example, a
            // ratio of 0.5 tilts the platform by half of platformMaxAngle.
            speedRatio = speedCurve.Evaluate(baseSpeedRatio);

            transform.rotation = Quaternion.Euler(new Vector3(0, 0, baseSpeedRatio * dataHolder.generalData.platformMaxAngle));

            float maxSpeed = Tutorial.IsActive ? dataHolder.generalData.platformTutorialMaxSpeed : dataHolder.generalData.platformMaxSpeed;
            this.moveSpeed = speedRatio * maxSpeed;

            // When deceleration is turned off in the data, a release stops movement at once, while
            // the ratio and tilt still ramp down.
            if (horizontalState == PlatformHorizontalState.Decelerate && !dataHolder.generalData.platformDecelerates)
            {
                this.moveSpeed = 0;
            }

            {
                transform.position += Vector3.right * moveSpeed * Time.fixedDeltaTime;
            }

            // Called each playing fixed step so that timed side colors revert.
            platformColors.SetColors_Update();

            // Recorded last, so the next step compares against this step's final body height.
            platformPrevLocalY = platformRB.transform.localPosition.y;
        }

        

        /// <summary>
        /// Returns the mean x of the contact points; an empty array gives 0 divided by 0, which is
        /// NaN.
        /// </summary>
        private float CalcAverageContactPoint(ContactPoint2D[] contacts)
        {
            float avgX = 0;

            for (int i = 0; i < contacts.Length; i++)
            {
                avgX += contacts[i].point.x;
            }

            return avgX / contacts.Length;
        }

        /// <summary>
        /// Returns the hit ratio, which is the average contact x minus the platform x, divided by
        /// half the center width. For example, a center width of 2, the platform at x 5 and
        /// contacts averaging 6.5 give (6.5 - 5) / 1 = 1.5, a right side hit. A contact at 5.8
        /// gives 0.8, a perfect hit.
        /// </summary>
        public float BallHitPlatform(ContactPoint2D[] contacts)
        {
            float avgX = CalcAverageContactPoint(contacts);

            verticalState = PlatformVerticalState.HasBallMoveDown;
            platformPrevLocalY = platformRB.transform.localPosition.y;
            lastHitRatio = (avgX - transform.position.x) / (centerWidth * 0.5f);
            if (dataHolder.generalData.godMode)
            {
                // God mode halves the ratio, and further down it also makes every bounce perfect.
                lastHitRatio = lastHitRatio * 0.5f;
            }

            bool isPerfectBounce = dataHolder.generalData.godMode || Mathf.Abs(lastHitRatio) <= 1;

            if (!Tutorial.IsActive)
            {
                statisticsManager.CountStat("Bounces", 1);
            }

            // BouncesAfterTutorial is counted only once the run's Bounces value is above 1.
            if (gameFlow.Tutorial_State == TTGameFlow.TutorialState.After && GetStatValueInRun("Bounces") > 1)
            {
                statisticsManager.CountStat("BouncesAfterTutorial",1);
            }



            // Tutorial bounces change neither the perfect streak nor the stats, sounds or effects;
            // only side hits outside the tutorial reset the streak.
            if (isPerfectBounce && !Tutorial.IsActive)
            {
                
                perfectBounceCount += 1;
                statisticsManager.CountStat("PerfectBounces", 1);
                if (dataHolder.generalData.godMode) statisticsManager.CountStat("PerfectBounces", 499);

                PlaySound(SoundId.hit_perfect);
                // Switching off and then on re-enables the effects object on every perfect hit,
                // even when it is already active.
                effects.SetActive(false);
                effects.SetActive(true);

            }
            else if (!isPerfectBounce && !Tutorial.IsActive)
            {
                statisticsManager.CountStat("SideBounces", 1);

                statisticsManager.ReportResetEventInRow("PerfectBounces", 0);
                perfectBounceCount = 0;
                PlaySound(SoundId.platform_break);
                PlaySound(SoundId.hit_sides);
            }

            if (dataHolder.generalData.godMode)
            {
                
                // God mode passes 0, so the sides always get the perfect tint.
                platformColors.SetColors_BallHitPlatform_step1(0);
            }
            else
            {
                platformColors.SetColors_BallHitPlatform_step1(lastHitRatio);
            }

           

            // The combo is updated before step2 so the center and strokes follow the new combo
            // state, whereas step1 tinted the sides with the state from before this hit.
            comboModeManager.SetCombo(perfectBounceCount, isPerfectBounce);
            platformColors.SetColors_BallHitPlatform_step2();
            scoreLineManager.TurnLinesOff();

            return lastHitRatio;
        }

        /// <summary>
        /// Resets speed, streak, colors, pose and body offset for a new run. The horizontal and
        /// vertical states keep whatever values earlier hooks left.
        /// </summary>
        public override void OnRunEnter()
        {
            mouseDown = false;
            baseSpeedRatio = 0;
            perfectBounceCount = 0;
            platformColors.SetColors_OnRunEnter();
            transform.position = defaultPlatformPosition;
            transform.rotation = Quaternion.Euler(Vector3.zero);
            moveSpeed = 0;
            platformRB.transform.localPosition = Vector3.zero;
        }

        public override void OnRunExit()
        {
            // Position is set here, while rotation is restored by FixedUpdate through this flag on
            // the next non-playing step.
            setPositionAfterExit = true;
            moveSpeed = 0;
            transform.position = defaultPlatformPosition;
            perfectBounceCount = 0;
            platformColors.SetColors_OnRunExit();
            horizontalState = PlatformHorizontalState.Static;
            verticalState = PlatformVerticalState.NoBall;
            platformPrevLocalY = 0;
        }

        public override void OnRunEnd()
        {
            // Stops motion without changing the horizontal or vertical state.
            moveSpeed = 0;
            baseSpeedRatio = 0;
        }

        public override void OnRunLose()
        {
            moveSpeed = 0;
            baseSpeedRatio = 0;
            perfectBounceCount = 0;
            horizontalState = PlatformHorizontalState.Static;
        }

        public override void OnRunContinue()
        {
            // Levels the platform and clears the held touch; baseSpeedRatio and both states are
            // left as they are.
            transform.rotation = Quaternion.Euler(Vector3.zero);
            mouseDown = false;
            moveSpeed = 0;
        }

        public override void OnRunPause()
        {
           
        }

        public override void OnRunResume()
        {
            
        }
    }
}
