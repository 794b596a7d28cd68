using UnityEngine;

namespace DalvaRen
{
    /// <summary>
    /// Estimates acceleration from the last five velocity samples stored in a ring.
    /// </summary>
    public class AccEstimator
    {
        public const int AverageFrames = 5;
        Vector3[] velocitySamples = new Vector3[AverageFrames];
        int sampleCount;

        public void AddSample(Vector3 sample)
        {
            // Writes wrap modulo 5, so only the newest five samples are kept.
            velocitySamples[sampleCount % velocitySamples.Length] = sample;
            sampleCount++;
        }

        public void Reset()
        {
            sampleCount = 0;
        }

        public Vector3 GetAcceleration()
        {
            Vector3 acc = Vector3.zero;
            int count = 0;
            // Sums differences of neighbouring samples over the window; with 5 samples, i runs
            // from n-4 to n-1, so the newest sample is the last one taken.
            for (int i = 1 + sampleCount - velocitySamples.Length; i < sampleCount; i++)
            {
                // Skips i below 1 so the early windows never read unwritten slots.
                if (i >= 1)
                {
                    int prev1 = i - 1;
                    int prev2 = i;
                    Vector3 vel1 = velocitySamples[prev1 % velocitySamples.Length];
                    Vector3 vel2 = velocitySamples[prev2 % velocitySamples.Length];
                    acc += vel2 - vel1;
                    count++;
                }

            }
            // Divides by the frame time of all the differences summed.
            acc *= count > 0 ? 1.0f / (count * Time.deltaTime) : 0f;
            return acc;
        }
    }
}
