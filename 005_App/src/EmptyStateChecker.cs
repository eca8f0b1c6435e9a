/// <summary>
/// Reports whether a TreeNode holds nothing: a null node, or a node with no arguments and no
/// children, counts as empty.
/// </summary>
internal sealed class EmptyStateChecker
{
    public TreeNode Model;

    public EmptyStateChecker()
    {
        Model = new TreeNode();
    }

    public EmptyStateChecker(TreeNode node)
    {
        Model = node;
    }

    public bool IsEmpty()
    {
        if (Model is not null)
        {
            if (Model.Arguments.Count != 0)
            {
                return false;
            }

            return Model.Children.Count == 0;
        }

        return true;
    }
}
