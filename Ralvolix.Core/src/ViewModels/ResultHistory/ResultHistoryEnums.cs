/*
 * Load state of the result history list, and its sort order.
 */
namespace Ralvolix.Core.ViewModels.ResultHistory
{
    public enum ResultHistoryStatus
    {
        None,
        Loading
    }

    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
