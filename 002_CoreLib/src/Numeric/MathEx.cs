/*
 * Computes simple statistics over double arrays: mean, population variance, standard deviation and
 * median. Each returns 0.0 for an empty array.
 */
using System;


namespace CoreLib.Numeric
{
    public static class MathEx
    {
        public static double GetAverage(double[] data)
        {
            int n = data.Length;
            if (n == 0)
                return 0.0;

            double average = 0.0;
            for (int i = 0; i < data.Length; i++)
                average += data[i];
            return average/n;
        }

        public static double GetVariance(double[] data)
        {
            return GetVariance(data, 0.0);
        }
        public static double GetVariance(double[] data, double avg)
        {
            int n = data.Length;
            if (n == 0)
                return 0.0;

            // An avg of exactly 0.0 is treated as not supplied, and the mean is computed from data
            // instead.
            if (avg == 0.0)
                avg = GetAverage(data);

            double sum = 0.0;
            for (int i = 0; i < n; i++)
                sum += Math.Pow(data[i] - avg, 2);

            // Divides by n, not n - 1. For {1, 2, 3} the mean is 2, the squared deviations sum to
            // 2, and the result is 2/3.
            return sum/n;
        }

        public static double GetStandardDeviation(double[] data)
        {
            return GetStandardDeviation(data, 0.0);
        }
        public static double GetStandardDeviation(double[] data, double avg)
        {
            return Math.Sqrt(GetVariance(data, avg));
        }

        public static double GetMedian(double[] data)
        {
            return GetMedian(data, false);
        }
        public static double GetMedian(double[] data, bool isArraySorted)
        {
            double median = 0.0;
            // A null or empty array gives 0.0.
            if (data != null && data.Length > 0)
            {
                if (data.Length == 1) median = data[0];
                else
                {
                    // Sorts the caller's array in place, so its order is changed after the call.
                    if (!isArraySorted) Array.Sort(data);

                    // For {4, 1, 3, 2}, sorted to {1, 2, 3, 4}, i1 is 2 and the median is (2 + 3)
                    // / 2 = 2.5. An odd length such as {3, 1, 2} takes the middle element, 2.
                    if (data.Length % 2 == 0) // is even
                    {
                        int i1 = data.Length / 2;
                        double v1 = data[i1 - 1];
                        double v2 = data[i1];
                        median = (v1 + v2) / 2.0;
                    }
                    else median = data[data.Length / 2];
                }
            }
            return median;
        }
    }
}
