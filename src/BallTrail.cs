/*
 * Switches the ball's trail between a perfect-jump look and a plain look, and controls how long
 * trail points last. A platform hit hides the trail, sets its time to zero, and picks the
 * material, gradient, width curve and next trail time from whether the jump was perfect. Leaving
 * the platform shows the trail again and applies the stored time one frame later through a
 * coroutine. Run entry shows the trail at the perfect time, and run exit hides it.
 */
using UnityEngine;
using System.Collections;

namespace ObroVik
{
    public class BallTrail : TTBehaviour
    {
        public TrailRenderer trailRenderer;
        public AnimationCurve trailTimeCurve;
        public Material whiteMaterial;
        public Material perfectMaterial;
        public Gradient whiteGradient;
        public Gradient perfectGradient;
        public AnimationCurve whiteWidthCurve;
        public AnimationCurve perfectAnimationCurve;

        private float nextTrailTime;
        private float trailTime;

        public override void Awake()
        {
            base.Awake();
            trailRenderer = GetComponent<TrailRenderer>();
            trailRenderer.time = 0;
        }

        public void BallHitPlatform(bool isPerfectJump)
        {
            // A zero time lets existing points expire, so the previous flight is not drawn when
            // the trail is enabled again.
            trailRenderer.time = 0;
            trailRenderer.enabled = false;
            OnHitEffects(isPerfectJump);
        }

        public void BallLeavePlatform()
        {
            // Takes the time chosen by the last OnHitEffects call. Before any hit, nextTrailTime
            // is still 0, so the trail keeps a zero length.
            trailTime = nextTrailTime;
            trailRenderer.enabled = true;
            StartCoroutine(StartTrailTimeTween());
        }

        public void OnHitEffects(bool isPerfectJump)
        {
            if (isPerfectJump)
            {
                trailRenderer.material = perfectMaterial;
                trailRenderer.colorGradient = perfectGradient;
                trailRenderer.widthCurve = perfectAnimationCurve;
                nextTrailTime = dataHolder.generalData.maxPerfectTrailTime;
            }
            else
            {
                trailRenderer.material = whiteMaterial;
                trailRenderer.colorGradient = whiteGradient;
                trailRenderer.widthCurve = whiteWidthCurve;
                nextTrailTime = dataHolder.generalData.maxTrailTime;
            }

        }

        public IEnumerator StartTrailTimeTween()
        {
            // Defers the new time by one frame after the trail has been enabled.
            yield return 0;
            trailRenderer.time = trailTime;
        }

        public override void OnRunEnter()
        {
            trailRenderer.time = dataHolder.generalData.maxPerfectTrailTime;
            trailRenderer.enabled = true;
        }

        public override void OnRunExit()
        {
            trailRenderer.time = 0;
            trailRenderer.enabled = false;
        }
    }
} 
