using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace ObroVik
{
    /// <summary>
    /// The debug panel: one DebugParam and panel per shown field of the general data; sets, steps,
    /// saves and loads their values and tells the watchers.
    /// </summary>
    public class TTDebugManager : TTBehaviour
    {
        private Dictionary<string, DebugParam> debugParams = new Dictionary<string, DebugParam>();

        /// <summary>
        /// A panel per public field without [DebugHide], under a header per [Header]; types with no
        /// panel (lists) are left out. Built once; later calls do nothing.
        /// </summary>
        public void InitDebugPanel()
        {
            if (debugParams.Count > 0) return;
            foreach (FieldInfo field in dataHolder.generalData.GetType().GetFields())
            {
                foreach (HeaderAttribute header in field.GetCustomAttributes(typeof(HeaderAttribute), false))
                {
                    Instantiate(dataHolder.headerPrefab, transform).GetComponentInChildren<Text>(true).text = header.header;
                }
                DebugParam param = new DebugParam(field.Name, field.FieldType, field.GetValue(dataHolder.generalData));
                if (field.IsDefined(typeof(DebugHideAttribute), false) || param.type == DebugParam.ParamType.Other) continue;
                debugParams[param.id] = param;
                switch (param.type)
                {
                    case DebugParam.ParamType.Bool:
                        Instantiate(dataHolder.paramTogglePrefab, transform).GetComponent<TogglePanelController>().Initialize(param, param.id, transform, this);
                        break;
                    case DebugParam.ParamType.FloatRange:
                        Instantiate(dataHolder.paramFloatRangePrefab, transform).GetComponent<FloatRangePanelController>().Initialize(param, param.id, transform, this);
                        break;
                    case DebugParam.ParamType.IntRange:
                        Instantiate(dataHolder.paramIntRangePrefab, transform).GetComponent<IntRangePanelController>().Initialize(param, param.id, transform, this);
                        break;
                    case DebugParam.ParamType.Vector2:
                        BindVectorPanel(param, Instantiate(dataHolder.paramVector2Prefab, transform));
                        break;
                    case DebugParam.ParamType.Vector3:
                        BindVectorPanel(param, Instantiate(dataHolder.paramVector3Prefab, transform));
                        break;
                    default:
                        Instantiate(dataHolder.paramFreePrefab, transform).GetComponent<FreeParamPanelController>().Initialize(param, param.id, transform, this);
                        break;
                }
            }
        }

        /// <summary>
        /// A vector panel has no controller: it is named by the id, its "Text" shows the id, and its
        /// input fields, in x, y, z order, become input, input2, input3 and set the param on end edit.
        /// </summary>
        private void BindVectorPanel(DebugParam param, GameObject panel)
        {
            panel.name = param.id + "VectorPanel";
            panel.transform.Find("Text").GetComponent<Text>().text = param.id + ":";
            InputField[] inputs = panel.GetComponentsInChildren<InputField>(true);
            string[] parts = param.ToString().Split('_');
            for (int i = 0; i < parts.Length; i++)
            {
                inputs[i].text = parts[i];
                inputs[i].onEndEdit.AddListener(text => SetParam(param.id, string.Join("_", Array.ConvertAll(inputs, input => input.text))));
            }
            param.input = inputs[0];
            param.input2 = inputs[1];
            if (parts.Length > 2) param.input3 = inputs[2];
        }

        /// <summary>
        /// Parses text into the param, sets the live general data field and tells the watchers.
        /// </summary>
        public void SetParam(string id, string text)
        {
            DebugParam param;
            if (!debugParams.TryGetValue(id, out param))
            {
                Debug.Log("Unknown debug param: " + id);
                return;
            }
            param.FromString(text);
            dataHolder.generalData.SetField(id, param.value);
            param.NotifyUpdate();
        }

        /// <summary>
        /// Int params step by 1, float params by 0.1; other params are left as they are.
        /// </summary>
        public void IncreaseParam(string id)
        {
            StepParam(id, 1);
        }

        public void DecreaseParam(string id)
        {
            StepParam(id, -1);
        }

        private void StepParam(string id, int step)
        {
            DebugParam param;
            if (!debugParams.TryGetValue(id, out param)) Debug.Log("Unknown debug param: " + id);
            else if (param.type == DebugParam.ParamType.Int) SetParam(id, ((int)param.value + step).ToString());
            else if (param.type == DebugParam.ParamType.Float) SetParam(id, ((float)param.value + step * 0.1f).ToString());
        }

        /// <summary>
        /// Keeps every param's text under the key setup + "_" + id.
        /// </summary>
        public void Save(string setup)
        {
            foreach (DebugParam param in debugParams.Values)
            {
                TTPlayerPrefs.SetString(setup + "_" + param.id, param.ToString());
            }
        }

        /// <summary>
        /// Sets every param from the text Save kept; a param with nothing kept keeps its value.
        /// </summary>
        public void Load(string setup)
        {
            foreach (DebugParam param in debugParams.Values)
            {
                SetParam(param.id, TTPlayerPrefs.GetString(setup + "_" + param.id, param.ToString()));
            }
        }

        public void RequestWatchParam(string id, Action action)
        {
            debugParams[id].OnUpdate += action;
        }

        public void RequestUnwatchParam(string id, Action action)
        {
            debugParams[id].OnUpdate -= action;
        }
    }
}
