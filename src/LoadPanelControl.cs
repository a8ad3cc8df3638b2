/*
 * Passes a setup to the debug manager, which is found by object name on first use and cached.
 */
using UnityEngine;

namespace ObroVik
{
	public class LoadPanelControl : MonoBehaviour
	{
		private TTDebugManager debugManager;
		public void Load(string setup){
			if(debugManager == null) {
				debugManager = GameObject.Find("DebugContent").GetComponent <TTDebugManager>();
			}
			if(debugManager){
				debugManager.Load(setup);
			}
		}
	}

}
