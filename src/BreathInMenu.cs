/*
 * Pulses an object's scale between two sizes with LeanTween while it is enabled, starting from the
 * breathIn scale and stopping when a run begins.
 */
using UnityEngine;
using System.Collections;

namespace ObroVik
{
    public class BreathInMenu : TTBehaviour
    {
        public Vector3 breathIn = Vector3.one;
        public Vector3 breathOut = Vector3.one;
        public float breathInTime = 0.5f;
        public float breathOutTime = 0.5f;

        private Coroutine breathCoroutine;
        private PSDKWrapper psdk;


        public override void Awake()
        {
            base.Awake();
            transform.localScale = breathIn;
        }   

        public void Start()
        {
        }

        public void OnEnable()
        {
            // Each enable starts a new loop, and OnRunEnter stops the loop whose handle is stored
            // here.
            breathCoroutine = StartCoroutine(BreathCoro());
        }

        public IEnumerator BreathCoro()
        {
            while (true)
            {
                // Each wait matches its tween's duration, so the next tween starts as the previous
                // one ends.
                LeanTween.scale(gameObject, breathOut, breathOutTime);
                yield return new WaitForSeconds(breathOutTime);
                LeanTween.scale(gameObject, breathIn, breathInTime);
                yield return new WaitForSeconds(breathInTime);
            }
        }

        public override void OnRunEnter()
        {
            StopCoroutine(breathCoroutine);
        }
    }
}
