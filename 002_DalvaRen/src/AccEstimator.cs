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
            // Sums differences of neighbouring samples over the window; with 5 samples, i runs
            // from n-3 to n-1.
            for (int i = 2 + sampleCount - velocitySamples.Length; i < sampleCount; i++)
            {
                // Skips i below 2 so the early windows never read unwritten slots.
                if (i >= 2)
                {
                    int prev1 = i - 2;
                    int prev2 = i - 1;
                    Vector3 vel1 = velocitySamples[prev1 % velocitySamples.Length];
                    Vector3 vel2 = velocitySamples[prev2 % velocitySamples.Length];
                    acc += vel2 - vel1;
                }

            }
            // Divides by one frame time.
            acc *= 1.0f / Time.deltaTime;
            return acc;
        }
    }
}
