using UnityEngine;

namespace ObroVik
{
    /// <summary>
    /// Turns InputListener's touch, hold and release events into the touch hooks of a control.
    /// </summary>
    public abstract class UserControl : TTBehaviour
    {
        Vector3 lastTouchPosition;

        protected abstract void TouchStart();
        protected abstract void TouchMovePos(float x, float y);
        protected abstract void TouchMoveDist(float x, float y);
        protected abstract void TouchStop();

        public override void Awake()
        {
            base.Awake();
            InputListener.TouchScreen += OnTouchScreen;
            InputListener.HoldScreen += OnHoldScreen;
            InputListener.ReleaseScreen += OnReleaseScreen;
        }

        public override void OnDestroy()
        {
            InputListener.TouchScreen -= OnTouchScreen;
            InputListener.HoldScreen -= OnHoldScreen;
            InputListener.ReleaseScreen -= OnReleaseScreen;
            base.OnDestroy();
        }

        void OnTouchScreen(Vector3 position)
        {
            lastTouchPosition = position;
            TouchStart();
        }

        /// <summary>
        /// Gives the screen position and the move since the last touch or hold.
        /// </summary>
        void OnHoldScreen(Vector3 position)
        {
            TouchMovePos(position.x, position.y);
            TouchMoveDist(position.x - lastTouchPosition.x, position.y - lastTouchPosition.y);
            lastTouchPosition = position;
        }

        void OnReleaseScreen(Vector3 position)
        {
            TouchStop();
        }
    }
}
