using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using telrara.Model;
using telrara.Objects;

namespace telrara.Executors
{
    /// <summary>
    /// Creates model objects by class name: _types holds every non-abstract IObject class of the
    /// loaded assemblies (by short name). A created object gets the factory's Model and is
    /// initialised; adding it to the model is the caller's business.
    /// </summary>
    public class CObjectFactory
    {
        protected Dictionary<string, Type> _types = new Dictionary<string, Type>();

        public ITransactionModel Model { get; set; }

        public virtual void initialize()
        {
            _types.Clear();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                addTypes(assembly);
        }

        private void addTypes(Assembly assembly)
        {
            if (assembly.IsDynamic)
                return;
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            catch (Exception)
            {
                return;
            }
            foreach (var type in types)
            {
                try
                {
                    if (type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && typeof(IObject).IsAssignableFrom(type)
                        && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                        && !_types.ContainsKey(type.Name))
                        _types.Add(type.Name, type);
                }
                catch (Exception)
                {
                    // a type whose base classes cannot be loaded here is not creatable
                }
            }
        }

        public IObject createObject(string className)
        {
            return createObject(new CCreateObjectArgs { ClassName = className });
        }

        public virtual IObject createObject(CCreateObjectArgs args)
        {
            if (string.IsNullOrWhiteSpace(args?.ClassName))
                return null;
            if (!_types.ContainsKey(args.ClassName))
                initialize();
            if (!_types.TryGetValue(args.ClassName, out var type))
                return null;
            var obj = (IObject)Activator.CreateInstance(type, true);
            obj.Model = Model;
            obj.initialize();
            return obj;
        }
    }
}
