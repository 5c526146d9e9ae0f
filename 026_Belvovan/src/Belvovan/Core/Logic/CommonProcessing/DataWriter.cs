/*
 * Three enums with explicit values: visibility levels 0 to 5, profile modification kinds, and
 * MB/GB storage units.
 */
namespace Belvovan.Core.Logic.CommonProcessing
{
    public enum PIIItemVisibility
    {
        Standard = 0,
        Private = 1,
        Public = 2,
        ReadOnly = 3,
        Global = 4,
        BuiltIn = 5
    }

    public enum ProfileModificationType
    {
        /// <summary>
        /// Starts at 1, so the default value 0 names no member.
        /// </summary>
        Creation = 1,
        Change = 2,
        Revert = 3
    }

    public enum DataStorageUnit
    {
        MB = 0,
        GB = 1
    }
}
