/*
 * A serialisable inclusive range of integers, with clamping, membership, a random pick and the
 * clamped value's relative position. The static Zero and ZeroOne instances are shared by every
 * caller.
 */
using System;

namespace ObroVik
{
    [Serializable]
    public class IntRange
    {
        public int min;
        public int max;

        public int Delta                                                  { get { return this.max - this.min;} }
        /// <summary>
        /// Unity's integer Random.Range excludes its upper bound, so the +1 makes max reachable.
        /// For example, [2-5] can return 2, 3, 4 or 5.
        /// </summary>
        public int Random                                                 { get { return UnityEngine.Random.Range(this.min, this.max+1);} }

        public IntRange(int minValue = 0, int maxValue = 0)
        {
            this.min = minValue;
            this.max = maxValue;
        }
        public int Clamp(int value)
        {
            if (value <= this.min)
            {
                return this.min;
            }
            if (value >= this.max)
            {
                return this.max;
            }
            return value;
        }
        public bool Contains(int value)
        {
            return this.min <= value && value <= this.max;
        }
        /// <summary>
        /// Returns the clamped value's position within the range. For [10-20], 15 gives 0.5 and 25
        /// gives 1.
        /// </summary>
        public float Ratio(int value)
        {
            return ((float)(this.Clamp(value)-this.min))/(this.max-this.min);
        }
        public float Evaluate(int value)                                   { float f = ZeroOne.Clamp(value); return (this.max - this.min) * f + this.min; }
        public float EvaluateReversed(int value)                                   { float f = ZeroOne.Clamp(value); return (this.min - this.max) * f + this.max; }

        /// <summary>
        /// Formats the range as "[min-max]", for example "[2-5]".
        /// </summary>
        public string ToString()
        {
            return "[" + this.min + "-" + this.max + "]";
        }

        public static IntRange Zero = new IntRange(0,0);
        public static IntRange ZeroOne = new IntRange(0,1);
    }
}
