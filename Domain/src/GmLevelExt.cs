/*
 * Checks permission by comparing GmLevel values: equal or higher passes.
 */
namespace Domain
{
    public static class GmLevelExt
    {
        public static bool HasPermission(this GmLevel level, GmLevel checkLevel)
        {
            return level >= checkLevel;
        }
    }
}
