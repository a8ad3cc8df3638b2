/*
 * Provides a coin-flip random bool, plus a rich-text label that colours true blue and false red.
 */
using UnityEngine;


namespace ObroVik
{
    public static class BoolExtensions
    {
        public static bool Random()
        {
            return UnityEngine.Random.value < 0.5f;
        }

        public static string ToRichText(this bool input)
        {
            return input ? "<color=#0000ffff>True</color>" : "<color=#ff0000ff>False</color>";
        }
    }

}
