/*
 * Places a floor tile so that it joins onto the one before it, and colours it for normal or combo
 * mode. Tiles are joined by putting this tile's "TileEntrance" child on the previous tile's
 * "TileExit" child. In normal mode, colours are applied by tinting the SpriteRenderers gathered in
 * Start. In light mode, combo state instead switches between two prepared objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObroVik
{
    public class FloorTile : MonoBehaviour
    {
        public int index;
        List<SpriteRenderer> tileSRs = new List<SpriteRenderer>();

        public Color normalColor;
        public Color comboColor;
        private bool isCombo;

        public GameObject lightModeNormalGO;
        public GameObject lightModeComboGO;

        void Start()
        {
            // This collects the renderers of this object and its active children once. Renderers
            // added later are not tinted.
            foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>())
            {
                tileSRs.Add(sr);
            }
        }
        /// <summary>
        /// Transform.Find returns null if the named child is missing, and reading position would
        /// then throw.
        /// </summary>
        public Vector3 GetEntrance()
        {
            return transform.Find("TileEntrance").position;
        }
        public Vector3 GetExit()
        {
            return transform.Find("TileExit").position;
        }

        /// <summary>
        /// The tile resets its rotation and moves to its parent's position first. A scaleY of zero
        /// means the current scale is kept.
        /// </summary>
        public void InitPosition(FloorTile prevTile, float scaleY)
        {
            transform.localEulerAngles = Vector3.zero;
            transform.position = transform.parent.position;
            if (scaleY != 0f)
            {
                Vector3 lScale = this.transform.localScale;
                lScale.y = scaleY;
                this.transform.localScale = lScale;
            }
            bool isFirstTile = prevTile == null;
            // The entrance is read after the reset and scaling, so the offset takes both into
            // account. For example, if the previous exit is at (5,0,0) and this entrance is at
            // (-1,0,0), the tile moves by +6 in x.
            if (!isFirstTile)
            {
                Vector3 pPos = prevTile.GetExit();
                Vector3 tPos = this.transform.position;
                Vector3 entrancePos = transform.Find("TileEntrance").position;
                tPos.x += pPos.x - entrancePos.x;
                tPos.y += pPos.y - entrancePos.y;
                tPos.z += pPos.z - entrancePos.z;
                transform.position = tPos;
            }
        }

        public void SetComboMode(bool isCombo)
        {
            if (PerformanceLevelController.isLightMode)
            {
                lightModeNormalGO.SetActive(!isCombo);
                lightModeComboGO.SetActive(isCombo);
            }
            else
            {
                foreach (SpriteRenderer sr in tileSRs)
                {
                    sr.color = (isCombo ? comboColor : normalColor);
                }
            }
        }

        /// <summary>
        /// In normal mode the new colour is painted at once, whatever the current combo state;
        /// light mode only stores it.
        /// </summary>
        public void SetNormalColor(Color clr)
        {
            normalColor = clr;
            
            if (!PerformanceLevelController.isLightMode)
            {
                foreach (SpriteRenderer sr in tileSRs)
                {
                    sr.color = clr;
                }
            }
        }

        public void SetComboColor(Color clr)
        {
            comboColor = clr;
            
            if (!PerformanceLevelController.isLightMode)
            {
                foreach (SpriteRenderer sr in tileSRs)
                {
                    sr.color = clr;
                }
            }
            
        }

    }

}
