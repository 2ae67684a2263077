/*
 * Holds one settable string property that the constructor sets to "world".
 */
namespace testManaged
{
    public class TestClass3
    {
        public TestClass3()
        {
            TestProperty = "world";
        }

        public string TestProperty { get; set; }
    }
}
