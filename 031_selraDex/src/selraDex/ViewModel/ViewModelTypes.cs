/*
 * Holds view-model type names as string constants.
 */
namespace selraDex.ViewModel
{
    public sealed class ViewModelTypes
    {
        public const string MainPageViewModel = "MainPageViewModel";
    }
}
