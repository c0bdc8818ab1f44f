// Stand-in for the MyBox utility library: ConditionalField, which shows a field in the inspector
// only while another field (or a method) has the given value. There is no inspector here.
using System;

namespace MyBox
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ConditionalFieldAttribute : Attribute
    {
        public ConditionalFieldAttribute(string fieldToCheck, bool inverse = false, params object[] compareValues)
        {
        }

        public ConditionalFieldAttribute(bool useMethod, string method, bool inverse = false)
        {
        }
    }
}
