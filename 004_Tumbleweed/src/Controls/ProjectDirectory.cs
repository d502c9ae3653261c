/*
 * Provides a TreeView type that adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace Tumbleweed.Controls {
    public class ProjectDirectory : TreeView {
    }
}
