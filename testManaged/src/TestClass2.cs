/*
 * Returns fixed values of each supported type, the same constants TestClass1 accepts, so a caller
 * can read them back and check them. Each method takes no input and has no state.
 */
using System;

namespace testManaged
{
    public class TestClass2
    {
        public bool TestBool()
        {
            return true;
        }

        public byte TestUInt8()
        {
            return (byte)254;
        }

        public ushort TestUInt16()
        {
            return (ushort)65022;
        }

        public uint TestUInt32()
        {
            return 4292739054;
        }

        public ulong TestUInt64()
        {
            return 17270384936861171694;
        }

        public sbyte TestInt8()
        {
            return (sbyte)-123;
        }

        public short TestInt16()
        {
            return (short)-32700;
        }

        public int TestInt32()
        {
            return -65700;
        }

        public long TestInt64()
        {
            return -4294967296;
        }

        public double TestDouble()
        {
            // Same literal TestClass1.TestDouble compares against; the rounding applied when it is
            // stored is why that check uses a tolerance.
            return 47110815.12345679;
        }

        public float TestSingle()
        {
            // The f suffix makes this a float literal, so it is rounded to single precision.
            return 4711.0815f;
        }

        public DateTime TestDateTime()
        {
            return new DateTime(1968, 4, 1, 12, 23, 15);
        }

        public char TestChar()
        {
            return 'ü';
        }

        public string TestString()
        {
            return "äöüßÄÖÜ";
        }

        public byte[] TestByteArray()
        {
            byte[] array = new byte[10];
            // Fills index i with i, giving 0 through 9, the exact contents
            // TestClass1.TestByteArray requires.
            for (int i = 0; i < 10; ++i) 
            {
                array[i] = (byte)i;
            }
            return array;
        }
    }
}
