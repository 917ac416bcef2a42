using telrara.Buses;
using telrara.Objects;

namespace telrara.Model
{
    /// <summary> The model's current object. While locked, it keeps its object. </summary>
    public class CCursor
    {
        private IObject _object;

        public int LockCount { get; set; }

        public IObject Object
        {
            get => _object;
            set
            {
                if (LockCount > 0 || ReferenceEquals(_object, value))
                    return;
                _object = value;
                MessageBus.sendMessage(MessageDefinitions.CursorChanged, value);
            }
        }
    }
}
