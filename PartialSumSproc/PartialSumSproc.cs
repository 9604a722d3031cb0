/*
 * Sums values in order through the first one whose paired member equals the stop member, or sums
 * every value if none matches.
 */
using System;

namespace PartialSumSproc
{
    public class PartialSumSproc
    {
        public static double PartialSum(double[] Val, string[] Member, string stopMember)
        {
            double resultSum = 0;
            int valLength = Val.Length;

            int index = 0;
            while (index < valLength)
            {
                // Adding before the check includes the match: values {1,2,3}, members {a,b,c},
                // stop b gives 3.
                resultSum += Val[index];
                if (String.Compare(Member[index], stopMember) == 0)
                {
                    break;
                }
                index++;
            }

            return resultSum;
        }
    }
}
