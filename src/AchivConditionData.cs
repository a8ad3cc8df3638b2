using System;

namespace ObroVik
{
    /// <summary>
    /// One condition of an achievement: the statistic's chosen value must reach minValue.
    /// </summary>
    [Serializable]
    public class AchivConditionData
    {
        public enum StatValue
        {
            InRun,
            InRow,
            Total,
            MaxInRun,
            MaxInRow
        }

        public string statId;
        public StatValue statValue;
        public int minValue;
    }
}
