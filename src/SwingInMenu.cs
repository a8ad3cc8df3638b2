/*
 * Rocks this object back and forth around its starting z rotation while enabled, using a looping
 * coroutine that issues LeanTween rotations, and stops the loop when a run begins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ObroVik
{
    public class SwingInMenu : TTBehaviour
    {
        Coroutine swingCoroutine;
        public float swingArc = 10;
        public float swingTime = 0.5f;


        Vector3 rotate1;
        Vector3 rotate2;
        PSDKWrapper psdk;

        public override void Awake()
        {
            base.Awake();

            // Example: starting at z 0 with swingArc 10, the ends are 5 and -5; snapping to the
            // first end makes the first tween swing the full arc.
            rotate1 = new Vector3(0, 0, (transform.eulerAngles.z + swingArc / 2));
            rotate2 = new Vector3(0, 0, (transform.eulerAngles.z - swingArc / 2));
            transform.eulerAngles = rotate1;
        }

        public void Start()
        {
        }

        public void OnEnable()
        {
            swingCoroutine = StartCoroutine(SwingCoro());
        }

        public IEnumerator SwingCoro()
        {
            while (true)
            {
                LeanTween.rotate(gameObject, rotate2, swingTime);
                // Each wait equals the tween time, so the next rotation starts as the previous one
                // ends; one full swing takes twice swingTime.
                yield return new WaitForSeconds(swingTime);
                LeanTween.rotate(gameObject, rotate1, swingTime);
                yield return new WaitForSeconds(swingTime);
            }
        }

        public override void OnRunEnter()
        {
            // Only the loop stops; a rotation tween already started finishes on its own.
            StopCoroutine(swingCoroutine);
        }
    }
}
