/*
 * Type-tests two objects together: returns true with both cast values only when item1 is T1 and
 * item2 is T2, and otherwise returns false with both outs at their defaults.
 */
namespace ELRITOR.Helpers
{
    internal static class MatchHelper
    {
        public static bool Match<T1, T2>(object item1, object item2, out T1 result1, out T2 result2)
        {
            result1 = default(T1);
            result2 = default(T2);
            if (item1 is T1 t1)
            {
                if (item2 is T2 t2)
                {
                    result1 = t1;
                    result2 = t2;
                    return true;
                }
            }

            return false;
        }
    }
}
