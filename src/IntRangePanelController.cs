/*
 * Builds a debug panel with two input fields for editing an IntRange parameter. When a field
 * changes, it sends both values back to the debug manager. The parameter id is stored in the
 * object name so that ValueChanged can read it back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObroVik
{
    public class IntRangePanelController : MonoBehaviour
    {
        public TTDebugManager debugManager;

        private InputField inputMin, inputMax;

        public void Initialize(DebugParam param, string paramText, Transform parentTransform, TTDebugManager ttDebugManager)
        {
            gameObject.name = param.id + "IntRangePanel";
            transform.SetParent(parentTransform, false);
            transform.Find("Text").GetComponent<Text>().text = paramText + ":";
            inputMin = transform.Find("InputFieldMin").GetComponent<InputField>();
            inputMax = transform.Find("InputFieldMax").GetComponent<InputField>();

            param.input = inputMin;
            param.input2 = inputMax;

            // param.value must be an IntRange; the cast throws for any other type.
            inputMin.text = ((IntRange)param.value).min.ToString();
            inputMax.text = ((IntRange)param.value).max.ToString();

            debugManager = ttDebugManager;
        }

        public void ValueChanged()
        {
            // This strips the suffix added in Initialize to get the id back. For example, id
            // "spawn" with fields 3 and 7 sends SetParam("spawn", "3_7").
            string paramName = gameObject.name.Replace("IntRangePanel", string.Empty);
            debugManager.SetParam(paramName, inputMin.text + "_" + inputMax.text);
        }
    }
}
