/*
 * Holder of one undo record; the model groups these by transaction.
 */
namespace MementoPattern
{
    public class CCaretaker : ICaretaker
    {
        public CMemento Memento { get; set; }
    }
}
