namespace zennoren.BaseClasses.TreeEvents
{
    /// <summary>
    /// A branching of an event tree; its children are the positive and negative branches.
    /// </summary>
    public interface ITreeBranching : ITreeElement
    {
    }
}
