using System.Linq;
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
            EyeShotEntityHelper.Initialize(new devDept.Eyeshot.Model());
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

        /// <summary> Sends the query and waits for the executor's closing ModelChanged (the calculation runs asynchronously). </summary>
        public static bool sendAndWait(zennoren.Info.ZennoRenQueryCode code)
        {
            using (var done = new System.Threading.ManualResetEventSlim())
            {
                var handler = MessageBus.subscribeToMessage(MessageDefinitions.ModelChanged, _ => done.Set());
                try
                {
                    // Off xunit's synchronization context, so the executor's await resumes on the pool.
                    System.Threading.Tasks.Task.Run(() => send((int)code)).Wait();
                    return done.Wait(20000);
                }
                finally
                {
                    MessageBus.unsubscribeFromMessage(MessageDefinitions.ModelChanged, handler);
                }
            }
        }

        /// <summary> The climate of a city of the shipped database, set on the plant as the climate dialog sets it. </summary>
        public void setClimate(string city)
        {
            System.Collections.Generic.Dictionary<string, double> values;
            using (var db = new zennoren.DB_SQLITE.CZennoRenClimateDBSQLITE())
            {
                db.Open(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(GetType().Assembly.Location), "data", "db"));
                values = db.GetClimate(city);
            }
            var climate = (IClimate)Factory;
            climate.T = values["Temperature"];
            climate.Tmean = values["Tmean"];
            climate.WindlessPercent = (int)values["CWind"];
            climate.WindPercent = System.Enum.GetValues(typeof(EWindDirection)).Cast<EWindDirection>().ToDictionary(d => d, d => (int)values["PWind" + d]);
            climate.WindVelocity = values["WindVelocity"];
            climate.ClearActualWindRates();
        }
    }
}
