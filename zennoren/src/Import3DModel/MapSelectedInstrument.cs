/*
 * Selectable map instruments; None is zero and so the default value.
 */
namespace Import3DModel
{
    public enum MapSelectedInstrument
    {
        None, Scale, North
    }
}
