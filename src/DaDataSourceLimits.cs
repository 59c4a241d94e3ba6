/*
 * Holds fixed request limits and two range checks, each accepting a count only when it lies
 * between one and its maximum, inclusive.
 */
namespace DorreVik.Addresses.DaData.Source
{
    /// <summary>
    /// Ограничения на запросы к источнику адресов.
    /// </summary>
    public static class DaDataSourceLimits
    {
        public const int MaxSuggestAddressCount = 20;
        public const int MaxCleanRows = 1;
        public const int MinSuggestQueryLength = 3;

        public static bool IsValidSuggestCount(int count)
        {
            return count > 0 && count <= MaxSuggestAddressCount;
        }

        public static bool IsValidCleanRowCount(int rows)
        {
            // With a maximum of 1, only exactly 1 passes.
            return rows > 0 && rows <= MaxCleanRows;
        }
    }
}
