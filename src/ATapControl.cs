/*
 * Abstract UserControl that acts only on touch start, calling the subclass's OnTap and then
 * logging.
 */
using UnityEngine;

namespace ObroVik
{
    public abstract class ATapControl: UserControl
    {
        public enum Control {
            TapToShrink,
            TapToExpand,
            DoubleTap,
            DragHorizontal,
            DragVertical
        }

        public Control control;

        protected abstract void OnTap();

        //controls definitions
        protected override void TouchStart()
        {
            OnTap();
            Debug.Log("Tap");
        }
        /// <summary>
        /// Touch stop, both move callbacks and the run enter/exit hooks are empty, so a subclass
        /// only has to implement OnTap.
        /// </summary>
        protected override void TouchStop(){}  
        
        protected override void TouchMoveDist(float x, float y){}
        protected override void TouchMovePos (float x, float y) {}

        public override void OnRunEnter(){}
        public override void OnRunExit() { }
    }
}
