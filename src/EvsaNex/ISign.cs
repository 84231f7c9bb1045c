namespace EvsaNex
{
    /// <summary>
    /// Exposes assigned item capabilities e.g. changed/removed events
    /// </summary>
    public interface ISign: ISearchable
    {
        bool IsAssignedItem { get; }
        string ItemName { get; }
        /// <summary>
        /// Called to refresh the displayed count.
        /// </summary>
        void UpdateQty();
    }
}
