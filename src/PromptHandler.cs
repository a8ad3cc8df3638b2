/*
 * Blinks a prompt by fading a CanvasGroup's alpha with LeanTween, a set number of times, from a
 * coroutine. Each cycle fades in, holds, fades out and waits. The flag fadeIsActive is checked
 * between waits so that run lose, exit or end can stop the sequence, and those hooks also cancel
 * the tweens and restore the starting alpha.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ObroVik
{
    public class PromptHandler : TTBehaviour
    {
        /// <summary>
        /// Number of fade cycles; zero or less skips straight to the end of the sequence.
        /// </summary>
        public int numFades = 3;
        public float fadeInTime = 0.5f;
        public float fadeOutTime = 0.5f;
        public float blinkOnTime = 0.5f;
        public float blinkOffTime = 0.5f;
        public float alphaAtStart;
        private bool fadeIsActive = false;
        private CanvasGroup cg;

        public Text line2;

        public override void Awake()
        {
            base.Awake();
            // Expects a CanvasGroup on the same object and sets its alpha to alphaAtStart.
            cg = gameObject.GetComponent<CanvasGroup>();
            cg.alpha = alphaAtStart;
        }

        /// <summary>
        /// Cancels any running sequence and tweens first so a restarted sequence does not fight an
        /// earlier fade.
        /// </summary>
        public void StartFadeSequence()
        {
            fadeIsActive = true;
            // Started and stopped by method name, which is the form that lets this string
            // StopCoroutine find the running sequence.
            StopCoroutine("StartFadeSequenceCoro");
            LeanTween.cancel(this.gameObject);
            StartCoroutine("StartFadeSequenceCoro");
        }

        IEnumerator StartFadeSequenceCoro()
        {
            // One cycle lasts fadeInTime + blinkOnTime + fadeOutTime + blinkOffTime; with the
            // defaults that is 2 seconds, so three cycles take 6 seconds.
            for (int remainingFades = numFades; remainingFades > 0; remainingFades--)
            {
                if (!fadeIsActive)
                {
                    yield break;
                }
                LeanTween.alphaCanvas(cg, 1f, fadeInTime);
                yield return new WaitForSeconds(fadeInTime);
                if (!fadeIsActive)
                {
                    yield break;
                }
                yield return new WaitForSeconds(blinkOnTime);
                if (!fadeIsActive)
                {
                    yield break;
                }
                LeanTween.alphaCanvas(cg, 0f, fadeOutTime);
                if (remainingFades > 0)
                {
                    yield return new WaitForSeconds(fadeOutTime);
                }
                yield return new WaitForSeconds(blinkOffTime);
                if (!fadeIsActive)
                {
                    yield break;
                }
            }
            // Clears the flag so later checks see no fade as running.
            fadeIsActive = false;
            yield break;
        }


        public override void OnRunLose()
        {
            fadeIsActive = false;
            LeanTween.cancel(gameObject);
            cg.alpha = alphaAtStart;
        }

        public override void OnRunExit()
        {
            fadeIsActive = false;
            LeanTween.cancel(gameObject);
            cg.alpha = alphaAtStart;
        }

        public override void OnRunEnd()
        {
            fadeIsActive = false;
            LeanTween.cancel(gameObject);
            cg.alpha = alphaAtStart;
        }
    }
}
