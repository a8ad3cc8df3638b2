/*
 * Moves the camera during a run. It scrolls right whenever the platform appears past its
 * configured viewport position, and it raises and pulls back the camera as the ball climbs. Both
 * effects start from the position recorded in Awake, which run entry and exit restore.
 */
using UnityEngine;

namespace ObroVik
{
    public class CameraController2 : TTBehaviour
	{
		public Transform platformTransform;
		Camera camera;

		public BallController2 ball;

		[Header ("Visuals to hide at game")]
		public GameObject deathVisual;

		private Vector3 cameraStartPosition;

		public float platformX;
		public float platformScreenRatio;
		public float speed;


		private bool centerXInitialized;
		private bool _isInStartPosition = true;


		public bool IsInStartPosition {
			get {
				return _isInStartPosition;
			}
		}

        public float Speed
        {
			get
            {
				return speed;
			}
		}

		public override void Awake() {
			base.Awake ();
			cameraStartPosition = transform.position;
			camera = GetComponent<Camera> ();
		}

		public void Start ()
		{
			deathVisual.SetActive (false);
		}   

		void FixedUpdate ()
		{
			if (IsPlaying () && centerXInitialized) {
                platformX = camera.WorldToViewportPoint (platformTransform.position).x;

                if (platformX > dataHolder.generalData.platformGameplayPosition.x)
                {
                    // Speed rises linearly from zero at the gameplay position to the maximum at
                    // the right viewport edge. For example, a gameplay x of 0.3 and a platform at
                    // 0.65 give a ratio of 0.5 and half the maximum speed.
                    platformScreenRatio = (platformX - dataHolder.generalData.platformGameplayPosition.x) / (1.0f - dataHolder.generalData.platformGameplayPosition.x);
                    speed = platformScreenRatio * dataHolder.generalData.cameraSpeedRange.max;

                    transform.position += new Vector3 (speed * Time.fixedDeltaTime, 0, 0); 
				}

                // The zoom ratio is 0 below cameraStartZoomoutY and 1 at or above
                // cameraMaxZoomoutY, rising linearly in between.
                float ratio = Mathf.Clamp01((ball.transform.position.y - dataHolder.generalData.cameraStartZoomoutY) / (dataHolder.generalData.cameraMaxZoomoutY - dataHolder.generalData.cameraStartZoomoutY));
                UpdateCameraZoom(ratio);

			}
		}

        void UpdateCameraZoom(float ratio)
        {
            // Only y and z are derived from the start position, so the horizontal scroll is kept.
            transform.position = new Vector3(transform.position.x,
                                            cameraStartPosition.y + dataHolder.generalData.cameraMaxZoomoutCameraYchange * ratio,
                                            cameraStartPosition.z + ratio * dataHolder.generalData.cameraMaxZoomoutZ);
        }

		public override void OnRunEnter ()
		{
			_isInStartPosition = false;
			transform.position = cameraStartPosition;
			// Scrolling and zoom stay off until the first run entry sets this flag.
			centerXInitialized = true;
		}

		public override void OnRunExit ()
		{
			transform.position = cameraStartPosition;
			_isInStartPosition = true;
		}
	}
}
