/*
 * Drives combo mode. SetCombo compares a bounce count with a threshold from the shared general
 * data, awards score, and switches the score line, floor and spectrum managers into or out of
 * combo mode. Entering from off plays the open animation, combo audio, a bloom flash, an optional
 * vibration and a stat count. Staying on only replays the number animation, and leaving plays
 * close. isComboOn carries this state between calls, and run enter, exit and loss all reset to
 * zero bounces.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace ObroVik
{
    public class ComboModeManager : TTBehaviour
    {
        public GameObject comboGO;
        public Text comboText;
        public ScoreLineManager scoreLineManager;
        public FloorManager floorManager;
        public SpectrumManager spectrumManager;
        public Animator animator;
        public float bloomEffectNormalValue = 1.5f;
        public GameObject rippleEffects;
        public BloomOptimized bloomEffect;
        public float bloomEffectBrightValue;
        public float bloomEffectTransitionTime1 = 0.2f;
        public float bloomEffectTransitionTime2 = 0.2f;
        LTDescr bloomEffectTween;
        /// <summary>
        /// True when the previous SetCombo call was at or above the threshold; it chooses between
        /// the open and number-effect triggers and decides whether close fires.
        /// </summary>
        bool isComboOn;

        public bool IsComboOn
        {
            get { return isComboOn; }
        }
         
        // Use this for initialization
        void Start()
        {
            isComboOn = false;
            // isComboOn is cleared first, so this reset with zero bounces hides the combo visuals
            // without firing the close animation or combo-off audio.
            SetCombo(0, false);
        }
    
        // Update is called once per frame
        void Update()
        {
    
        }

        public override void OnRunEnter()
        {
            SetCombo(0, false);
        }

        public override void OnRunExit()
        {
            SetCombo(0, false);    
        }

        public override void OnRunLose()
        {
            SetCombo(0, false);
        }

        /// <summary>
        /// A count at or above perfectBouncesForCombo turns combo on. For example, with a threshold
        /// of 3 and a factor of 10, a count of 4 gives +40. ignoreBouncIndication defaults to true,
        /// so the spectrum indication only runs when a caller passes false.
        /// </summary>
        public void SetCombo(int bounceCount, bool isPerfect = false, bool ignoreBouncIndication = true)
        {
            if (bounceCount >= dataHolder.generalData.perfectBouncesForCombo)
            {
                var score = bounceCount * dataHolder.generalData.comboScoreFactor;
                GiveScore(score);
                comboText.text = "+" + score;
                scoreLineManager.SetComboMode(true);
                floorManager.SetComboMode(true);
                spectrumManager.SetComboMode(true);

                if (isComboOn)
                {
                    animator.SetTrigger("NumberEffect");
                }
                else 
                {
                    animator.SetTrigger("Open");
                    audioManager.SetComboOn();
                    TurnBloomEffectOn();
                    if(TTUserSettings.VibratesOn){ Handheld.Vibrate(); }
                    statisticsManager.CountStat("CombosStarted");
                }
                isComboOn = true;

                rippleEffects.SetActive(true);
            }
            else
            {
                scoreLineManager.SetComboMode(false);
                floorManager.SetComboMode(false);
                spectrumManager.SetComboMode(false);

                if (isComboOn)
                {
                    // Leaving combo fires the same brightening bloom flash as entering it does.
                    TurnBloomEffectOn();
                    animator.SetTrigger("Close");
                    audioManager.SetComboOff();
                }
                isComboOn = false;

                rippleEffects.SetActive(false);
            }

            if (!ignoreBouncIndication)
            {
                if (isPerfect)
                    spectrumManager.RequirePerfectIndication();
                else
                    spectrumManager.RequireNormalIndication();
            }
        }

        void UpdateBloomEffectValue(float value)
        {
            bloomEffect.threshold = value;
        }

        void TurnBloomEffectOn()
        {
            // Tweens the bloom threshold from the normal to the bright value over the first time.
            // On completion it chains TurnBloomEffectOff, which tweens back over the second time.
            bloomEffectTween = LeanTween.value(gameObject, UpdateBloomEffectValue, bloomEffectNormalValue, bloomEffectBrightValue, bloomEffectTransitionTime1).setOnComplete(TurnBloomEffectOff);
        }

        void TurnBloomEffectOff()
        {
            bloomEffectTween = LeanTween.value(gameObject, UpdateBloomEffectValue, bloomEffectBrightValue, bloomEffectNormalValue, bloomEffectTransitionTime2);
        }
    }
}
