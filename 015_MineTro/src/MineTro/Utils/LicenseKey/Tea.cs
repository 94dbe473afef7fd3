namespace MineTro.Utils.LicenseKey
{
    /// <summary>
    /// The Tiny Encryption Algorithm: 32 cycles on a block of two words with a four-word key.
    /// </summary>
    public static class Tea
    {
        private const uint Delta = 0x9E3779B9;

        public static void Code(uint[] v, uint[] k)
        {
            uint y = v[0], z = v[1], sum = 0;
            for (int n = 0; n < 32; n++)
            {
                sum += Delta;
                y += ((z << 4) + k[0]) ^ (z + sum) ^ ((z >> 5) + k[1]);
                z += ((y << 4) + k[2]) ^ (y + sum) ^ ((y >> 5) + k[3]);
            }
            v[0] = y;
            v[1] = z;
        }

        public static void Decode(uint[] v, uint[] k)
        {
            uint y = v[0], z = v[1], sum = unchecked(Delta * 32);
            for (int n = 0; n < 32; n++)
            {
                z -= ((y << 4) + k[2]) ^ (y + sum) ^ ((y >> 5) + k[3]);
                y -= ((z << 4) + k[0]) ^ (z + sum) ^ ((z >> 5) + k[1]);
                sum -= Delta;
            }
            v[0] = y;
            v[1] = z;
        }
    }
}
