namespace MementoPattern
{
    /// <summary> Holds one undo record. </summary>
    public interface ICaretaker
    {
        CMemento Memento { get; set; }
    }
}
