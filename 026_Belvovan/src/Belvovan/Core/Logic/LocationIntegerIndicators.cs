namespace Belvovan.Core.Logic
{
    /// <summary>
    /// Error ids passed to LoggingUtil.WriteTrace that tell which place in the code wrote a trace
    /// line; each is the number in its name.
    /// </summary>
    public static class LocationIntegerIndicators
    {
        public const int Line491 = 491;
        public const int Line492 = 492;
        public const int Line493 = 493;
    }
}
