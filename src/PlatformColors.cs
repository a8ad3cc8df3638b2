/*
 * Colors the platform's five sprite parts, which are the center, two margin strokes and two sides,
 * using the normal or the combo palette according to comboModeManager.IsComboOn at each change. A
 * hit first tints the sides through step1 and arms a timed effect, then step2 recolors the center
 * and strokes. SetColors_Update is called each fixed step by the platform controller, and once the
 * effect's expiry has passed it puts the side color back. Run enter and exit return every part to
 * the normal palette and drop any pending side effect.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ObroVik
{
    public class PlatformColors : MonoBehaviour
    {
        public ComboModeManager comboModeManager;
        public Color normalCenterColor;
        public Color normalMarginsColor;
        public Color normalSideColor;
        public Color breakSideColor;
        public Color perfectSideColor;

        public Color comboCenterColor;
        public Color comboMarginsColor;
        public Color comboSideColor;
        public Color comboBreakSideColor;
        public Color comboPerfectSideColor;

        public SpriteRenderer centerSR;
        public SpriteRenderer leftStrokeSR;
        public SpriteRenderer rightStrokeSR;
        public SpriteRenderer leftSideSR;
        public SpriteRenderer rightSideSR;

        /// <summary>
        /// Set by step1 and cleared by SetColors_Update or the run hooks; while it is true,
        /// sideColorEffectExpire holds the moment the sides revert.
        /// </summary>
        private bool isSideColorEffectActive = false;
        /// <summary>
        /// Uses wall-clock time from DateTime.Now, not game time, but the expiry is only checked
        /// when SetColors_Update is called.
        /// </summary>
        private DateTime sideColorEffectExpire = new DateTime();

        /// <summary>
        /// Seconds that the break and perfect tints stay on the sides before SetColors_Update
        /// reverts them.
        /// </summary>
        public float breakSideColorTime = 1.0f;
        public float perfectSideColorTime = 1.0f;
        

        private float currentPlatformSideWidth = 0;
        private DateTime timeToStartSideShrink = new DateTime();
        private bool sideShrinkStarted = false;
        private LTDescr shrinkTween;

        
        public void SetColors_Update()
        {
            // Reverts both sides even when a break tinted only one. It uses the combo state at
            // revert time, which may differ from the state at the hit.
            if (isSideColorEffectActive && sideColorEffectExpire <= DateTime.Now)
            {
                isSideColorEffectActive = false;
                leftSideSR.color = !comboModeManager.IsComboOn ? normalSideColor : comboSideColor;
                rightSideSR.color = !comboModeManager.IsComboOn ? normalSideColor : comboSideColor;
            }
        }

        /// <summary>
        /// hitRatio is the contact offset measured in half-center-widths, and anything within [-1,
        /// 1] is a perfect hit. For example, 0.4 tints both sides perfect, 1.6 tints only the right
        /// side with the break color, and -1.6 tints only the left. A new hit before expiry
        /// replaces the expiry time instead of adding to it.
        /// </summary>
        public void SetColors_BallHitPlatform_step1(float hitRatio)
        {
            if (Mathf.Abs(hitRatio) <= 1f)
            {
                //perfect
                sideColorEffectExpire = DateTime.Now.AddSeconds(perfectSideColorTime);

                rightSideSR.color = !comboModeManager.IsComboOn ? perfectSideColor : comboPerfectSideColor;
                leftSideSR.color = !comboModeManager.IsComboOn ? perfectSideColor : comboPerfectSideColor;
            }
            else
            {

                // Positive ratios lie right of center and negative ones left, the same split
                // PlatformSides uses to choose which piece breaks off.
                if (hitRatio > 0)
                {
                    rightSideSR.color = !comboModeManager.IsComboOn ? breakSideColor : comboBreakSideColor;
                }
                else
                {
                    leftSideSR.color = !comboModeManager.IsComboOn ? breakSideColor : comboBreakSideColor;
                }

                sideColorEffectExpire = DateTime.Now.AddSeconds(breakSideColorTime);
            }
            // Armed in both branches so that SetColors_Update reverts the tint later.
            isSideColorEffectActive = true;
        }

        /// <summary>
        /// Runs after ComboModeManager.SetCombo in the hit sequence, so the center and strokes show
        /// the combo state this hit produced.
        /// </summary>
        public void SetColors_BallHitPlatform_step2()
        {
            if (comboModeManager.IsComboOn)
            {
                centerSR.color = comboCenterColor;
                leftStrokeSR.color = comboMarginsColor;
                rightStrokeSR.color = comboMarginsColor;
            }
            else
            {
                centerSR.color = normalCenterColor;
                leftStrokeSR.color = normalMarginsColor;
                rightStrokeSR.color = normalMarginsColor;
            }


        }

        /// <summary>
        /// Resets to the normal palette whatever the combo state is, and cancels any pending side
        /// revert.
        /// </summary>
        public void SetColors_OnRunEnter()
        {
            isSideColorEffectActive = false;
            leftSideSR.color = normalSideColor;
            rightSideSR.color = normalSideColor;
            centerSR.color = normalCenterColor;
            leftStrokeSR.color = normalMarginsColor;
            rightStrokeSR.color = normalMarginsColor;
        }

        /// <summary>
        /// Same reset as on run enter, so the platform shows normal colors between runs.
        /// </summary>
        public void SetColors_OnRunExit()
        {
            isSideColorEffectActive = false;
            leftSideSR.color = normalSideColor;
            rightSideSR.color = normalSideColor;
            centerSR.color = normalCenterColor;
            leftStrokeSR.color = normalMarginsColor;
            rightStrokeSR.color = normalMarginsColor;
        }
    }
}
