using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using telrara.Executors;
using telrara.Instruments;
using telrara.Model;

namespace telrara.Controllers
{
    /// <summary>
    /// Creates every non-abstract executor, instrument and view (internal ones too) of the given
    /// assemblies whose isCreatable() is true, initialises them, and links each component to the
    /// controls that its component names find.
    /// </summary>
    public static class CComponentRegistry
    {
        public static List<object> register(IEnumerable<Assembly> assemblies, IModel model, CInstrumentController instrumentController, Func<string, object> findControl)
        {
            var created = new List<object>();
            foreach (var type in assemblies.Distinct().SelectMany(loadableTypes).OrderBy(t => t.FullName))
            {
                if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                    continue;
                if (typeof(CExecutor).IsAssignableFrom(type))
                {
                    var executor = (CExecutor)Activator.CreateInstance(type, true);
                    if (!executor.isCreatable())
                        continue;
                    executor.Model = model;
                    executor.initialize();
                    created.Add(executor);
                }
                else if (typeof(IComponent).IsAssignableFrom(type))
                {
                    var component = (IComponent)Activator.CreateInstance(type, true);
                    if (!component.isCreatable())
                        continue;
                    component.Model = model;
                    component.initialize();
                    if (findControl != null)
                        foreach (var name in component.getComponentNames())
                        {
                            var control = findControl(name);
                            if (control != null)
                                component.linkWithControl(control);
                        }
                    if (component is IInstrument instrument)
                        instrumentController?.addInstrument(instrument);
                    created.Add(component);
                }
            }
            instrumentController?.initialize();
            return created;
        }

        private static IEnumerable<Type> loadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
