/*
 * Spins the target about its local Y axis at rotateDegressPerSec during fixed updates, only while
 * IsInMenu() returns true.
 */
namespace ObroVik{
	using UnityEngine;

	public class RotateInMenu : TTBehaviour
	{
		public GameObject target;
		public float rotateDegressPerSec = 45f;
		private float rotateY;


		// Use this for initialization
		void Start () 
		{
			// FixedUpdate stops running at a time scale of zero, so this keeps the spin going.
			Time.timeScale = 1.0f;
			rotateY = 0;
			target.SetActive(true);
		}

		public void FixedUpdate()
		{
			if (IsInMenu())
			{
				// At 45 degrees per second and a 0.02 s step, rotateY grows by 0.9 degrees each
				// step.
				float rotDelta = rotateDegressPerSec * Time.fixedDeltaTime;
				rotateY += rotDelta;
				Vector3 currentEuler = target.transform.localEulerAngles;

				target.transform.localEulerAngles = new Vector3(currentEuler.x,rotateY,currentEuler.z);
			}
		}
	}

}
