/*
 * Arithmetic progression with first term a1 and step d; An and Sn return 0 for n of zero or below.
 */
using System;
using UnityEngine;

namespace ObroVik
{
    [Serializable]
    public class ArithmeticProgression
    {
        public float a1;
        public float d;

        public ArithmeticProgression(float _a1, float _d)
        {
            a1 = _a1;
            d = _d;
        }

        //nth term math formula
        public float An(int n)
        {
            if (n <= 0) return 0;
            return a1 + d * (n - 1);
        }
        // sum of terms formula
        public float Sn(int n)
        {
            if (n <= 0) return 0;
            // For a1 = 2, d = 3, n = 4: 4 * (4 + 9) / 2 = 26, matching 2 + 5 + 8 + 11.
            return n * (2 * a1 + d * (n - 1)) / 2;
        }
    }
}
