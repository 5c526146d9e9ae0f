/*
 * Gives bindings one shared resource instance and sets its culture from the current thread when
 * none is set.
 */
namespace selraDex.Resources
{
    public class LocalizedStrings
    {
        public LocalizedStrings() { }

        private static xcUIResource xcresource = new xcUIResource();

        public xcUIResource xcUIResource
        {
            get
            {
                if (xcUIResource.Culture == null)
                    xcUIResource.Culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                    
                return xcresource;
            }
        }
    }
}
