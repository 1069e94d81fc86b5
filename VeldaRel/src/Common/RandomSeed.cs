using System;
using System.Security.Cryptography;

namespace VeldaRel.Common
{
    public class RandomSeed
    {
        public static int GetSeed()
        {
            byte[] bytes = new byte[4];
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            rng.GetBytes(bytes);
            // Any int value can come out, including zero and negative numbers.
            return BitConverter.ToInt32(bytes, 0);
        }
    }
}
