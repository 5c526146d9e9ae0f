namespace galsaRio.Logic
{
    public static class CoreEnum
    {
        /// <summary>
        /// The modes the navigation tree is built in, by name.
        /// </summary>
        public enum Actions
        {
            USERMGMNTGROUP
        }
    }
}
