using System.Runtime.CompilerServices;

namespace zennoren.BaseClasses.ConfigBusBuffers
{
    /// <summary>
    /// Буферизованные опции "Общие"
    /// </summary>
    public class CommonOptions : OptionsGroup
    {
        /// <summary>
        /// Масштабирования элементов управления, шрифтов и графических примитивов
        /// Применяется с перезагрузкой приложения
        /// </summary>
        public double UIScale { get; set; } = 1.0;

        /// <summary>
        /// The values are loaded from ConfigBus as soon as the object is constructed; the
        /// initializer values act as defaults.
        /// </summary>
        public CommonOptions() => Load();
    }
}
