using System.Collections.Generic;

namespace GaldaVio.Communication
{
    /// <summary>
    ///     Helper class to compute the MD5 check-code for the encoding of output endpoint for SO master station IV.
    /// </summary>
    public static class MptPrinter
    {
        /// <summary>
        ///     Rotation amount of the first round of MD5, step 1.
        /// </summary>
        private const int S11 = 7;

        /// <summary>
        ///     Rotation amount of the first round of MD5, step 2.
        /// </summary>
        private const int S12 = 12;

        /// <summary>
        ///     Rotation amount of the first round of MD5, step 3.
        /// </summary>
        private const int S13 = 17;

        /// <summary>
        ///     Rotation amount of the first round of MD5, step 4.
        /// </summary>
        private const int S14 = 22;

        /// <summary>
        ///     Rotation amount of the second round of MD5, step 1.
        /// </summary>
        private const int S21 = 5;

        /// <summary>
        ///     Rotation amount of the second round of MD5, step 2.
        /// </summary>
        private const int S22 = 9;

        /// <summary>
        ///     Rotation amount of the second round of MD5, step 3.
        /// </summary>
        private const int S23 = 14;

        /// <summary>
        ///     Rotation amount of the second round of MD5, step 4.
        /// </summary>
        private const int S24 = 20;

        /// <summary>
        ///     Rotation amount of the third round of MD5, step 1.
        /// </summary>
        private const int S31 = 4;

        /// <summary>
        ///     Rotation amount of the third round of MD5, step 2.
        /// </summary>
        private const int S32 = 11;

        /// <summary>
        ///     Rotation amount of the third round of MD5, step 3.
        /// </summary>
        private const int S33 = 16;

        /// <summary>
        ///     Rotation amount of the third round of MD5, step 4.
        /// </summary>
        private const int S34 = 23;

        /// <summary>
        ///     Rotation amount of the fourth round of MD5, step 1.
        /// </summary>
        private const int S41 = 6;

        /// <summary>
        ///     Rotation amount of the fourth round of MD5, step 2.
        /// </summary>
        private const int S42 = 10;

        /// <summary>
        ///     Rotation amount of the fourth round of MD5, step 3.
        /// </summary>
        private const int S43 = 15;

        /// <summary>
        ///     Rotation amount of the fourth round of MD5, step 4.
        /// </summary>
        private const int S44 = 21;

        /// <summary>
        ///     The first initialization value of the MD5 state.
        /// </summary>
        private const uint A = 1732584193;

        /// <summary>
        ///     The second initialization value of the MD5 state.
        /// </summary>
        private const uint B = 4023233417;

        /// <summary>
        ///     The third initialization value of the MD5 state.
        /// </summary>
        private const uint C = 2562383102;

        /// <summary>
        ///     The fourth initialization value of the MD5 state.
        /// </summary>
        private const uint D = 271733878;

        /// <summary>
        ///     the decode process of MD5.
        /// </summary>
        /// <param name="output">Uint Array for the decoding.</param>
        /// <param name="input">Byte Array for the input.</param>
        /// <param name="len">len for the length of the uint.</param>
        private static void _decode(uint[] output, byte[] input, uint len)
        {
            uint j = 0;
            // len must be a multiple of 4 and no larger than input.Length, and output must hold
            // len/4 words. Otherwise indexing past the end throws IndexOutOfRangeException.
            for (uint i = 0; i < len; i += 4)
            {
                // Builds one little-endian word from four bytes: byte i is the low byte and byte
                // i+3 the high byte. S33 is 16 here, which is the shift for the third byte. Bytes
                // 0x01,0x02,0x03,0x04 give 0x04030201.
                output[j] = input[i] | ((uint) input[i + 1] << 8) | ((uint) input[i + 2] << S33) | ((uint) input[i + 3] << 24);
                j++;
            }
        }

        /// <summary>
        ///     The first class of uint operators.
        /// </summary>
        /// <param name="x">First element of the class.</param>
        /// <param name="y">Second element of the class.</param>
        /// <param name="z">Third element of the class.</param>
        /// <returns>The class as new unit.</returns>
        private static uint _f(uint x, uint y, uint z)
        {
            // For each bit, returns y where x is 1 and z where x is 0.
            return (x & y) | (~x & z);
        }

        /// <summary>
        ///     The second class of uint operators.
        /// </summary>
        /// <param name="x">First element of the class.</param>
        /// <param name="y">Second element of the class.</param>
        /// <param name="z">Third element of the class.</param>
        /// <returns>The class as new unit.</returns>
        private static uint _g(uint x, uint y, uint z)
        {
            // For each bit, returns x where z is 1 and y where z is 0.
            return (x & z) | (y & ~z);
        }

        /// <summary>
        ///     The third class of uint operators.
        /// </summary>
        /// <param name="x">First element of the class.</param>
        /// <param name="y">Second element of the class.</param>
        /// <param name="z">Third element of the class.</param>
        /// <returns>The class as new unit.</returns>
        private static uint _h(uint x, uint y, uint z)
        {
            return x ^ y ^ z;
        }

        /// <summary>
        ///     The fourth class of uint operators.
        /// </summary>
        /// <param name="x">First element of the class.</param>
        /// <param name="y">Second element of the class.</param>
        /// <param name="z">Third element of the class.</param>
        /// <returns>The class as new unit.</returns>
        private static uint _i(uint x, uint y, uint z)
        {
            // This is the only step function that complements its third argument before combining.
            return y ^ (x | ~z);
        }

        /// <summary>
        ///     The rotation of bitwise shift.
        /// </summary>
        /// <param name="x">Used For the left bitwise shift as new uint.</param>
        /// <param name="n">Used as the number of bitwise shift left and right.</param>
        /// <returns>The number x as new uint.</returns>
        private static uint _rotateLeft(uint x, int n)
        {
            // n must be between 1 and 31 to give a true rotation. For example, rotating 0x80000001
            // left by 1 gives 0x00000003.
            return (x << n) | (x >> (32 - n));
        }

        /// <summary>
        ///     The algorithm of the first round.
        /// </summary>
        /// <param name="a">Used for the sum of bitwise operations.</param>
        /// <param name="b">Second value used at first round.</param>
        /// <param name="c">Third value used at first round.</param>
        /// <param name="d">Fourth value used at first round.</param>
        /// <param name="x">The decoded input word of this step.</param>
        /// <param name="s">Number of bits to rotate left.</param>
        /// <param name="ac">Used as constant for the first round of md5.</param>
        private static void _ff(ref uint a, uint b, uint c, uint d, uint x, int s, uint ac)
        {
            // The additions wrap modulo 2^32. After the rotation, b is added, so every step
            // depends on the register updated just before it.
            a = a + _f(b, c, d) + x + ac;
            a = _rotateLeft(a, s);
            a = a + b;
        }

        /// <summary>
        ///     The algorithm of the second round.
        /// </summary>
        /// <param name="a">Used for the sum of bitwise operations.</param>
        /// <param name="b">Second value used at second round.</param>
        /// <param name="c">Third value used at second round.</param>
        /// <param name="d">Fourth value used at second round.</param>
        /// <param name="x">The decoded input word of this step.</param>
        /// <param name="s">Number of bits to rotate left.</param>
        /// <param name="ac">Used as constant for the second round of md5.</param>
        private static void _gg(ref uint a, uint b, uint c, uint d, uint x, int s, uint ac)
        {
            a = a + _g(b, c, d) + x + ac;
            a = _rotateLeft(a, s);
            a = a + b;
        }

        /// <summary>
        ///     The algorithm of the fourth round.
        /// </summary>
        /// <param name="a">Used for the sum of bitwise operations.</param>
        /// <param name="b">Second value used at fourth round.</param>
        /// <param name="c">Third value used at fourth round.</param>
        /// <param name="d">Fourth value used at fourth round.</param>
        /// <param name="x">The decoded input word of this step.</param>
        /// <param name="s">Number of bits to rotate left.</param>
        /// <param name="ac">Used as constant for the fourth round of md5.</param>
        private static void _ii(ref uint a, uint b, uint c, uint d, uint x, int s, uint ac)
        {
            a = a + _i(b, c, d) + x + ac;
            a = _rotateLeft(a, s);
            a = a + b;
        }

        /// <summary>
        ///     The parts for the algorithm of the third round.
        /// </summary>
        /// <param name="a">Used for the sum of bitwise operations.</param>
        /// <param name="b">Second value used at third round.</param>
        /// <param name="c">Third value used at third round.</param>
        /// <param name="d">Fourth value used at third round.</param>
        /// <param name="x">The decoded input word of this step.</param>
        /// <param name="s">Number of bits to rotate left.</param>
        /// <param name="ac">Used as constant for the third round of md5.</param>
        private static void _hh(ref uint a, uint b, uint c, uint d, uint x, int s, uint ac)
        {
            a = a + _h(b, c, d) + x + ac;
            a = _rotateLeft(a, s);
            a = a + b;
        }

        /// <summary>
        ///     The parts of md5 algorithm. The 64 input bytes are decoded into 16 words, run through the four MD5 rounds,
        ///     and the resulting state is folded into four output bytes.
        /// </summary>
        /// <param name="inputBlock">Byte array of the 64 chars result.</param>
        /// <param name="outputBlock">List that receives the four check bytes.</param>
        private static void _transform(byte[] inputBlock, IList<byte> outputBlock)
        {
            // The state always starts from the fixed values A to D, so the same 64-byte input
            // always gives the same four bytes.
            uint a = A;
            uint b = B;
            uint c = C;
            uint d = D;
            var x = new uint[16];
            // The transform always reads exactly 64 bytes, so inputBlock must be at least 64 bytes
            // long.
            _decode(x, inputBlock, 64);
            /* Round 1 */
            _ff(ref a, b, c, d, x[0], S11, 0xd76aa478); /* 1 */
            _ff(ref d, a, b, c, x[1], S12, 0xe8c7b756); /* 2 */
            _ff(ref c, d, a, b, x[2], S13, 0x242070db); /* 3 */
            _ff(ref b, c, d, a, x[3], S14, 0xc1bdceee); /* 4 */
            _ff(ref a, b, c, d, x[4], S11, 0xf57c0faf); /* 5 */
            _ff(ref d, a, b, c, x[5], S12, 0x4787c62a); /* 6 */
            _ff(ref c, d, a, b, x[6], S13, 0xa8304613); /* 7 */
            _ff(ref b, c, d, a, x[7], S14, 0xfd469501); /* 8 */
            _ff(ref a, b, c, d, x[8], S11, 0x698098d8); /* 9 */
            _ff(ref d, a, b, c, x[9], S12, 0x8b44f7af); /* 10 */
            _ff(ref c, d, a, b, x[10], S13, 0xffff5bb1); /* 11 */
            _ff(ref b, c, d, a, x[11], S14, 0x895cd7be); /* 12 */
            _ff(ref a, b, c, d, x[12], S11, 0x6b901122); /* 13 */
            _ff(ref d, a, b, c, x[13], S12, 0xfd987193); /* 14 */
            _ff(ref c, d, a, b, x[14], S13, 0xa679438e); /* 15 */
            _ff(ref b, c, d, a, x[15], S14, 0x49b40821); /* 16 */

            /* Round 2 */
            _gg(ref a, b, c, d, x[1], S21, 0xf61e2562); /* 17 */
            _gg(ref d, a, b, c, x[6], S22, 0xc040b340); /* 18 */
            _gg(ref c, d, a, b, x[11], S23, 0x265e5a51); /* 19 */
            _gg(ref b, c, d, a, x[0], S24, 0xe9b6c7aa); /* 20 */
            _gg(ref a, b, c, d, x[5], S21, 0xd62f105d); /* 21 */
            _gg(ref d, a, b, c, x[10], S22, 0x2441453); /* 22 */
            _gg(ref c, d, a, b, x[15], S23, 0xd8a1e681); /* 23 */
            _gg(ref b, c, d, a, x[4], S24, 0xe7d3fbc8); /* 24 */
            _gg(ref a, b, c, d, x[9], S21, 0x21e1cde6); /* 25 */
            _gg(ref d, a, b, c, x[14], S22, 0xc33707d6); /* 26 */
            _gg(ref c, d, a, b, x[3], S23, 0xf4d50d87); /* 27 */
            _gg(ref b, c, d, a, x[8], S24, 0x455a14ed); /* 28 */
            _gg(ref a, b, c, d, x[13], S21, 0xa9e3e905); /* 29 */
            _gg(ref d, a, b, c, x[2], S22, 0xfcefa3f8); /* 30 */
            _gg(ref c, d, a, b, x[7], S23, 0x676f02d9); /* 31 */
            _gg(ref b, c, d, a, x[12], S24, 0x8d2a4c8a); /* 32 */

            /* Round 3 */
            _hh(ref a, b, c, d, x[5], S31, 0xfffa3942); /* 33 */
            _hh(ref d, a, b, c, x[8], S32, 0x8771f681); /* 34 */
            _hh(ref c, d, a, b, x[11], S33, 0x6d9d6122); /* 35 */
            _hh(ref b, c, d, a, x[14], S34, 0xfde5380c); /* 36 */
            _hh(ref a, b, c, d, x[1], S31, 0xa4beea44); /* 37 */
            _hh(ref d, a, b, c, x[4], S32, 0x4bdecfa9); /* 38 */
            _hh(ref c, d, a, b, x[7], S33, 0xf6bb4b60); /* 39 */
            _hh(ref b, c, d, a, x[10], S34, 0xbebfbc70); /* 40 */
            _hh(ref a, b, c, d, x[13], S31, 0x289b7ec6); /* 41 */
            _hh(ref d, a, b, c, x[0], S32, 0xeaa127fa); /* 42 */
            _hh(ref c, d, a, b, x[3], S33, 0xd4ef3085); /* 43 */
            _hh(ref b, c, d, a, x[6], S34, 0x4881d05); /* 44 */
            _hh(ref a, b, c, d, x[9], S31, 0xd9d4d039); /* 45 */
            _hh(ref d, a, b, c, x[12], S32, 0xe6db99e5); /* 46 */
            _hh(ref c, d, a, b, x[15], S33, 0x1fa27cf8); /* 47 */
            _hh(ref b, c, d, a, x[2], S34, 0xc4ac5665); /* 48 */

            /* Round 4 */
            _ii(ref a, b, c, d, x[0], S41, 0xf4292244); /* 49 */
            _ii(ref d, a, b, c, x[7], S42, 0x432aff97); /* 50 */
            _ii(ref c, d, a, b, x[14], S43, 0xab9423a7); /* 51 */
            _ii(ref b, c, d, a, x[5], S44, 0xfc93a039); /* 52 */
            _ii(ref a, b, c, d, x[12], S41, 0x655b59c3); /* 53 */
            _ii(ref d, a, b, c, x[3], S42, 0x8f0ccc92); /* 54 */
            _ii(ref c, d, a, b, x[10], S43, 0xffeff47d); /* 55 */
            _ii(ref b, c, d, a, x[1], S44, 0x85845dd1); /* 56 */
            _ii(ref a, b, c, d, x[8], S41, 0x6fa87e4f); /* 57 */
            _ii(ref d, a, b, c, x[15], S42, 0xfe2ce6e0); /* 58 */
            _ii(ref c, d, a, b, x[6], S43, 0xa3014314); /* 59 */
            _ii(ref b, c, d, a, x[13], S44, 0x4e0811a1); /* 60 */
            _ii(ref a, b, c, d, x[4], S41, 0xf7537e82); /* 61 */
            _ii(ref d, a, b, c, x[11], S42, 0xbd3af235); /* 62 */
            _ii(ref c, d, a, b, x[2], S43, 0x2ad7d2bb); /* 63 */
            _ii(ref b, c, d, a, x[9], S44, 0xeb86d391); /* 64 */

            // Adds the starting state back to the mixed state, as in the MD5 block step. uint
            // arithmetic wraps modulo 2^32 instead of throwing, because the project does not
            // enable checked arithmetic.
            a += A;
            b += B;
            c += C;
            d += D;

            // Each output byte XORs one byte from each of the four final state words, taking a
            // different byte position from each. The (byte) cast keeps only the low eight bits, so
            // the shifted words contribute bits 24-31, 16-23 and 8-15, plus bits 0-7 of the fourth
            // word. Changing any shift or word choice changes the check code.
            outputBlock[0] = (byte) (((a >> 24) ^ (d >> 16) ^ (c >> 8) ^ (d & 0xFF)));
            outputBlock[1] = (byte) (((b >> 24) ^ (a >> 16) ^ (d >> 8) ^ (c & 0xFF)));
            outputBlock[2] = (byte) (((c >> 24) ^ (b >> 16) ^ (a >> 8) ^ (b & 0xFF)));
            outputBlock[3] = (byte) (((d >> 24) ^ (c >> 16) ^ (b >> 8) ^ (a & 0xFF)));
        }

        /// <summary>
        ///     Computes the comm check and returns it.
        /// </summary>
        /// <param name="b">Array of bytes, contains the header information of the package.</param>
        /// <param name="out">Array of bytes that receives the four check bytes.</param>
        public static void CommCheck(byte[] b, byte[] @out)
        {
            // 64-byte check-code key (placeholder; supply the device key here)
            var key = new byte[64];

            // Each byte of the mixed block is the key byte XORed with a header byte. The key stays
            // fixed, so only the header changes the result.
            var input = new byte[64];
            for (byte i = 0; i < 64; i++)
            {
                // b[i % 4] repeats the four header bytes across all 64 positions, so b needs at
                // least four bytes. Only b[0..3] affect the result. The XOR of two bytes always
                // fits in a byte, so ToByte never throws here.
                input[i] = System.Convert.ToByte(key[i] ^ b[i % 4]);
            }

            // @out needs room for at least four bytes, because _transform writes indexes 0 to 3
            // and nothing else.
            _transform(input,
                       @out); // fills "out" instead of returning the bytes in a new byte array on purpose
        }
    }
}
