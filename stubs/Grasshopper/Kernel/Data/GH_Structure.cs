// Stand-in for Grasshopper (the visual-programming host): the data structure a parameter holds. Plain
// replacement, see README: one branch, no paths.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    /// <summary>Goo items in branches (one branch here); enumerates all items in order.</summary>
    public class GH_Structure<T> : IEnumerable<T> where T : IGH_Goo
    {
        private readonly List<List<T>> _branches = new List<List<T>> { new List<T>() };

        /// <summary>The branches.</summary>
        public IList<List<T>> Branches => _branches;

        /// <summary>Number of items (nulls included).</summary>
        public int DataCount => _branches.Sum(b => b.Count);

        /// <summary>True when there are no items.</summary>
        public bool IsEmpty => DataCount == 0;

        /// <summary>Adds an item.</summary>
        public void Append(T item)
        {
            _branches[0].Add(item);
        }

        /// <summary>Adds items.</summary>
        public void AppendRange(IEnumerable<T> items)
        {
            _branches[0].AddRange(items);
        }

        /// <summary>Removes all items.</summary>
        public void ClearData()
        {
            _branches.Clear();
            _branches.Add(new List<T>());
        }

        /// <inheritdoc/>
        public IEnumerator<T> GetEnumerator() => _branches.SelectMany(b => b).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
