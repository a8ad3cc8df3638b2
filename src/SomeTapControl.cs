/*
 * Tap handler that reacts to a tap only while playing.
 */
namespace ObroVik 
{
    public class SomeTapControl : ATapControl
    {
        protected override void OnTap()
        {
            if(IsPlaying())
            {

            }
        }
    }
}
