/*
 * Keeps the sky container level with the camera on x while playing and restores its start position
 * when a run ends. In Start it passes the camera's CameraController2 to each child SkyElement,
 * which needs it to scroll.
 */
using Cinemachine;
using UnityEngine;

namespace ObroVik 
{
    public class SkyManager : TTBehaviour
    {
        public Transform cameraTransform;

        Vector3 startPosition;
        int lastIndex;
        float firstPositionX;
        float nextXForLineReposition;

        void Start()
        {
            startPosition = transform.position;

            // Only direct children are scanned. A SkyElement nested deeper never gets the camera
            // and stays still.
            foreach (Transform child in transform)
            {
                SkyElement se = child.GetComponent<SkyElement>();
                if(se != null)
                {
                    se.SetCamera(cameraTransform.GetComponent<CameraController2>());
                }
            }
        }

        void Update()
        {
            if(IsPlaying())
            {
                Vector3 newPosition = transform.position;
                // Only x follows the camera. The container keeps its own y and z.
                newPosition.x = cameraTransform.position.x;
                transform.position = newPosition;
            }
        }

        bool landmarksMovedInLastRun = true;

        public override void OnRunEnter()
        {

        }

        public override void OnRunExit()
        {
            transform.position = startPosition;
        }
    }
}
