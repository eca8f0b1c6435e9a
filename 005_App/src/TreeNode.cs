/*
 * Mutable tree node holding argument objects and child nodes; the parameterless constructor starts
 * both lists empty.
 */
using System.Collections.Generic;

sealed class TreeNode {
    public IReadOnlyList<object> Arguments;
    public IReadOnlyList<TreeNode> Children;
    public TreeNode() {
        Arguments = [];
        Children = [];
    }
    public TreeNode(IReadOnlyList<object> arguments, IReadOnlyList<TreeNode> children) {
        Arguments = arguments;
        Children = children;
    }
}
