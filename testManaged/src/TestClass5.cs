/*
 * Static members only: a function that prefixes its argument with fixed text, and a string
 * property shared by all callers.
 */
namespace testManaged
{
    public class TestClass5
    {
        public static string AStaticFunction(string give)
        {
            return "She gave me " + give;
        }

        public static string Test { get; set; }
    }
}
