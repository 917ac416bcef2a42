using telrara.Buses;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;

namespace zennoren.BaseClasses.ConfigBusBuffers
{
    /// <summary>
    /// Атрибут, обозначающий, что данное свойство не нужно автоматически сериализовывать вместе с группой настроек
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NotSerializingConfigProperty : Attribute
    {
    }

    /// <summary>
    /// Группа буферизованных опций
    /// </summary>
    public class OptionsGroup
    {
        /// <summary>
        /// Загрузить опции из ConfigBus, который сериализуется в config.cfg
        /// </summary>
        protected void Load()
        {
            // Берём все свойства без атрибута zennoren.BaseClasses.ConfigBusBuffers.NotSerializingConfigProperty
            var properties = this.GetType().GetProperties().Where(m => m.MemberType == MemberTypes.Property &&
                !m.CustomAttributes.Any(attr => attr.AttributeType == typeof(NotSerializingConfigProperty)));
            foreach (var property in properties)
            {
                // Берём значение свойства по умолчанию
                var defaultValue = property.GetValue(this);
                // Загружаем значение свойства из ConfigBus или берём значение по умолчанию
                property.SetValue(this, ConfigBus.getParameter<Object>(property.Name, defaultValue));
            }
        }

        /// <summary>
        /// Сохранить опции в ConfigBus, который сериализуется в config.cfg
        /// </summary>
        public void Save()
        {
            // Берём все свойства без атрибута zennoren.BaseClasses.ConfigBusBuffers.NotSerializingConfigProperty
            var properties = this.GetType().GetProperties().Where(m => m.MemberType == MemberTypes.Property &&
                !m.CustomAttributes.Any(attr => attr.AttributeType == typeof(NotSerializingConfigProperty)));
            // Сохраняем свойства в ConfigBus
            foreach (var property in properties)
                ConfigBus.setParameter(property.Name, property.GetValue(this));
        }
    }
}
