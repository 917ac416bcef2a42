using telrara.Buses;
using telrara.Controllers;
using telrara.Model;
using telrara.Objects;
using zennoren.BaseClasses;

namespace zennoren.Tests.Executors
{
    /// <summary>
    /// The program's model with every executor registered as the start does, and a plant built
    /// the way the instruments build it: objects created by class name under their parents. (The
    /// program assembly is named through a non-WPF type: App cannot load under Mono.)
    /// </summary>
    public class ExecutorsModel
    {
        public readonly zennoren.Model.CZennoRenTransactionModel Model = new zennoren.Model.CZennoRenTransactionModel();
        public readonly IFactory Factory;

        public ExecutorsModel()
        {
            ParameterBus.setParameter("Model", Model);
            ParameterBus.setParameter("Library3DModelsFolder", System.IO.Path.GetTempPath());
            CComponentRegistry.register(new[] { typeof(zennoren.Model.CZennoRenTransactionModel).Assembly, typeof(CTransactionModel).Assembly }, Model, null, null);
            Factory = (IFactory)add("CFactory", null);
            foreach (var manager in new[] { "CSubstanceManager", "CZonesManager", "CApparatesManager", "CPeopleManager", "CResultsManager" })
                add(manager, Factory);
        }

        public IObject add(string className, IObject parent) => Utils.CreateObject(className, parent);

        public T add<T>(string className, IObject parent) => (T)add(className, parent);

        public IObject manager<T>() => Factory.getDirectChildCast<T>() as IObject;

        public static telrara.Executors.IQuery send(int code, params object[] nameValues)
        {
            var query = new telrara.Executors.CQuery(code);
            for (var i = 0; i < nameValues.Length; i += 2)
                query.setParameter((string)nameValues[i], nameValues[i + 1]);
            return MessageBus.sendQuery(query);
        }

        public static int code(zennoren.Info.ZennoRenQueryCode code) => (int)code;
    }
}
