/*
 * FloorLine owns a row of FloorTile children and builds, rescales and recolors them. Initialize
 * names the line and collects its existing tiles. AddTile appends new tiles, places each one
 * through InitPosition against the tile before it, and numbers them on from the last index. The
 * scaling and color methods re-read the child tiles on every call, so the tiles list follows the
 * hierarchy; SetComboMode uses whatever list was cached last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObroVik
{
    public class FloorLine : TTBehaviour
    {
        public int index = 1;
        public int numTiles = 20;
        public GameObject floorTilePrefab;
        public GameObject leftEdge;
        public GameObject rightEdge;
        List<FloorTile> tiles = new List<FloorTile>();

        public string id;
        FloorManager _floorManager;

        public float Width
        {
            // Horizontal world-space distance between the edge markers; it is negative if the left
            // edge sits to the right of the right edge.
            get { return rightEdge.transform.position.x - leftEdge.transform.position.x; }
        }

        public void Initialize(int _index, FloorManager manager)
        {
            index = _index;
            id = "FloorLine" + index;
            gameObject.name = id;
            _floorManager = manager;
            transform.position = Vector3.zero;
            tiles = GetComponentsInChildren<FloorTile>().ToList();
        }

        public void Reposition(float distanceX)
        {
            Vector3 newPos = Vector3.zero;
            newPos.x = distanceX;
            transform.localPosition = newPos;
        }

        public void AddTile(int tilesCount)
        {
            tiles = GetComponentsInChildren<FloorTile>().ToList();
            Debug.Log("Found tiles: " + tiles.Count);

            // The last component returned by GetComponentsInChildren is treated as the tail of the
            // line.
            FloorTile previousTile = tiles.Count != 0 ? tiles.Last() : null;

            // pos is only passed to Instantiate; each tile is then reset to local zero, and
            // InitPosition places it.
            Vector3 pos = previousTile != null ? previousTile.GetExit() : Vector3.zero;
            int tileIndex = previousTile != null ? previousTile.index : 0;
            for (int i = 0; i < tilesCount; i++)
            {
                Debug.Log("Create tile #" + i);
                GameObject newObj = Instantiate(floorTilePrefab, pos, Quaternion.identity);
                newObj.transform.SetParent(transform, false);
                newObj.transform.eulerAngles = Vector3.zero;
                newObj.transform.localPosition = Vector3.zero;
                var newTile = newObj.GetComponent<FloorTile>();
                tiles.Add(newTile);

                // Pre-increment numbering: with a tail indexed 5, new tiles get 6, 7 and so on,
                // and on an empty line they start at 1.
                newTile.index = ++tileIndex;

                // The first tile on an empty line gets 1 as the previous scale; each later tile
                // gets the y scale of the tile before it.
                var prevScaleY = previousTile == null ? 1f : previousTile.transform.localScale.y;
                newTile.InitPosition(previousTile, prevScaleY);

                newObj.name = "Tile_" + tileIndex;
                previousTile = newTile;
                pos = previousTile.GetExit();
            }
        }

        public void ScaleTile(FloorTile tileToScale, float scaleY = 0f)
        {
            tiles = GetComponentsInChildren<FloorTile>().ToList();
            Debug.Log("Found tiles: " + tiles.Count);

            int tileToScaleIndex = tileToScale.index;

            FloorTile previousTile = null;
            foreach (var currTile in tiles)
            {
                // Tiles before the target keep their layout. The target gets scaleY, and each
                // later tile is re-placed with 0 against its predecessor.
                if (currTile.index >= tileToScaleIndex)
                {
                    if (currTile.index == tileToScaleIndex)
                    {
                        currTile.InitPosition(previousTile, scaleY);
                    }
                    else
                    {
                        currTile.InitPosition(previousTile, 0);
                    }
                }
                previousTile = currTile;
            }
        }

        /// <summary>
        /// Unlike ScaleTile, this passes the same scaleY to every tile from the target onward.
        /// </summary>
        public void ScaleRecursiveTile(FloorTile tileToScale, float scaleY = 0f)
        {
            tiles = GetComponentsInChildren<FloorTile>().ToList();
            Debug.Log("Found tiles: " + tiles.Count);

            int tileToScaleIndex = tileToScale.index;

            FloorTile previousTile = null;
            foreach (var currTile in tiles)
            {
                if (currTile.index >= tileToScaleIndex)
                {
                    currTile.InitPosition(previousTile, scaleY);
                }
                previousTile = currTile;
            }
        }

        public void SetNormalColor(Color clr)
        {
            tiles = GetComponentsInChildren<FloorTile>().ToList();
            Debug.Log("Found tiles: " + tiles.Count);

            foreach (var currTile in tiles)
            {
                currTile.SetNormalColor(clr);
            }
        }

        public void SetComboColor(Color clr)
        {
            tiles = GetComponentsInChildren<FloorTile>().ToList();
            Debug.Log("Found tiles: " + tiles.Count);

            foreach (var currTile in tiles)
            {
                currTile.SetComboColor(clr);
            }
        }

        public void SetComboMode (bool isCombo)
        {
            // Iterates the list from the latest Initialize or tile method call, without reading
            // the children again.
            foreach (var currTile in tiles)
            {
                currTile.SetComboMode(isCombo);
            }
        }

    }
}
