namespace xcAdmin.UserControls
{
    public partial class xcTaxonomyGrid
    {
        protected Belvovan.Lib.xcGrid xcGrid1;
    }
}
