/*
 * Character helpers: one converts a hex digit character to its numeric value as a float, and the
 * other accepts letters, digits and a small set of symbols as characters allowed in a log event
 * value.
 */
using UnityEngine;

namespace ObroVik
{
    public static class CharExtensions
    {
        //=========================================Numbers
        public static float HexToFloat(this char input)
        {
            if (input >= '0' && input <= '9') 
                return input - '0';
            // Upper-casing first lets 'b' and 'B' both give 'B' - 'A' + 10 = 11, and 'f' gives 15.
            return char.ToUpper(input) - 'A'  + 10;          
        }
        
        public static bool IsValidLogEventValue(this char input)
        {
            if (input >= 'a' && input <= 'z')
                return true;
            if (input >= 'A' && input <= 'Z')
                return true;
            if (input >= '0' && input <= '9')
                return true;

            switch (input)
            {
                case '+':
                case '_':
                case '\\':
                case '.':
                case ' ':
                case '$':
                    return true;
            }
            return false;
        }
    }
}
