/*
 * Byte-backed enums for event types; unnumbered EventCategoryType members count up from zero, so
 * M2M is 4.
 */
namespace TelbeTra.WebService
{
    public enum EventCategoryType : byte
    {
        Unspecified = 0,
        General,
        Environmental,
        Emergency,
        M2M
    }

    public enum EventValueType : byte
    {
        None = 0,
        Number = 1,
        Text = 2,
        Choice = 3
    }
}
