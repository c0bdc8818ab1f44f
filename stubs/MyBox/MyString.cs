// Stand-in for the MyBox utility library: the string helper the app calls.
namespace MyBox
{
    public static class MyString
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
