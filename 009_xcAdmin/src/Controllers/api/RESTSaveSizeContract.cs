namespace Belvovan.CommonCore.DataContracts.REST
{
    /// <summary>
    /// Body of api/Navigation/SaveSize: the user whose navigation panel size is stored, and the size.
    /// </summary>
    public class RESTSaveSizeContract
    {
        public string UserName { get; set; }
        public int height { get; set; }
        public int width { get; set; }
    }
}
