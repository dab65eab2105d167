using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrodex.Core
{
    public class FindZScorePeaks
    {
        /// <summary>
        /// Flags each point as +1 or -1 when it differs from the mean of the recent filtered values
        /// by more than threshold standard deviations, and 0 otherwise. Entries before lag - 1 stay
        /// 0 in every output. lag must be between 1 and input.Count, or the seed index is out of
        /// range.
        /// </summary>
        public static ZScoreOutput StartAlgo(List<double> input, int lag, double threshold, double influence)
        {
            var signals = new int[input.Count];
            double[] filteredY = input.ToArray();
            double[] avgFilter = new double[input.Count];
            double[] stdFilter = new double[input.Count];

            List<double> loopList = filteredY.Take(lag).ToList();
            avgFilter[lag - 1] = Mean(loopList);
            stdFilter[lag - 1] = StdDev(loopList);

            for (int i = lag; i < input.Count; i++)
            {
                // A zero standard deviation, such as a flat series, flags any change at all.
                if (Math.Abs(input[i] - avgFilter[i - 1]) > threshold * stdFilter[i - 1])
                {
                    // if positive
                    if (input[i] > avgFilter[i - 1])
                    {
                        signals[i] = +1;
                    }
                    else
                    {
                        signals[i] = -1;
                    }
                    // influence sets how far a flagged point moves the baseline. With 0 the
                    // previous filtered value is kept, and with 1 the raw value is used.
                    filteredY[i] = influence * input[i] + (1 - influence) * filteredY[i - 1];
                }
                else
                {
                    // if not a signal then assign zero
                    signals[i] = 0;
                    filteredY[i] = input[i];
                }

                // The average and standard deviation are based on past lag observations                
                // This window covers lag + 1 filtered values ending at i, one more than the seed
                // window.
                List<double> loop = filteredY.Skip(i - lag).Take(lag + 1).ToList();
                avgFilter[i] = Mean(loop);
                stdFilter[i] = StdDev(loop);
            }

            return new ZScoreOutput()
            {
                input = input,
                avgFilter = new List<double>(avgFilter),
                signals = new List<int>(signals),
                filtered_stddev = new List<double>(stdFilter),
            };
        }


        /// <summary>
        /// An empty or null list gives 0.
        /// </summary>
        private static double Mean(List<double> list)
        {
            var mean = 0.0;
            if (list != null && list.Count() > 0)
            {
                mean = list.Average();
            }
            return mean;
        }

        // Takes a list of double and calculates standard deviation; fewer than two values give 0
        public static double StdDev(List<double> values)
        {
            double ret = 0;
            if (values != null && values.Count() > 1)
            {
                //Compute the Average
                double avg = values.Average();
                //Perform the Sum of (value-avg)_2_2
                double sum = values.Sum(d => Math.Pow(d - avg, 2));
                //Put it all together
                ret = Math.Sqrt((sum) / (values.Count() - 1));
            }
            return ret;
        }





    }
}
