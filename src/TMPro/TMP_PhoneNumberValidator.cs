/*
 * Builds a phone number of the form (123) 456-7890 as digits are typed. Non-digits return the null
 * char. Each digit is appended to the end of the text, and the bracket, space and dash are added
 * automatically. The caret position passed in is not used for placement; it is reset from the text
 * length.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [System.Serializable]   
    public class TMP_PhoneNumberValidator : TMP_InputValidator
    {
        // Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {
            Debug.Log("Trying to validate...");
            if (ch < '0' || ch > '9')
                return (char)0;

            // The loop visits every length up to the current one. Only the case equal to tLength
            // changes the text, while the last case visited sets pos. For example, "(123) " has
            // length 6, so case 6 appends the digit to give "(123) 4" and pos ends at 7.
            int tLength = text.Length;
            for (int i = 0; i < tLength + 1; i++)
            {
                switch (i)
                {
                    case 0:
                        if (i == tLength) text = "(" + ch;
                        pos = 2;
                        break;

                    case 1:
                        if (i == tLength) text = text + ch;
                        pos = 2;
                        break;

                    case 2:
                        if (i == tLength) text = text + ch;
                        pos = 3;
                        break;

                    case 3:
                        // The third digit also closes the area code and adds the space, so the
                        // text jumps from length 3 to 6.
                        if (i == tLength) text = text + ch + ") ";
                        pos = 6;
                        break;

                    case 4:
                        // Cases 4, 5 and 9 add any separator missing from text that stops just
                        // before it.
                        if (i == tLength) text = text + ") " + ch;
                        pos = 7;
                        break;

                    case 5:
                        if (i == tLength) text = text + " " + ch;
                        pos = 7;
                        break;

                    case 6:
                        if (i == tLength) text = text + ch;
                        pos = 7;
                        break;

                    case 7:
                        if (i == tLength) text = text + ch;
                        pos = 8;
                        break;

                    case 8:
                        if (i == tLength) text = text + ch + "-";
                        pos = 10;
                        break;

                    case 9:
                        if (i == tLength) text = text + "-" + ch;
                        pos = 11;
                        break;

                    case 10:
                        if (i == tLength) text = text + ch;
                        pos = 11;
                        break;

                    case 11:
                        if (i == tLength) text = text + ch;
                        pos = 12;
                        break;

                    case 12:
                        if (i == tLength) text = text + ch;
                        pos = 13;
                        break;

                    case 13:
                        if (i == tLength) text = text + ch;
                        pos = 14;
                        break;
                }
             }
            // At 14 or more characters no case matches the length, so the text stays the same, pos
            // ends at 14, and ch is still returned.
            return ch;
        }
    }
}
