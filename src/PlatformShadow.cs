/*
 * Keeps a shadow under the platform. Each fixed step it follows the platform's x while keeping its
 * own y and z. Each frame it sets its image width to the sum of the x scales of the left, center
 * and right parts, and copies the platform's z tilt into the image's y angle. Start records the
 * starting pose, which run enter and exit restore.
 */
using UnityEngine;

namespace ObroVik
{
    public class PlatformShadow : TTBehaviour
    {
        public Transform platformTransform;
        public Transform centerTransform;
        public Transform leftTransform;
        public Transform rightTransform;
        public Transform imageTransform;

        private Vector3 initialPosition;
        private Vector3 initialAngles;
        private Vector3 intitialScale;


        public void Start()
        {
            initialPosition = transform.position;
            initialAngles = imageTransform.localEulerAngles;
            var t = imageTransform.localScale;
            // Width is the sum of the three part scales; for example, 2 + 2 + 2 gives 6. This
            // value is also stored as the reset scale.
            t.x = leftTransform.localScale.x + centerTransform.localScale.x + rightTransform.localScale.x;
            imageTransform.localScale = t;
            intitialScale = t;            
        }

        public void Update()
        {
            if (!IsPlaying()) return;
            UpdateShadow();
        }

        private void FixedUpdate()
        {
            if (!IsPlaying()) return;
            // Only x follows the platform, so the shadow stays at its own height and depth.
            var t = transform.position;
            t.x = platformTransform.position.x;
            transform.position = t;

        }

        private void UpdateShadow()
        {
            {
                var st = imageTransform.localScale;
                st.x = leftTransform.localScale.x + centerTransform.localScale.x + rightTransform.localScale.x;
                imageTransform.localScale = st;
                var t = imageTransform.localEulerAngles;
                // The platform's tilt about z becomes a turn of the image about its y axis.
                t.y = platformTransform.eulerAngles.z;
                imageTransform.localEulerAngles = t;
            }
        }

        private void ResetShadow()
        {
            transform.position = initialPosition;
            imageTransform.localEulerAngles = initialAngles;
            imageTransform.localScale = intitialScale;
        }

        public override void OnRunEnter()
        {
            ResetShadow();
        }

        public override void OnRunExit()
        {
            ResetShadow();
        }

        public override void OnRunLose()
        {
            
        }
    }
}
