/*
 * Immutable holder that stores three constructor arguments of different types and exposes each
 * through a read-only property.
 */
using System;

namespace testManaged
{
    public class TestClass6
    {
        public TestClass6(string param1, int param2, DateTime param3)
        {
            param1_ = param1;
            param2_ = param2;
            param3_ = param3;
        }

        public string Test1
        {
            get { return param1_; }
        }
        public int Test2
        {
            get { return param2_; }
        }
        public DateTime Test3
        {
            get { return param3_; }
        }

        /// <summary>
        /// These fields are assigned only in the constructor, so each property returns the value
        /// passed at construction.
        /// </summary>
        private string param1_;
        private int param2_;
        private DateTime param3_;
    }
}
