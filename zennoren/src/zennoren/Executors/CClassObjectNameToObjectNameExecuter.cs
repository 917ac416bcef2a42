/*
 * Turns a class name into that class's default object name by creating a throwaway instance
 * through a factory that only instantiates registered types; when no instance can be made, the
 * class name itself is returned.
 */
namespace zennoren.Executors
{
    using telrara.Objects;
    using telrara.Executors;
    using zennoren.BaseClasses;
    using System;

    internal class CObjectFactoryNoModel : CObjectFactory
    {
        /// <summary>
        /// Returns null for null args, a blank or unregistered class name, or a constructor that
        /// throws; the exception is swallowed.
        /// </summary>
        public override IObject createObject(CCreateObjectArgs args)
        {
            if (args == null)
                return null;

            if (String.IsNullOrWhiteSpace(args.ClassName) ||
                !_types.ContainsKey(args.ClassName))
                return null;

            IObject newObject = null;
            try
            {
                newObject = (IObject)Activator.CreateInstance(_types[args.ClassName]);
            }
            catch (Exception)
            {
            }

            if (newObject == null)
                return null;

            return newObject;
        }
    }
    public class CClassObjectNameToObjectNameExecuter : CExecutor
    {
        private CObjectFactory _objectFactory;
        public override void initialize()
        {
            base.initialize();
            addOperationCode((int)zennoren.Info.ZennoRenQueryCode.CLASS_OBJECT_NAME_TO_OBJECT_NAME);

            // The factory is built here, so execute relies on initialize having run first.
            _objectFactory = new CObjectFactoryNoModel();
            _objectFactory.initialize();
        }
        public override bool isCreatable()
        {
            return true;
        }
        public override void execute(IQuery query)
        {
            if (query == null)
                return;

            // A missing ClassName parameter defaults to empty, and any name the factory cannot
            // create is echoed back unchanged as ObjectName.
            string className = query.getParameter<string>("ClassName", String.Empty);
            string objectName = className;

            IObject newObject = _objectFactory.createObject(className);
            if (newObject != null)
                objectName = newObject.getDefaultName();

            query.setParameter("ObjectName", objectName);
        }
    }
}
