using UnityEngine;

namespace ObroVik
{
    /// <summary>
    /// Drops the ball onto the platform, rests it on the platform body through the bounce dip,
    /// launches it again with a velocity from the general data, and loses the run on a miss.
    /// </summary>
    public class BallController2 : TTBehaviour
    {
        public enum BallVerticalState { OnPlatform, MoveUp, MoveDown }

        /// <summary>
        /// Static, so the visual effects read it without a reference to the ball.
        /// </summary>
        public static BallVerticalState verticalState;

        public BallTrail ballTrail;
        public BallVisualEffects ballVisualEffects;
        public BallTrajectory ballTrajectory;
        public Tutorial tutorial;

        /// <summary>
        /// The body dips this far under the landing and is back after DipSeconds of game time.
        /// </summary>
        private const float DipDepth = 0.4f;
        private const float DipSeconds = 0.3f;
        /// <summary>
        /// As far below the platform as the miss arc of the trajectory reaches.
        /// </summary>
        private const float LoseDepth = 15f;

        private Rigidbody2D rb;
        private Vector3 startPosition;
        private Vector3 startOffset;
        private Vector3 restOffset;
        private float dipTime;
        private float lastVy;
        private bool isPerfectHit;
        private bool hasTrajectory;
        private Vector2 pausedVelocity;
        private float pausedGravityScale;

        public override void Awake()
        {
            base.Awake();
            rb = GetComponent<Rigidbody2D>();
            startPosition = transform.position;
            // The ball waits this far above the platform before each fall.
            startOffset = startPosition - platformController.transform.position;
            Hold();
        }

        void FixedUpdate()
        {
            if (!IsPlaying())
                return;

            Transform body = platformController.platformRB.transform;
            if (verticalState == BallVerticalState.OnPlatform)
            {
                // The platform watches the body go down and come back, then calls
                // DetachFromPlatform.
                if (PlatformController2.verticalState == PlatformController2.PlatformVerticalState.HasBallMoveDown || PlatformController2.verticalState == PlatformController2.PlatformVerticalState.HasBallMoveUp)
                {
                    dipTime += Time.fixedDeltaTime;
                    body.localPosition = new Vector3(0, -DipDepth * Mathf.Sin(Mathf.PI * Mathf.Clamp01(dipTime / DipSeconds)), 0);
                }
                transform.position = body.position + restOffset;
                return;
            }

            verticalState = rb.velocity.y > 0 ? BallVerticalState.MoveUp : BallVerticalState.MoveDown;

            if (hasTrajectory)
            {
                // Progress along x from the launch point to the landing point of the hit arc.
                Vector3[] points = ballTrajectory.GetTrajectory();
                int last = points.Length - 1;
                float ratio = (transform.position.x - points[0].x) / (points[last].x - points[0].x);
                ballTrajectory.EraseTrajectory((int)(Mathf.Clamp01(ratio) * last));
            }

            if (verticalState == BallVerticalState.MoveDown && transform.position.y < body.position.y - LoseDepth)
            {
                // The End event saves the game speed that a continue restores.
                gameFlow.EndRun();
                gameFlow.LoseRun();
            }
        }

        void OnCollisionEnter2D(Collision2D col)
        {
            if (!IsPlaying() || verticalState != BallVerticalState.MoveDown)
                return;

            float hitRatio = platformController.BallHitPlatform(col.contacts);
            isPerfectHit = dataHolder.generalData.godMode || Mathf.Abs(hitRatio) <= 1;

            verticalState = BallVerticalState.OnPlatform;
            Hold();
            dipTime = 0;
            restOffset = transform.position - platformController.platformRB.transform.position;

            ballTrail.BallHitPlatform(isPerfectHit);
            ballVisualEffects.OnHitEffects(isPerfectHit);
        }

        /// <summary>
        /// A perfect hit raises the last vertical speed and a side hit lowers it; the platform's
        /// own speed adds to the horizontal one.
        /// </summary>
        public void DetachFromPlatform()
        {
            var generalData = dataHolder.generalData;
            if (isPerfectHit)
            {
                lastVy = generalData.vyPerfectBounce.Clamp(lastVy + generalData.yVelocityAdd.Random);
            }
            else
            {
                lastVy = generalData.vyNormalBounce.Clamp(lastVy - generalData.yVelocityDec);
            }
            float vx = generalData.xVelocityRange.Random + Mathf.Min(platformController.moveSpeed, generalData.maxPlatformSpeedAddition);

            verticalState = BallVerticalState.MoveUp;
            rb.velocity = new Vector2(vx, lastVy);
            rb.gravityScale = generalData.ballGravityScale;

            ballTrail.BallLeavePlatform();
            ballVisualEffects.OnJumpEffects();
            ballTrajectory.UpdateTrajectory();
            Vector3[] points = ballTrajectory.GetTrajectory();
            hasTrajectory = points != null && points.Length > 1;
            tutorial.BallLaunched();
        }

        /// <summary>
        /// Places the ball above the platform and lets it fall.
        /// </summary>
        private void Fall()
        {
            transform.position = platformController.transform.position + startOffset;
            verticalState = BallVerticalState.MoveDown;
            hasTrajectory = false;
            rb.velocity = dataHolder.generalData.ballStartVelocity;
            rb.gravityScale = dataHolder.generalData.ballGravityScale;
        }

        /// <summary>
        /// No physics moves the ball while it is held.
        /// </summary>
        private void Hold()
        {
            rb.velocity = Vector2.zero;
            rb.gravityScale = 0;
        }

        public override void OnRunEnter()
        {
            lastVy = dataHolder.generalData.vyNormalBounce.min;
            Fall();
        }

        public override void OnRunContinue()
        {
            Fall();
        }

        /// <summary>
        /// The pause keeps time running, so the ball is held until the resume.
        /// </summary>
        public override void OnRunPause()
        {
            pausedVelocity = rb.velocity;
            pausedGravityScale = rb.gravityScale;
            Hold();
        }

        public override void OnRunResume()
        {
            rb.velocity = pausedVelocity;
            rb.gravityScale = pausedGravityScale;
        }

        public override void OnRunExit()
        {
            Hold();
            transform.position = startPosition;
            verticalState = BallVerticalState.OnPlatform;
            hasTrajectory = false;
        }
    }
}
