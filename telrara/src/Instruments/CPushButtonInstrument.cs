namespace telrara.Instruments
{
    /// <summary> An instrument run by a button or menu click. </summary>
    public class CPushButtonInstrument : CInstrument
    {
    }
}
