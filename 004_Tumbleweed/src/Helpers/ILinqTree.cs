/*
 * A tree walked with LINQ: the children and the parent of a node.
 */
using System.Collections.Generic;

namespace Tumbleweed.Helpers
{
    public interface ILinqTree<T>
    {
        IEnumerable<T> Children();
        T Parent { get; }
    }
}
