/*
 * Checks arguments against fixed expected values: each method returns true only when its parameter
 * equals, or for floating point comes within a tolerance of, the value the matching TestClass2
 * method returns, so a round trip of every supported type can be verified.
 */
using System;

namespace testManaged
{
    public class TestClass1
    {
        public bool TestBool(bool param)
        {
            return param;
        }

        public bool TestUInt8(byte param)
        {
            return (param == 254);
        }

        public bool TestUInt16(ushort param)
        {
            return (param == 65022);
        }

        public bool TestUInt32(uint param)
        {
            return (param == 4292739054);
        }

        public bool TestUInt64(ulong param)
        {
            return (param == 17270384936861171694);
        }

        public bool TestInt8(sbyte param)
        {
            return (param == (sbyte)-123);
        }

        public bool TestInt16(short param)
        {
            return (param == (short)-32700);
        }

        public bool TestInt32(int param)
        {
            return (param == -65700);
        }

        public bool TestInt64(long param)
        {
            return (param == -4294967296);
        }

        public bool TestDouble(double param)
        {
            // The double is compared within 1e-10 rather than with ==, so a small rounding
            // difference in the passed value still counts as a match.
            return (Math.Abs(param - 47110815.12345679) < 0.0000000001);
        }

        public bool TestSingle(float param)
        {
            // The float is widened to double and compared against a double literal, which a float
            // cannot hold exactly, so the looser 0.0001 tolerance absorbs the float's rounding.
            return (Math.Abs(param - 4711.0815) < 0.0001);
        }

        public bool TestDateTime(DateTime param)
        {
            // DateTime equality compares ticks only, so a value with a different Kind but the same
            // clock time still matches.
            return (param == new DateTime(1968, 4, 1, 12, 23, 15));
        }

        public bool TestChar(char param)
        {
            return (param == 'ü');
        }

        public bool TestString(string param)
        {
            return (param == "äöüßÄÖÜ");
        }

        public bool TestByteArray(byte[] param)
        {
            // Length is tested first; because && short-circuits, an array shorter than 10 returns
            // false before any out-of-range index is read.
            return (param.Length == 10
			        && param[0] == 0
			        && param[1] == 1
			        && param[2] == 2
			        && param[3] == 3
			        && param[4] == 4
			        && param[5] == 5
			        && param[6] == 6
			        && param[7] == 7
			        && param[8] == 8 
			        && param[9] == 9);
        }
    }
}
