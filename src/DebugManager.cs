/*
 * Debug parameter model. DebugParam wraps one tunable field: it maps the field's CLR type to a
 * ParamType, keeps the default and current values, and binds to the input fields or toggle that
 * display it. FromString parses text into the typed value and pushes it to the bound controls.
 * ToString and ToDefautString serialize vectors and ranges as underscore-joined parts, and Reset
 * restores the default. DebugHideAttribute is a marker attribute for fields.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ObroVik
{
    /// <summary>
    /// Allowed on fields only and at most once per field; it carries no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class DebugHideAttribute : Attribute
    {
    }

    /// <summary>
    /// Panel controllers assign the inputs and toggle after construction. FromString writes to
    /// them, so call it only once the controls it needs are bound.
    /// </summary>
    public class DebugParam
    {    
        public string id;
        public ParamType type;
        public object defaultValue;
        public object value;
        public InputField input;
        public InputField input2;
        public InputField input3;
        public Toggle toggle;

        /// <summary>
        /// Starting with an empty delegate lets NotifyUpdate invoke the event without a null check.
        /// </summary>
        public event System.Action OnUpdate = delegate { };

        public enum ParamType
        {
            Int,
            Float,
            Bool,
            String,
            Vector2,
            Vector3,
            FloatRange,
            IntRange,
            Other,
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="fieldId"></param>
        /// <param name="fieldType"></param>
        /// <param name="fieldValue"></param>
        public DebugParam(string fieldId, Type fieldType, object fieldValue)
        {
            id = fieldId;
            // Types must match exactly; any other type, including derived or nullable ones,
            // becomes Other.
            if (fieldType == typeof(float)) type = ParamType.Float;
            else if (fieldType == typeof(int)) type = ParamType.Int;
            else if (fieldType == typeof(bool)) type = ParamType.Bool;
            else if (fieldType == typeof(string)) type = ParamType.String;
            else if (fieldType == typeof(Vector2)) type = ParamType.Vector2;
            else if (fieldType == typeof(Vector3)) type = ParamType.Vector3;
            else if (fieldType == typeof(FloatRange)) type = ParamType.FloatRange;
            else if (fieldType == typeof(IntRange)) type = ParamType.IntRange;
            else type = ParamType.Other;
            defaultValue = fieldValue;
            // value starts as the same object as defaultValue. FloatRange is a class, so a range
            // param shares the default instance until FromString assigns a new one.
            value = defaultValue;
        }

        public void NotifyUpdate()
        {
            OnUpdate();
        }

        public void FromString(string newValue)
        {
            switch (type)
            {
                case ParamType.Float:
                    // float.Parse uses the current culture and throws on bad text, and in that
                    // case neither value nor the input changes.
                    value = float.Parse(newValue);
                    input.text = newValue;
                    break;
                case ParamType.Int:
                    value = int.Parse(newValue);
                    input.text = newValue;
                    break;
                case ParamType.Bool:
                    value = bool.Parse(newValue);
                    toggle.isOn = (bool)value;
                    break;
                case ParamType.Vector2:
                    // ToString writes a Vector2 as x_y, for example "1.5_2"; this case reads such
                    // text back through the string extension.
                    value = newValue.PlayerPrefToVector2();
                    input.text = ((Vector2)value).x.ToString();
                    input2.text = ((Vector2)value).y.ToString();
                    break;
                case ParamType.Vector3:
                    value = newValue.PlayerPrefToVector3();
                    Debug.Log("SetValue: " + id + "="+newValue + " value=" + value);
                    input.text = ((Vector3)value).x.ToString();
                    input2.text = ((Vector3)value).y.ToString();
                    input3.text = ((Vector3)value).z.ToString();
                    break;
                case ParamType.FloatRange:
                    Vector2 rangeValue = newValue.PlayerPrefToVector2();
                    value = new FloatRange(rangeValue.x, rangeValue.y);
                    input.text = ((FloatRange)value).min.ToString();
                    input2.text = ((FloatRange)value).max.ToString();
                    break;
                case ParamType.IntRange:
                    Vector2 intRangeValue = newValue.PlayerPrefToVector2();
                    // Range ends come back as floats, and the int cast truncates toward zero, so
                    // 2.9 becomes 2.
                    value = new IntRange((int)intRangeValue.x, (int)intRangeValue.y);
                    input.text = ((IntRange)value).min.ToString();
                    input2.text = ((IntRange)value).max.ToString();
                    break;
                // String and Other both land here and keep the raw text.
                default:
                    value = newValue;
                    input.text = newValue;
                    break;
            }
        }

        public override string ToString()
        {
            if (type == ParamType.Vector2)
            {
                return ((Vector2)value).x + "_" + ((Vector2)value).y;
            }
            if (type == ParamType.Vector3)
            {
                return ((Vector3)value).x + "_" + ((Vector3)value).y + "_" + ((Vector3)value).z;
            }
            if (type == ParamType.FloatRange)
            {
                return ((FloatRange)value).min+ "_" + ((FloatRange)value).max;
            }
            if (type == ParamType.IntRange)
            {
                return ((IntRange)value).min + "_" + ((IntRange)value).max;
            }
            // Int, Float, Bool, String and Other use the boxed value's own ToString, and a null
            // value throws here.
            return value.ToString();
        }

        /// <summary>
        /// Uses the same underscore format as ToString, but reads defaultValue.
        /// </summary>
        public string ToDefautString()
        {
            if (type == ParamType.Vector2)
            {
                return ((Vector2)defaultValue).x + "_" + ((Vector2)defaultValue).y;
            }
            if (type == ParamType.Vector3)
            {
                return ((Vector3)defaultValue).x + "_" + ((Vector3)defaultValue).y + "_" + ((Vector3)defaultValue).z;
            }
            if (type == ParamType.FloatRange)
            {
                return ((FloatRange)defaultValue).min + "_" + ((FloatRange)defaultValue).max;
            }
            if (type == ParamType.IntRange)
            {
                return ((IntRange)defaultValue).min + "_" + ((IntRange)defaultValue).max;
            }
            return defaultValue.ToString();
        }

        public void Reset() 
        {
            value = defaultValue;
            // Bool params go to the toggle. Every other type, vectors and ranges included, writes
            // value.ToString() to the first input only.
            if (type == ParamType.Bool && toggle != null)
            {
                toggle.isOn = (bool)value;
            }
            else if (input != null)
            {
                input.text = value.ToString();
            }
        }

        public string ToLogString()
        {
            // For example, id "speed" of type Float with value 2.5 gives "speed [Float] = 2.5".
            return id + " [" + type + "] = " + value.ToString();
        }
    }
}
