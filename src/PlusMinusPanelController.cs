/*
 * Debug panel buttons that remove "PlusMinusPanel" from the panel object's name and ask
 * debugManager to raise or lower the parameter named by the rest.
 */
using System;
using UnityEngine;

namespace ObroVik
{
    public class PlusMinusPanelController : TTBehaviour
    {
        public void PlusButtonClicked()
        {
            string param = this.gameObject.name.Replace("PlusMinusPanel", string.Empty);
            debugManager.IncreaseParam(param);
        }

        public void MinusButtonClicked()
        {
            string param = this.gameObject.name.Replace("PlusMinusPanel", string.Empty);
            debugManager.DecreaseParam(param);
        }
    }
}
