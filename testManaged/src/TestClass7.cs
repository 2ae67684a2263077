/*
 * Joins an array of strings with a separator and splits a string back into parts on that
 * separator.
 */
using System;
using System.Linq;
using System.Text;

namespace testManaged
{
    class TestClass7
    {
        public string join(string[] values, string seperator)
        {
            StringBuilder builder = new StringBuilder();
            // An empty array yields an empty string, and a single element yields just that element
            // with no separator.
            if (values.Length > 0)
            {
                builder.Append(values[0]);
            }
            for (int i = 1; i < values.Length; ++i)
            {
                builder.Append(seperator);
                builder.Append(values[i]);
            }
            return builder.ToString();
        }

        public string[] split(string source, string seperator)
        {
            // StringSplitOptions.None keeps empty entries, so "a,,b" split on "," gives three
            // parts, with an empty one in the middle.
            return source.Split(new string[] { seperator }, StringSplitOptions.None);
        }
    }
}
