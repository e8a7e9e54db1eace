/*
 * Lets only the characters 0 through 9 into the text, inserting each at the caret and moving the
 * caret past it. Any other character returns the null char and leaves the text unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace TMPro
{
    [Serializable]
    public class TMP_DigitValidator : TMP_InputValidator
    {
        // Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {
            if (ch >= '0' && ch <= '9')
            {
                text = text.Insert(pos, ch.ToString());
                pos += 1;
                return ch;
            }

            return (char)0;
        }
    }
}
