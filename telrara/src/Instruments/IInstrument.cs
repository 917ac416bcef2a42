/*
 * Contract for instruments, which CInstrumentController runs through select() by type name.
 */
using telrara.Controllers;

namespace telrara.Instruments
{
    public interface IInstrument : IComponent
    {
        void select();
        void UpdateState();
    }
}
