/*
 * Passes a trajectory update or show/hide request on to every BounceDirection found on this object
 * and its active children.
 */
using UnityEngine;
using ObroVik;

namespace ObroVik
{
    public class PlatformCollisionsHolder : MonoBehaviour
    {

        public string partName = "Platform part";

        public void UpdateAllTrajectories()
        {
            foreach (BounceDirection bounceDirection in transform.GetComponentsInChildren<BounceDirection>())
            {
                bounceDirection.UpdateTrajectory();
            }
        }

        public void ShowHideAllTrajectories()
        {
            foreach (BounceDirection bounceDirection in transform.GetComponentsInChildren<BounceDirection>())
            {
                bounceDirection.ShowHideTrajectory();
            }
        }

    }
}
