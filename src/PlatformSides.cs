/*
 * Builds and maintains the platform's shape: a center body plus left and right side bodies placed
 * at its edges, whose x scales are their widths. A side hit breaks a fixed-size piece off the
 * struck side and spawns a falling piece there. Streaks of perfect bounces grow both sides back,
 * up to the starting width. After a delay, a LeanTween lowers a cap that trims any side wider than
 * it. God mode doubles the center and side widths, and run hooks rebuild the shape and pause,
 * resume or cancel the shrink tween.
 */
using System;
using UnityEngine;

namespace ObroVik
{
    public class PlatformSides : TTBehaviour
    {
        public GameObject platformRB;

        public GameObject centerBody;
        public GameObject leftBody;
        public GameObject rightBody;
        /// <summary>
        /// Overwritten by SetUpPlatformSize from the data and doubled in god mode;
        /// PlatformController2 reads it in Start.
        /// </summary>
        public float centerWidth = 2;
        /// <summary>
        /// Width each side gets on every rebuild, and the upper limit for healing.
        /// </summary>
        public float startSideWidth = 2;
        public float leftSideWidth = 2;
        public float rightSideWidth = 2;
        public float dropOffSize = 0.4f;

        /// <summary>
        /// Current shrink cap. It is set to the data maximum on start and on run enter and exit,
        /// and lowered by the tween through ShrinkSide.
        /// </summary>
        private float currentPlatformSideWidth = 0;
        /// <summary>
        /// Seconds of Normal-state play left before the shrink starts; it counts down only when
        /// Update gets past its early return.
        /// </summary>
        private float timeToStartSideShrink = 0;
        private bool sideShrinkStarted = false;
        private LTDescr shrinkTween;
        public GameObject leftSideFallingPiecePrefab;
        public GameObject rightSideFallingPiecePrefab;

        public void Start()
        {
            this.currentPlatformSideWidth = dataHolder.generalData.platformSideWidth.max;
            SetUpPlatformSize();
        }

        private void Update()
        {
            if (!IsPlaying() || gameFlow.RunState != TTGameFlow.IngameState.Normal) return;

            // Starts one tween per run after the delay of play time, easing the width cap from max
            // to min over shrinkDurationSeconds.
            if (!sideShrinkStarted && (timeToStartSideShrink -= Time.deltaTime) <= 0)
            {
                sideShrinkStarted = true;
                shrinkTween = LeanTween.value(gameObject, ShrinkSide, dataHolder.generalData.platformSideWidth.max, dataHolder.generalData.platformSideWidth.min, dataHolder.generalData.shrinkDurationSeconds).setOnComplete(ShrinkSideEnded);
            }

            

            // The cap only lowers a side that is wider than the cap; it never widens one. God mode
            // doubles the cap as it doubles the sides.
            if (dataHolder.generalData.useSidesShrink)
            {
                float sideCap = dataHolder.generalData.godMode ? currentPlatformSideWidth * 2 : currentPlatformSideWidth;
                // For example, with a cap of 1.5, a side of 2 drops to 1.5, while a side already
                // broken down to 1 stays at 1.
                if (leftSideWidth > sideCap)
                {
                    leftBody.transform.localScale = new Vector3(sideCap, 1, 1);
                    leftSideWidth = sideCap;
                }

                if (rightSideWidth > sideCap)
                {
                    rightBody.transform.localScale = new Vector3(sideCap, 1, 1);
                    rightSideWidth = sideCap;
                }
            }
       
        }

        private void ShrinkSide(float value)
        {
            // Only stores the cap; Update applies it to the bodies on later frames.
            currentPlatformSideWidth = value;
        }

        private void ShrinkSideEnded()
        {

            // Runs once the tween has reached its end value, so the cap stays at the data minimum.
            if (shrinkTween != null) LeanTween.cancel(shrinkTween.id);
        }


        /// <summary>
        /// Negative ratios break the left side and all others the right. The width drops by
        /// dropOffSize, but not below 0, and the piece sits just outside the new edge. For example,
        /// a left side of 2 with a 0.4 piece and the body at x -1 becomes 1.6, and the piece is
        /// centered at -1 - 1.6 - 0.2 = -2.8.
        /// </summary>
        public void BreakoffSidePiece(float hitRatio)
        {
            GameObject prefab = hitRatio < 0 ? leftSideFallingPiecePrefab : rightSideFallingPiecePrefab;
            Vector3 euler = prefab.transform.localEulerAngles;
            // Spawned at world position (1, 1, 1), then parented to the bouncing body; the local
            // position set below replaces that position.
            GameObject go = Instantiate(prefab, Vector3.one, Quaternion.identity);
            go.transform.SetParent(platformRB.transform);
            go.transform.localScale = new Vector3(dropOffSize, 1, 1);
            if (hitRatio < 0)
            {
                leftSideWidth = Mathf.Max(0, leftSideWidth - dropOffSize);
                leftBody.transform.localScale = new Vector3(leftSideWidth, 1, 1);

                go.transform.localPosition = new Vector3(leftBody.transform.localPosition.x - leftSideWidth - (dropOffSize * 0.5f), leftBody.transform.localPosition.y, leftBody.transform.localPosition.z);
            }
            else
            {
                rightSideWidth = Mathf.Max(0, rightSideWidth - dropOffSize);
                rightBody.transform.localScale = new Vector3(rightSideWidth, 1, 1);
                go.transform.localPosition = new Vector3(rightBody.transform.localPosition.x + rightSideWidth + (dropOffSize * 0.5f), rightBody.transform.localPosition.y, rightBody.transform.localPosition.z);
            }

            // Reapplies the prefab's own local rotation after parenting.
            go.transform.localEulerAngles = euler;
        }

        public void BallHitPlatform(float hitRatio, int perfectBounceCount)
        {
            // Only ratios beyond ±1 break a piece, the same threshold the controller uses for a
            // perfect hit.
            if (hitRatio > 1 || hitRatio < -1)
            {
                BreakoffSidePiece(hitRatio);
            }

            

            // Healing applies on each bounce whose streak is at or above the threshold, so a long
            // streak keeps adding sidesHealSize per bounce, up to startSideWidth.
            if (perfectBounceCount >= dataHolder.generalData.perfectBouncesBeforeHeal)
            {
                rightSideWidth += dataHolder.generalData.sidesHealSize;
                leftSideWidth += dataHolder.generalData.sidesHealSize;
                rightSideWidth = Mathf.Min(startSideWidth, rightSideWidth);
                leftSideWidth = Mathf.Min(startSideWidth, leftSideWidth);
                leftBody.transform.localScale = new Vector3(leftSideWidth, 1, 1);
                rightBody.transform.localScale = new Vector3(rightSideWidth, 1, 1);
            }
        }

        public override void OnRunEnter()
        {
            sideShrinkStarted = false;
            // Re-arms the delayed shrink for the new run.
            timeToStartSideShrink = dataHolder.generalData.shrinkDelaySeconds;
            currentPlatformSideWidth = dataHolder.generalData.platformSideWidth.max;
            Debug.Log("OnRunEnter - currentPlatformSideWidth=" + currentPlatformSideWidth);
            SetUpPlatformSize();

            // Height comes from the data, while x and z stay at 1.
            transform.localScale = new Vector3(1f, dataHolder.generalData.platformSizeY, 1f);
            
        }

        /// <summary>
        /// Restores both sides to the full startSideWidth, which also undoes any breaks, and places
        /// them at the center's edges; for example, a center width of 2 puts them at x -1 and 1.
        /// </summary>
        private void SetUpPlatformSize()
        {
            if (dataHolder.generalData.godMode)
            {
                this.startSideWidth = this.currentPlatformSideWidth * 2;
                this.centerWidth = dataHolder.generalData.platformCenterWidth * 2; 
            }
            else
            {
                this.startSideWidth = this.currentPlatformSideWidth;
                this.centerWidth = dataHolder.generalData.platformCenterWidth;
            }

            this.dropOffSize = dataHolder.generalData.sideBreakSize;
            centerBody.transform.localScale = new Vector3(centerWidth, 1, 1);
            this.leftBody.transform.localPosition = new Vector3(-centerWidth * 0.5f, 0, 0);
            leftBody.transform.localScale = new Vector3(startSideWidth, 1, 1);
            leftSideWidth = startSideWidth;
            this.rightBody.transform.localPosition = new Vector3(centerWidth * 0.5f, 0, 0);
            rightBody.transform.localScale = new Vector3(startSideWidth, 1, 1);
            rightSideWidth = startSideWidth;
        }

        public override void OnRunExit()
        {
            currentPlatformSideWidth = dataHolder.generalData.platformSideWidth.max;
            SetUpPlatformSize();

            // Cancelling and clearing the handle lets the next run's Update start a fresh tween.
            if (shrinkTween != null) LeanTween.cancel(shrinkTween.id);
            shrinkTween = null;
        }


        public override void OnRunLose()
        {
            if (shrinkTween != null) LeanTween.pause(shrinkTween.id);
        }

        public override void OnRunContinue()
        {
            // Continuing rebuilds full sides from the current cap and resumes the shrink where
            // losing paused it.
            SetUpPlatformSize();
            transform.rotation = Quaternion.Euler(Vector3.zero);
            if (shrinkTween != null) LeanTween.resume(shrinkTween.id);
        }

        public override void OnRunPause()
        {
            if (shrinkTween != null) LeanTween.pause(shrinkTween.id);
        }

        public override void OnRunResume()
        {
            if (shrinkTween != null) LeanTween.resume(shrinkTween.id);
        }
    }
}
