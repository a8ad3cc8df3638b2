/*
 * Turns player input into C# events for the rest of the game. In the Windows editor it reads the
 * left mouse button; on other platforms it reads a single touch. Both paths report press, hold and
 * release with screen positions. A horizontal move of more than 10 pixels between press and
 * release also raises a swipe. isTouchActive links the frames of one press, so hold and release
 * are reported only for a press this listener saw begin. On-screen buttons call the public Button
 * methods, which raise the same events as the arrow keys. Escape is checked on every platform.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

namespace ObroVik
{
    public class InputListener : MonoBehaviour
    {

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check even with no
        /// subscribers.
        /// </summary>
        public event Action FlipKeyPressed = delegate { };
        public event Action LeftKeyPressed = delegate { };
        public event Action LeftKeyReleased = delegate { };
        public event Action RightKeyPressed = delegate { };
        public event Action RightKeyReleased = delegate { };

        public event Action SwipeLeft = delegate { };
        public event Action SwipeRight = delegate { };

        /// <summary>
        /// The screen events are static, so subscribers hear them from any instance.
        /// </summary>
        public static event Action<Vector3> TouchScreen = delegate { };
        public static event Action<Vector3> ReleaseScreen = delegate { };
        public static event Action<Vector3> HoldScreen = delegate { };

        public static event Action EscapePressed = delegate { };

        bool isTouchActive = false;
        Vector3 touchStartPosition;


        void Start()
        {
        }

        void Update()
        {

            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                UpdateMouseInput();
            }
            else
            {
                UpdateTouchInput();
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                EscapePressed();
            }

        }

        /// <summary>
        /// Ends the current press so a tap on a UI button does not also count as a screen hold. On
        /// touch, this also suppresses the release and swipe. On mouse, the button-up is still
        /// reported.
        /// </summary>
        public void ButtonWasTapped()
        {
            isTouchActive = false;
        }

        void UpdateMouseInput()
        {
            if (Input.GetMouseButtonDown(0))
            {
                isTouchActive = true;
                touchStartPosition = Input.mousePosition;
                TouchScreen(Input.mousePosition);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                ReleaseScreen(Input.mousePosition);

                // The two checks exclude each other: more than 10 pixels right means a right
                // swipe, more than 10 pixels left means a left swipe, and anything in between is
                // neither.
                if (Input.mousePosition.x > (touchStartPosition.x + 10))
                {
                    SwipeRight();
                }
                if (Input.mousePosition.x < (touchStartPosition.x - 10))
                {
                    SwipeLeft();
                }

                isTouchActive = false;
            }
            else if (Input.GetMouseButton(0))
            {
                if (isTouchActive)
                {
                    HoldScreen(Input.mousePosition);
                }
            }
            else if (isTouchActive)
            {
                ReleaseScreen(Input.mousePosition);
                isTouchActive = false;
            }
        }

        /// <summary>
        /// Arrow keys map to the same events as the on-screen buttons: Down flips, and Left and
        /// Right fire on both press and release.
        /// </summary>
        void UpdateKeyboardInput()
        {
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                FlipKeyPressed();
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                LeftKeyPressed();
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                RightKeyPressed();
            }

            if (Input.GetKeyUp(KeyCode.LeftArrow))
            {
                LeftKeyReleased();
            }
            if (Input.GetKeyUp(KeyCode.RightArrow))
            {
                RightKeyReleased();
            }
        }


        public void FlipButtonPressed()
        {
            FlipKeyPressed();
        }

        public void LeftButtonPressed()
        {
            LeftKeyPressed();
        }

        public void RightButtonPressed()
        {
            RightKeyPressed();
        }

        public void LeftButtonReleased()
        {
            LeftKeyReleased();
        }

        public void RightButtonReleased()
        {
            RightKeyReleased();
        }

        void UpdateTouchInput()
        {
            // Losing every touch while a press is active, for example after a cancelled touch,
            // sends a release at the zero vector instead of a real position.
            if ((Input.touches.Length == 0) && (isTouchActive == true))
            {
                isTouchActive = false;
                ReleaseScreen(new Vector3());
            }

            // Only exactly one touch is handled; with two or more fingers down, no touch events
            // are raised that frame.
            if (Input.touches.Length == 1)
            {
                Touch touch = Input.GetTouch(0);
                Vector3 touchPosition = new Vector3(touch.position.x, touch.position.y, 0);
                switch (touch.phase)
                {
                    case TouchPhase.Began:

                        isTouchActive = true;
                        touchStartPosition = touchPosition;
                        TouchScreen(touchPosition);
                        break;
                    case TouchPhase.Moved:
                        if (isTouchActive)
                        {
                            HoldScreen(touchPosition);
                        }
                        break;
                    case TouchPhase.Stationary:
                        if (isTouchActive)
                        {
                            HoldScreen(touchPosition);
                        }
                        break;
                    case TouchPhase.Ended:
                        if (isTouchActive)
                        {
                            ReleaseScreen(touchPosition);
                            if (touchPosition.x > (touchStartPosition.x + 10))
                            {
                                SwipeRight();
                            }
                            if (touchPosition.x < (touchStartPosition.x - 10))
                            {
                                SwipeLeft();
                            }

                            isTouchActive = false;
                        }
                        break;
                }
            }
        }
    }
}
