using System.Collections.Generic;
using System.Linq;
using telrara.Buses;

namespace telrara.Instruments
{
    /// <summary>
    /// Holds the program's instruments: refreshes them when the current object or the model changes
    /// and runs an instrument by its type name on MessageDefinitions.RunInstrument.
    /// </summary>
    public class CInstrumentController
    {
        protected readonly List<IInstrument> _instruments = new List<IInstrument>();

        public IReadOnlyList<IInstrument> Instruments => _instruments;

        public void addInstrument(IInstrument instrument)
        {
            _instruments.Add(instrument);
        }

        /// <summary> Called once all instruments are added and linked. </summary>
        public virtual void initialize()
        {
            MessageBus.subscribeToMessage(MessageDefinitions.CursorChanged, _ => onCursorChanged());
            MessageBus.subscribeToMessage(MessageDefinitions.ModelChanged, _ => onCursorChanged());
            MessageBus.subscribeToMessage(MessageDefinitions.RunInstrument, arg => runInstrument(arg as string));
            afteractivateInstruments();
            onCursorChanged();
        }

        protected virtual void afteractivateInstruments()
        {
        }

        public void onCursorChanged()
        {
            foreach (var instrument in _instruments)
                instrument.onCursorChanged();
        }

        public bool runInstrument(string typeName)
        {
            var instrument = _instruments.FirstOrDefault(i => i.GetType().Name == typeName);
            instrument?.select();
            return instrument != null;
        }
    }
}
