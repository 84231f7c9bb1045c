using UnityEngine;

namespace EvsaNex
{
    /// <summary>
    /// Exposes searchable inventory functionality
    /// </summary>
    public interface ISearchable
    {
        /// <summary>
        /// Zero when the item is not present.
        /// </summary>
        int GetItemAmount(string itemName);
        Piece Piece { get; }
        Vector3 Position { get; }
    }
}
