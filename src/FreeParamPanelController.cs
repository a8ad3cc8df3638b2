/*
 * Binds one debug parameter to a labelled input field and forwards each edit to the debug manager,
 * recovering the parameter id from the object's name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObroVik
{
	public class FreeParamPanelController : MonoBehaviour
	{
		private TTDebugManager debugManager;
		public void Initialize (DebugParam param, string paramText, Transform parentTransform,
		                        TTDebugManager ttDebugManager){
			
			// ValueChanged strips this suffix back off, so an id that itself contains
			// "FreeParamPanel" would come back altered.
			gameObject.name = param.id + "FreeParamPanel";
			transform.SetParent(parentTransform, false);			
			transform.Find ("Text").GetComponent<Text> ().text = paramText + ":";
			param.input = transform.Find ("InputField").GetComponent<InputField> ();
			param.input.text = param.value.ToString ();
			debugManager = ttDebugManager;
		}
		public void ValueChanged(string value){
			string id = gameObject.name.Replace("FreeParamPanel", string.Empty);
			this.debugManager.SetParam(id,value);
		}
		
	}

}
