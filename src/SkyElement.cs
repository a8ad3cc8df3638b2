/*
 * Scrolls a sky element sideways at a speed scaled by the camera's speed, wrapping it between the
 * ends of xRange, and swaps between normal and combo visuals. SkyManager hands it the camera
 * through SetCamera; until then Update leaves it still. The local position captured in Start is
 * restored when each run begins and ends.
 */
using Cinemachine;
using UnityEngine;

namespace ObroVik 
{
    public class SkyElement : TTBehaviour
    {
        public FloatRange xRange;
        public float xSpeed;

        public bool supportCombo;
        public GameObject normalGO;
        public GameObject comboGO;

        bool isCombo;

        Vector3 initialPosition;
        CameraController2 cam;
        public void SetCamera(CameraController2 _camera)
        {
            cam = _camera;
        }

        public void Start()
        {
            if(normalGO != null)
            {
                normalGO.SetActive(true);
            }
            if(comboGO != null)
            {
                comboGO.SetActive(false);
            }

            // Captured here so OnRunEnter and OnRunExit can put the element back.
            initialPosition = transform.localPosition;
        }

        void Update()
        {
            if(IsPlaying() && xSpeed != 0 && cam != null && cam.Speed != 0 )
            {
                Vector3 newLocalPosition = transform.localPosition;

                // Example: xSpeed 2 with camera speed 50 gives 2 × 50 × 0.01 = 1 unit per second.
                float speed = xSpeed * cam.Speed * 0.01f;
                newLocalPosition.x += speed * Time.deltaTime;

                // Wrapping jumps to the opposite end instead of clamping, and any overshoot past
                // the end is dropped. The sign of xSpeed picks which end applies.
                if(xSpeed > 0f && newLocalPosition.x >= xRange.max)
                {
                    newLocalPosition.x = xRange.min;
                }

                if(xSpeed < 0f && newLocalPosition.x <= xRange.min)
                {
                    newLocalPosition.x = xRange.max;
                }

                transform.localPosition = newLocalPosition;
            }
        }

        public void SetComboMode(bool _isCombo)
        {
            // The flag is stored even when supportCombo is false, but the visuals only switch when
            // it is true.
            isCombo = _isCombo;

            if(supportCombo)
            {
                if(normalGO != null)
                {
                    normalGO.SetActive(!isCombo);
                }

                if(comboGO != null)
                {
                    comboGO.SetActive(isCombo);
                }
            }
        }

        public override void OnRunEnter()
        {
            transform.localPosition = initialPosition;
        }

        public override void OnRunExit()
        {
            transform.localPosition = initialPosition;
        }
    }
}
