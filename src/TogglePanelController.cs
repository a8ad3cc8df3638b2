/*
 * Builds a labeled toggle row for one debug parameter and sends each toggle change back to the
 * debug manager as a "True" or "False" string.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObroVik
{
	public class TogglePanelController : MonoBehaviour
	{
		private TTDebugManager debugManager;

		public void Initialize(DebugParam param, string paramText, Transform parentTransform,
			TTDebugManager ttDebugManager)
		{
			gameObject.name = param.id + "TogglePanel";
			transform.SetParent(parentTransform, false);

			transform.Find("Text").GetComponent<Text>().text = paramText + ":";
			param.toggle = transform.Find("Toggle").GetComponent<Toggle>();
			// param.value must hold a boxed bool here, or the cast throws.
			param.toggle.isOn = (bool) param.value;

			debugManager = ttDebugManager;
		}

		public void ToggleValueChanged(bool value)
		{
			// Recovers the parameter id from the object name given in Initialize.
			var paramId = gameObject.name.Replace("TogglePanel", string.Empty);

			if (debugManager)
			{
				debugManager.SetParam(paramId, value == false ? "False" : "True");
			}
		}
	}
}
