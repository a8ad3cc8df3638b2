/*
 * Forwards a save request and its setup string to the TTDebugManager on the DebugContent object,
 * which is looked up once and then cached.
 */
namespace ObroVik{
using UnityEngine;

public class SavePanelControl : MonoBehaviour {

	TTDebugManager debugManager;


	public void Save (string setup) {
		if (debugManager==null)
		{
			debugManager = GameObject.Find("DebugContent").GetComponent<TTDebugManager>();
		}
		if (debugManager){
					debugManager.Save(setup);
				}
	}
}
}
