/*
 * Forwards a dropdown choice to the debug manager. It takes the param id from the panel's name
 * minus "DropListPanel", first sets that param to empty, then sets it to the chosen option's text.
 */
using System;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace ObroVik
{
    public class DropDownPanelController : TTBehaviour
    {
        public void ValueChanged(int index)
        {
            var paramId = gameObject.name.Replace("DropListPanel", string.Empty);
            debugManager.SetParam(paramId, string.Empty);
            Dropdown dropdown = transform.Find("Dropdown").gameObject.GetComponent<Dropdown>();
            debugManager.SetParam(paramId, dropdown.options[index].text);
        }
    }
}
