/*
 * Converts dialed characters to telephone-event values and DTMF events back to digits.
 */
using System.Collections.Generic;

namespace TorririxConfigurationLib
{
    public class TelephoneEventUtil
    {
        public static int TeDtmfToNumeric(XssTelephoneEvents ev)
        {
            // Assumes the DTMF events are numbered from TE_0, so TE_5 gives 5.
            return (int)ev - (int)XssTelephoneEvents.TE_0;
        }
        public static List<XssTelephoneEvents> StringToTe(string str)
        {
            List<XssTelephoneEvents> ret = new List<XssTelephoneEvents>();
            // One event per character, in order: "12#" gives TE_1, TE_2, TE_POUND.
            foreach (char c in str.ToCharArray())
            {
                ret.Add(CharToTe(c));
            }
            return ret;
        }
        public static XssTelephoneEvents CharToTe(char c)
        {
            // Accepts the digits 0 to 9, '*' and '#'.
            switch(c)
            {
                case '0':
                    return XssTelephoneEvents.TE_0;
                case '1':
                    return XssTelephoneEvents.TE_1;
                case '2':
                    return XssTelephoneEvents.TE_2;
                case '3':
                    return XssTelephoneEvents.TE_3;
                case '4':
                    return XssTelephoneEvents.TE_4;
                case '5':
                    return XssTelephoneEvents.TE_5;
                case '6':
                    return XssTelephoneEvents.TE_6;
                case '7':
                    return XssTelephoneEvents.TE_7;
                case '8':
                    return XssTelephoneEvents.TE_8;
                case '9':
                    return XssTelephoneEvents.TE_9;
                case '*':
                    return XssTelephoneEvents.TE_STAR;
                case '#':
                    return XssTelephoneEvents.TE_POUND;
            }
            // Any other character, such as 'A' or a space, gives TE_0, the same result as '0'.
            return XssTelephoneEvents.TE_0;
        }
    }
}
