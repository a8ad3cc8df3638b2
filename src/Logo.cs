/*
 * Switches the logo, play button and hint between menu and run states; ReactivateInMenu restores
 * the same layout that Start sets.
 */
using UnityEngine;

namespace ObroVik
{
	public class Logo : TTBehaviour
	{
		public GameObject logo;
		public GameObject playGameButton;
		public GameObject hint;
		public void Start ()
		{
			this.playGameButton.SetActive (true);
			this.logo.SetActive (true);
			this.hint.SetActive (false);
		}
		public override void OnRunEnter ()
		{
			this.logo.SetActive (false);
			// On entering a run, the play button stays visible only while no tutorial is active.
			this.playGameButton.SetActive (!Tutorial.IsActive);
			this.hint.SetActive(false);
		}

		public override void OnRunExit ()
		{
		}

		public void ReactivateInMenu ()
		{
			this.playGameButton.SetActive (true);
			this.logo.SetActive (true);
			this.hint.SetActive (false);
		}
	}

}
