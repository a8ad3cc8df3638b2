/*
 * Colors the tile's child sprite with one of two inspector-set colors, using the combo color when
 * combo mode is on.
 */
using UnityEngine;

namespace ObroVik
{
	public class SpectrumTile : MonoBehaviour
	{
		public Color normalColor;
		public Color comboColor;
		
		public SpriteRenderer tileSR;

		private bool isCombo;

		void Start()
		{
			tileSR = GetComponentInChildren<SpriteRenderer>();
		}

		public void SetComboMode(bool isCombo)
		{
			tileSR.color = isCombo == false ? normalColor : comboColor;
		}
	}
}
