/// <summary>
/// A navigation utilitiy used to navigate to a result object when the user clicks
/// on the result.
/// </summary>
namespace MineTro.Search
{
    /*
     * ISearchResultNavigator
     * Used to implement a mechanism to navigate to a result result window when the user hits the result.
     */
    public interface ISearchResultNavigator
    {
        // Determine whether it is possible to navigate to the given result
        // param:obj - the result to check
        bool CanNavigateTo(SearchResultDescriptor obj);

        // Navigate to a given result
        // param:obj - the search result to navigate to
        void NavigateTo(SearchResultDescriptor obj);
    }
}
