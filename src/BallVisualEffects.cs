/*
 * Drives the ball's visual feedback during play. Each frame it stretches the ball image between
 * two scales by vertical speed and, while the ball moves up or down, points the image along the
 * velocity. Hit effects show perfect-bounce particles or a timed thud effect and switch the game
 * speed manager to its attach time scale; jumping switches it back to normal. Run entry, continue
 * and exit show or hide these pieces.
 */
using UnityEngine;
using System;

namespace ObroVik
{
    public class BallVisualEffects : TTBehaviour
    {
        public GameObject imageHolder;
        public GameObject perfectBounceParticles;
        public Rigidbody2D rb;
        public float thudEffectTime = 1;

        private bool isThudEffectActive;
        private DateTime thudEffectExpire;
        public  GameObject thudEffect;
        private float prevBallY;


        public override void Awake()
        {
            base.Awake();
            imageHolder.SetActive(false);
            perfectBounceParticles.SetActive(false);
        }

        void Update()
        {
            if (IsPaused())
                return;

            if (IsPlaying())
            {

                Vector2 minScale = dataHolder.generalData.minVelocityScale;
                Vector2 maxScale = dataHolder.generalData.maxVelocityScale;

                // Maps vertical speed onto the configured range and clamps it to 0..1. For
                // example, min 5, delta 10 and speed 10 give 0.5, half-way between the two scales.
                float percent = (Mathf.Abs(rb.velocity.y) - dataHolder.generalData.velocityMagnitudeRange.min) / dataHolder.generalData.velocityMagnitudeRange.Delta;
                percent = Mathf.Clamp(percent, 0, 1);

                if (BallController2.verticalState == BallController2.BallVerticalState.MoveUp || BallController2.verticalState == BallController2.BallVerticalState.MoveDown)
                {
                    // In flight the lower end becomes unit scale, so at low speed the image keeps
                    // its base size.
                    minScale = Vector2.one;
                    imageHolder.transform.up = rb.velocity.normalized;
                }
                else
                {
                    imageHolder.transform.up = Vector3.up;
                }

                Vector2 scale = Vector2.Lerp(minScale, maxScale, percent);
                imageHolder.transform.localScale = new Vector3(scale.x, scale.y);

                // The timer uses wall-clock DateTime, so it ignores the time scale. While paused,
                // the check is skipped but the clock keeps running.
                if ((isThudEffectActive) && (thudEffectExpire <= DateTime.Now))
                {
                    isThudEffectActive = false;
                    thudEffect.SetActive(false);
                }
            }
        }

        public void OnHitEffects(bool isPerfectJump)
        {
            perfectBounceParticles.SetActive(isPerfectJump);

            if (!isPerfectJump)
            {
                isThudEffectActive = true;
                thudEffect.SetActive(true);
                // A plain hit restarts the timer; a perfect hit leaves a running thud effect to
                // expire on its own.
                thudEffectExpire = System.DateTime.Now.AddSeconds(thudEffectTime);
            }
            gameSpeedManager.SetAttachTimeScale();
        }

        public void OnJumpEffects()
        {
            gameSpeedManager.SetNormalTimeScale();
        }

        public override void OnRunContinue()
        {
            thudEffect.SetActive(false);
            perfectBounceParticles.SetActive(false);
        }

        public override void OnRunEnter()
        {
            imageHolder.SetActive(true);
            thudEffect.SetActive(false);
        }

        public override void OnRunExit()
        {
            imageHolder.SetActive(false);
            thudEffect.SetActive(false);
            perfectBounceParticles.SetActive(false);
        }
    }



}
