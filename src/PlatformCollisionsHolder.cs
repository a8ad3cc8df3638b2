using UnityEngine;
using System.Linq;
using ObroVik;

namespace ObroVik
{
    /// <summary>
    /// Holds BounceDirection children and updates or toggles all their trajectories together.
    /// </summary>
    public class PlatformCollisionsHolder : MonoBehaviour
    {

        public string partName = "Platform part";

        public void UpdateAllTrajectories()
        {
            // GetComponentsInChildren skips inactive children by default, so their trajectories
            // are left unchanged.
            BounceDirection[] array = transform.GetComponentsInChildren<BounceDirection>().ToList().ToArray();
            foreach (BounceDirection bounceDirection in array)
            {
                bounceDirection.UpdateTrajectory();
            }
        }

        public void ShowHideAllTrajectories()
        {
            BounceDirection[] array = transform.GetComponentsInChildren<BounceDirection>().ToList().ToArray();
            foreach (BounceDirection bounceDirection in array)
            {
                bounceDirection.ShowHideTrajectory();
            }
        }

    }
}
