/*
 * Eto tree-grid data store over a list of TreeGridItem rows, optionally filled from a sequence
 * when constructed.
 */
using Eto.Forms;
using System.Collections.Generic;

namespace Zaldetec.RH.UI
{
    public class TreeGridViewDataCollition<T> : DataStoreCollection<T>, ITreeGridStore<T> where T : TreeGridItem
    {
        public TreeGridViewDataCollition()
        {
        }

        public TreeGridViewDataCollition(IEnumerable<T> rooms)
        {
            AddRange(rooms);
        }
    }
}
