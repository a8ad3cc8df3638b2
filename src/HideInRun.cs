/*
 * Shows the target outside runs, hiding it when a run starts and restoring it on exit.
 */
using UnityEngine;

namespace ObroVik
{
	public class HideInRun : TTBehaviour
	{
		public GameObject target;
		private void Start ()
		{
			this.target.SetActive (true);
		}

		public override void OnRunStart ()
		{
			this.target.SetActive (false);
		}

		public override void OnRunExit ()
		{
			this.target.SetActive (true);
		}


	}

}
