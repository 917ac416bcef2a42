/*
 * Keeps a project's substances as one object that the user cannot delete and whose Name is hidden;
 * it attaches under a CFactory parent and has its name index switched off.
 */
using zennoren.Properties;
namespace zennoren.Objects.Substance
{
    /// <summary>
    /// Менеджер для хранения и управления всеми веществами проекта
    /// </summary>
    public class CSubstanceManager : telrara.Objects.CObject, BaseClasses.ISubstanceManager
    {
        public CSubstanceManager()
        {
            IsNameIndexEnabled = false;
        }

        /// <summary>
        /// Получить стандартное имя объекта
        /// </summary>
        /// <returns></returns>
        public override string getDefaultName()
        {
            return Resources.FireLoading;
        }

        public override bool isCreatable()
        {
            return true;
        }
        public string ImageName => "SubstanceManager.png";
        /// <summary>
        /// Returns null when obj is null; otherwise returns whatever CFactory obj.getObject yields.
        /// </summary>
        public override telrara.Objects.IObject castToParent(telrara.Objects.IObject obj)
        {
            return obj?.getObject<CFactory>();
        }

        /// <summary>
        /// Инициализация объекта
        /// </summary>
        public override void initialize()
        {
            // The base setup runs first, so the Name property exists before it is hidden.
            base.initialize();
            setCanBeDeletedByUser(false);
            getProperty("Name").IsVisible = false;
        }
    }
}
