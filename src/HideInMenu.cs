/*
 * Shows the target only during a run, hiding it outside runs.
 */
using UnityEngine;

namespace ObroVik
{
	public class HideInMenu : TTBehaviour
	{
		public GameObject target;
		private void Start ()
		{
			// The hide is delayed 0.2 seconds, so the target stays active briefly after start.
			Invoke ("DeactivateTarget", 0.2f);
		}

		private void DeactivateTarget ()
		{
			this.target.SetActive (false);
		}

		public override void OnRunStart ()
		{
			this.target.SetActive (true);
		}

		public override void OnRunExit ()
		{
			this.target.SetActive (false);
		}

	}

}
