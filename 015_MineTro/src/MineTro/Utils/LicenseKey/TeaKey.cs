/*
 * Encrypts and decrypts 8-byte and 15-byte blocks in place with Tea, keyed by four words taken
 * from a passphrase. The constructor turns the passphrase into KeyWords once. Every block method
 * then reads two words from the buffer with ByteConversion, passes them to Tea and writes the
 * results back at the same offsets. The 15-byte methods chain four overlapping 8-byte passes, and
 * Decrypt15 must undo them in exactly the reverse order.
 */
namespace MineTro.Utils.LicenseKey
{
    using System.Text;

    public class TeaKey
    {
        internal uint[] KeyWords;

        public TeaKey(string sentence)
        {
            this.KeyWords = new uint[4];

            // A null passphrase returns early and leaves all four words at their default.
            if (sentence == null)
            {
                return;
            }

            // Only the first 16 ASCII bytes count, and a shorter passphrase leaves the rest of sen
            // as zero, so "ab" gives bytes 97 and 98 followed by fourteen zeros.
            byte[] sen = new byte[16];
            byte[] secret = Encoding.ASCII.GetBytes(sentence);

            for (int i = 0; i < secret.Length && i < 16; i++)
            {
                sen[i] = secret[i];
            }

            for (int i = 0; i < 4; i++)
            {
                this.KeyWords[i] = ByteConversion.ToUint(sen, i * 4);
            }
        }

        public void Encrypt8(byte[] buf, int offset)
        {
            // The caller must supply at least offset + 8 bytes, and the block is changed in place.
            uint[] v = new uint[] { ByteConversion.ToUint(buf, offset), ByteConversion.ToUint(buf, offset + 4) };
            Tea.Code(v, this.KeyWords);
            ByteConversion.ToBytes(v[0], buf, offset);
            ByteConversion.ToBytes(v[1], buf, offset + 4);
        }

        public void Decrypt8(byte[] buf, int offset)
        {
            uint[] v = new uint[] { ByteConversion.ToUint(buf, offset), ByteConversion.ToUint(buf, offset + 4) };
            Tea.Decode(v, this.KeyWords);
            ByteConversion.ToBytes(v[0], buf, offset);
            ByteConversion.ToBytes(v[1], buf, offset + 4);
        }

        public void Decrypt15(byte[] buf)
        {
            uint[] v = new uint[2];

            // These steps undo Encrypt15's last pass first and its first pass last. Because the
            // passes overlap, swapping any two of them gives wrong plaintext.
            v[0] = ByteConversion.ToUint(buf, 3);
            v[1] = ByteConversion.ToUint(buf, 11);
            Tea.Decode(v, this.KeyWords);
            ByteConversion.ToBytes(v[0], buf, 3);
            ByteConversion.ToBytes(v[1], buf, 11);

            v[0] = ByteConversion.ToUint(buf, 0);
            v[1] = ByteConversion.ToUint(buf, 7);
            Tea.Decode(v, this.KeyWords);
            ByteConversion.ToBytes(v[0], buf, 0);
            ByteConversion.ToBytes(v[1], buf, 7);

            v[0] = ByteConversion.ToUint(buf, 7);
            v[1] = ByteConversion.ToUint(buf, 11);
            Tea.Decode(v, this.KeyWords);
            ByteConversion.ToBytes(v[0], buf, 7);
            ByteConversion.ToBytes(v[1], buf, 11);

            v[0] = ByteConversion.ToUint(buf, 0);
            v[1] = ByteConversion.ToUint(buf, 4);
            Tea.Decode(v, this.KeyWords);
            ByteConversion.ToBytes(v[0], buf, 0);
            ByteConversion.ToBytes(v[1], buf, 4);
        }

        public void Encrypt15(byte[] buf)
        {
            // The passes cover bytes 0-7, then 7-14, then 0-3 with 7-10, then 3-6 with 11-14. So
            // buf needs 15 bytes, and each byte goes through at least two passes, for example byte
            // 7 through the first three.
            uint[] v = new uint[] { ByteConversion.ToUint(buf, 0), ByteConversion.ToUint(buf, 4) };
            Tea.Code(v, this.KeyWords);
            ByteConversion.ToBytes(v[0], buf, 0);
            ByteConversion.ToBytes(v[1], buf, 4);

            v[0] = ByteConversion.ToUint(buf, 7);
            v[1] = ByteConversion.ToUint(buf, 11);
            Tea.Code(v, this.KeyWords);
            ByteConversion.ToBytes(v[0], buf, 7);
            ByteConversion.ToBytes(v[1], buf, 11);

            v[0] = ByteConversion.ToUint(buf, 0);
            v[1] = ByteConversion.ToUint(buf, 7);
            Tea.Code(v, this.KeyWords);
            ByteConversion.ToBytes(v[0], buf, 0);
            ByteConversion.ToBytes(v[1], buf, 7);

            v[0] = ByteConversion.ToUint(buf, 3);
            v[1] = ByteConversion.ToUint(buf, 11);
            Tea.Code(v, this.KeyWords);
            ByteConversion.ToBytes(v[0], buf, 3);
            ByteConversion.ToBytes(v[1], buf, 11);
        }
    }
}
