using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using telrara.Buses;
using telrara.Executors;
using telrara.Info;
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
            foreach (var type in assemblies.Distinct().SelectMany(loadableTypes).Where(isCreatableType).OrderBy(t => t.FullName))
            {
                try
                {
                    create(type, model, instrumentController, findControl, created);
                }
                catch (Exception ex) when (isMissingRuntimePart(ex) || ex is TargetInvocationException && isMissingRuntimePart(ex.InnerException))
                {
                    // A part that needs what this runtime lacks (WPF under Mono) is left out.
                    LogBus.addRecord(MessagePriority.Warning, type.FullName + ": " + ex.Message);
                }
            }
            instrumentController?.initialize();
            return created;
        }

        private static bool isMissingRuntimePart(Exception ex)
        {
            return ex is TypeLoadException || ex is System.IO.FileNotFoundException;
        }

        private static void create(Type type, IModel model, CInstrumentController instrumentController, Func<string, object> findControl, List<object> created)
        {
            if (typeof(CExecutor).IsAssignableFrom(type))
            {
                var executor = (CExecutor)Activator.CreateInstance(type, true);
                if (!executor.isCreatable())
                    return;
                executor.Model = model;
                executor.initialize();
                created.Add(executor);
            }
            // A view only shows the model in the window's controls: without a window there is none.
            else if (typeof(IComponent).IsAssignableFrom(type) && (findControl != null || typeof(IInstrument).IsAssignableFrom(type)))
            {
                var component = (IComponent)Activator.CreateInstance(type, true);
                if (!component.isCreatable())
                    return;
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

        /// <summary> A concrete executor or component with a parameterless constructor; a type whose base types do not load here (e.g. WPF under Mono) is not one. </summary>
        private static bool isCreatableType(Type type)
        {
            try
            {
                return !type.IsAbstract && !type.IsInterface && !type.ContainsGenericParameters
                    && (typeof(CExecutor).IsAssignableFrom(type) || typeof(IComponent).IsAssignableFrom(type))
                    && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
            }
            catch (Exception ex) when (isMissingRuntimePart(ex))
            {
                return false;
            }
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
