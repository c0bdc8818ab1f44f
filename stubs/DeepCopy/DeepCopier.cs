// Stand-in for the DeepCopy library: a deep copy that keeps the object's runtime type, handed on
// to the DeepCloner package.
using Force.DeepCloner;

namespace DeepCopy
{
    public static class DeepCopier
    {
        public static T Copy<T>(T source)
        {
            return source.DeepClone();
        }
    }
}
