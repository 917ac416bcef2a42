using telrara.Objects;
using zennoren.BaseClasses.TreeEvents;

namespace zennoren.Executors.ObjectExtentions
{
    /// <summary>
    /// Builds event-tree branches: a new node of the class under the parent, on the parent's
    /// positive (Yes) or negative (No) output.
    /// </summary>
    public static class IObjectExtentions
    {
        public static IObject AddBranch(IObject parent, string className, bool toPositiveBranch = true)
        {
            var branch = Utils.CreateObject(className, parent);
            if (branch is ITreeElement element)
                element.IsOnPositiveBranch = toPositiveBranch;
            return branch;
        }

        public static IObject AddToNegativeBranch(IObject parent, string className)
        {
            return AddBranch(parent, className, false);
        }
    }
}
