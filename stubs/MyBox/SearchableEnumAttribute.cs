// Stand-in for the MyBox utility library: SearchableEnum, an inspector drop-down with a search
// box for an enum field. There is no inspector here.
using System;

namespace MyBox
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SearchableEnumAttribute : Attribute
    {
    }
}
