/*
 * Returns inout1's original value, sets inout1 to in1 followed by that value, and sets output to
 * in1.
 */
namespace testManaged
{
    public class TestClass4
    {
        public string GetSomeData(string in1, ref string inout1, out string output)
        {
            string ret = inout1;
            
            inout1 = in1 + inout1;
            output = in1;
            
            return ret;
        }
    }
}
