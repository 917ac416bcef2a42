/*
 * Wraps another object as a node that cannot be created, whose ImageName is the wrapped object's
 * own when it has one and empty otherwise; initialize hides the Name property.
 */
using System;
using telrara.Objects;

namespace zennoren.BaseClasses.Results
{
    /// <summary>
    /// Класс для хранения ссылки на аппарат, связанный с результатом расчета для нескольких расчетных точек
    /// </summary>
    public class CParametricResultApparateLink : CObject, IImagedObject
    {
        readonly IObject _apparate;

        public CParametricResultApparateLink(IObject apparate)
        {
            _apparate = apparate;
        }

        public override void initialize()
        {
            base.initialize();
            getProperty("Name").IsVisible = false;
        }

        public override string getDefaultName()
        {
            // The default name is the class name itself.
            return this.GetType().Name;
        }

        public override bool isCreatable()
        {
            return false;
        }

        public override IObject castToParent(IObject obj)
        {
            throw new NotSupportedException();
        }

        public string ImageName => (_apparate as IImagedObject)?.ImageName ?? string.Empty;
    }
}
