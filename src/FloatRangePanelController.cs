/*
 * FloatRange is a serializable min–max pair with clamp, interpolation and ratio helpers, and
 * FloatRangePanelController shows one as two input fields in the debug UI. Initialize names the
 * panel after the param id, binds both fields to the DebugParam and fills them from its value.
 * ValueChanged sends the fields back to the debug manager under that id as "min_max" text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObroVik
{
    [System.Serializable]
    public class FloatRange
    {
        public float min;
        public float max;
        /// <summary>
        /// These are shared instances with public fields, so changing one affects every user,
        /// including the clamp inside Evaluate and EvaluateReversed.
        /// </summary>
        public static FloatRange Zero = new FloatRange(0,0);
        public static FloatRange ZeroOne = new FloatRange(0,1);

        public float Delta { get { return max - min; } }
        public float Random { get { return UnityEngine.Random.Range(min, max); } }

        public FloatRange(float minValue = 0, float maxValue = 0)
        {
            min = minValue;
            max = maxValue;
        }

        public float Clamp(float value)
        {
            if (value <= min)
                return min;
            if (value >= max)
                return max;
            return value;
        }

        public float Lerp(float value)
        {
            return min + (max - min) * Mathf.Clamp01(value);
        }

        /// <summary>
        /// The ratio is clamped after dividing: with min 2 and max 6, a value of 5 gives
        /// (5-2)/(6-2) = 0.75.
        /// </summary>
        public float GetRatio(float value)
        {
            return Mathf.Clamp01((value - min) / (max - min));
        }

        public bool Contains(float value)
        {
            return (min <= value && value <= max);
        }

        /// <summary>
        /// The value is clamped before dividing: with min 0 and max 10, a value of 12 clamps to 10
        /// and gives 1.
        /// </summary>
        public float Ratio(float value)
        {
            return (Clamp(value) - min) / (max - min);
        }

        public float Evaluate(float value)
        {
            float cv = ZeroOne.Clamp(value);
            return (max - min) * cv + min;
        }

        public float EvaluateReversed(float value)
        {
            // Maps 0 to max and 1 to min: with min 2 and max 6, a value of 0.25 gives -4*0.25+6 =
            // 5.
            float cv = ZeroOne.Clamp(value);
            return (min - max) * cv + max;
        }

        /// <summary>
        /// Without the override keyword this hides object.ToString, so it runs only through a
        /// FloatRange-typed reference.
        /// </summary>
        public string ToString()
        {
            return "[" + min + "-" + max + "]";
        }
    }

    public class FloatRangePanelController : MonoBehaviour
    {
        public TTDebugManager debugManager;
        private InputField inputMin;
        private InputField inputMax;

        public void Initialize(DebugParam param, string paramText, Transform parentTransform, TTDebugManager ttDebugManager)
        {
            this.gameObject.name = param.id + "FloatRangePanel";
            transform.SetParent(parentTransform, false);
            transform.Find("Text").GetComponent<Text>().text = paramText + ":";
            inputMin = transform.Find("InputFieldMin").GetComponent<InputField>();
            inputMax = transform.Find("InputFieldMax").GetComponent<InputField>();
            param.input = inputMin;
            param.input2 = inputMax;
            inputMin.text = ((FloatRange)param.value).min.ToString();
            inputMax.text = ((FloatRange)param.value).max.ToString();
            debugManager = ttDebugManager;
        }


        public void ValueChanged()
        {
            // Recovers the id by stripping the suffix that Initialize appended to the object name.
            var paramId = gameObject.name.Replace("FloatRangePanel", string.Empty);
            debugManager.SetParam(paramId, inputMin.text + "_" + inputMax.text);
        }
    }
}
