/*
 * Shows a bar on a row of tiles, where the value is the number of leading tiles that are visible.
 * Initialize must run first to set the tile count, the centre and the random range. SetRandomValue
 * picks from a range that widens by one on each side per call. SetMaxValue and SetCenterValue
 * collapse that range to one target and start a number of rounds in which later SetRandomValue
 * calls step the bar toward the target instead of jumping.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObroVik 
{
    public class SpectrumLine : TTBehaviour
    {
        public List<SpectrumTile> tiles = new List<SpectrumTile>();

        int index;
        string id;

        int maxValue;
        int centerValue;
        IntRange randomRange;
        int prevValue;
        int getToMaxRounds;
        int getToCenterRounds;
        int getToMaxRemainingRounds;
        int getToCenterRemainingRounds;

        public int PerfectIndicationQuickRounds
        {
            get
            {
                // Twice the number of rounds set for reaching the top.
                return getToMaxRounds*2;
            }
        }
        public int NormalIndicationQuickRounds
        {
            get
            {
                return getToCenterRounds*2;
            }
        }

        public float Width
        {
            get
            {
                return transform.localScale.x;
            }
        }

        public int NumTiles
        {
            get
            {
                return tiles.Count;
            }
        }

        public void Initialize(int _index)
        {
            index = _index;
            id = "FloorLine" + index;
            gameObject.name = id;
            transform.position = Vector3.zero;

            maxValue = tiles.Count;
            // For odd counts the centre rounds up: 7 tiles give 3, then 4.
            centerValue = (maxValue / 2);
            if(maxValue % 2 == 1) 
            {
                centerValue++;
            }

            // Both round counts equal the centre, so 7 tiles get 4 rounds for either target.
            getToMaxRounds = centerValue;
            getToCenterRounds = centerValue;

            randomRange = new IntRange(0, maxValue);
        }

        public void Reposition(float distanceX)
        {
            Vector3 newPosition = Vector3.zero;
            newPosition.x = distanceX;
            transform.localPosition = newPosition;
        }

        public void SetComboMode(bool isCombo)
        {
            foreach (SpectrumTile child in tiles)
            {
                child.SetComboMode(isCombo);
            }
        }

        public void SetValue(int value)
        {
            int tileIndex = 0;

            foreach (SpectrumTile child in tiles)
            {
                // Tiles before value are active and the rest are hidden. Value 3 on 7 tiles shows
                // tiles 0–2. Zero hides all, and values past the count show all.
                child.gameObject.SetActive(tileIndex < value);
                tileIndex++;
            }
        }

        public void SetRandomValue()
        {
            // Centre rounds are checked before max rounds, so if both are pending the centre wins.
            if(getToCenterRemainingRounds > 0)
            {
                GetToCenter();
                return;
            }
            
            if(getToMaxRemainingRounds > 0)
            {
                GetToMax();
                return;
            }

            // The range widens by one step on each side per call, up to 0..maxValue. After a
            // collapse to one target, the spread returns gradually.
            if(randomRange.max < maxValue)
            {
                randomRange.max++;
            }

            if(randomRange.min > 0)
            {
                randomRange.min--;
            }

            int randomValue = randomRange.Random;
            SetValue(randomValue);
            // Remembered so the stepping methods start from the last shown value.
            prevValue = randomValue;
        }

        public void SetMaxValue()
        {
            randomRange.min = maxValue;
            randomRange.max = maxValue;

            getToMaxRemainingRounds = getToMaxRounds;
            // The first step happens at once, so this call uses up one of the rounds. From 2 on 7
            // tiles, this call and the next three SetRandomValue calls show 4, 6, 7, 7.
            GetToMax();
        }

        public void SetCenterValue()
        {
            randomRange.min = centerValue;
            randomRange.max = centerValue;

            getToCenterRemainingRounds = getToCenterRounds;
            GetToCenter();
        }

        public void GetToMax()
        {
            prevValue += 2;
            // Climbs two tiles per round, capped at the tile count.
            if(prevValue > maxValue)
            {
                prevValue = maxValue;
            }
            SetValue(prevValue);

            getToMaxRemainingRounds--;
        }

        public void GetToCenter()
        {
            // Moves one tile per round toward the centre and holds once it is reached. From 7 with
            // centre 4, it arrives after 3 rounds.
            if(prevValue > centerValue)
            {
                prevValue--;
            }

            if(prevValue < centerValue)
            {
                prevValue++;
            }

            SetValue(prevValue);

            getToCenterRemainingRounds--;
        }
    }
}
