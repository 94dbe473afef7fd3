using System;

namespace MineTro.Wpf.Effects
{
    /// <summary>
    /// Smooth 3D gradient noise. <see cref="Compute"/> sums <see cref="Octaves"/> layers: the first
    /// at <see cref="Frequency"/> and <see cref="Amplitude"/>, each further one at twice the
    /// frequency and <see cref="Persistence"/> times the amplitude of the one before.
    /// </summary>
    public class PerlinNoise3D
    {
        private readonly int[] permutation = new int[512];

        public PerlinNoise3D()
            : this(0)
        {
        }

        public PerlinNoise3D(int seed)
        {
            var random = new Random(seed);
            for (int i = 0; i < 256; i++)
                permutation[i] = i;
            for (int i = 255; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int swap = permutation[i];
                permutation[i] = permutation[j];
                permutation[j] = swap;
            }
            Array.Copy(permutation, 0, permutation, 256, 256);
            Frequency = 1;
            Amplitude = 1;
            Persistence = 0.5f;
            Octaves = 1;
        }

        public float Frequency { get; set; }

        public float Amplitude { get; set; }

        public float Persistence { get; set; }

        public int Octaves { get; set; }

        public float Compute(float x, float y, float z)
        {
            double sum = 0, frequency = Frequency, amplitude = Amplitude;
            for (int octave = 0; octave < Octaves; octave++)
            {
                sum += amplitude * Noise(x * frequency, y * frequency, z * frequency);
                frequency *= 2;
                amplitude *= Persistence;
            }
            return (float)sum;
        }

        /// <summary>
        /// Noise in about -1 to 1 at one point: the gradients of the surrounding lattice corners,
        /// blended with a smooth fade curve.
        /// </summary>
        private double Noise(double x, double y, double z)
        {
            int xi = (int)Math.Floor(x) & 255, yi = (int)Math.Floor(y) & 255, zi = (int)Math.Floor(z) & 255;
            x -= Math.Floor(x);
            y -= Math.Floor(y);
            z -= Math.Floor(z);
            double u = Fade(x), v = Fade(y), w = Fade(z);
            int a = permutation[xi] + yi, aa = permutation[a] + zi, ab = permutation[a + 1] + zi;
            int b = permutation[xi + 1] + yi, ba = permutation[b] + zi, bb = permutation[b + 1] + zi;
            return Lerp(w,
                Lerp(v, Lerp(u, Gradient(permutation[aa], x, y, z), Gradient(permutation[ba], x - 1, y, z)),
                        Lerp(u, Gradient(permutation[ab], x, y - 1, z), Gradient(permutation[bb], x - 1, y - 1, z))),
                Lerp(v, Lerp(u, Gradient(permutation[aa + 1], x, y, z - 1), Gradient(permutation[ba + 1], x - 1, y, z - 1)),
                        Lerp(u, Gradient(permutation[ab + 1], x, y - 1, z - 1), Gradient(permutation[bb + 1], x - 1, y - 1, z - 1))));
        }

        private static double Fade(double t)
        {
            return t * t * t * (t * (t * 6 - 15) + 10);
        }

        private static double Lerp(double t, double a, double b)
        {
            return a + t * (b - a);
        }

        /// <summary>
        /// The dot product of the offset with one of twelve edge directions of a cube, picked by
        /// the hash.
        /// </summary>
        private static double Gradient(int hash, double x, double y, double z)
        {
            int h = hash & 15;
            double u = h < 8 ? x : y;
            double v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
            return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
        }
    }
}
