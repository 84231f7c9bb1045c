using System.Collections.Generic;

namespace EvsaNex
{
    /// <summary>
    /// Exposes multiple inventory items
    /// </summary>
    public interface IContainer: ISearchable
    {
        /// <summary>
        /// Names this source can supply, used to find which signs to update.
        /// </summary>
        HashSet<string> GetItemNames();
    }
}
