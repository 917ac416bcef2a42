/*
 * A tree branching whose probability is the windless share of the model's first IFactory object.
 * With no factory, the probability is 1.0.
 */
using zennoren.BaseClasses;
using zennoren.Properties;

namespace zennoren.Objects.TreeEvents
{
    public class CCloudBranching : CTreeBranching
    {
        public override string ImageName
        {
            get
            {
                return "Cloud.png";
            }
        }

        protected void CalcP()
        {
            _P = 1.0;
            var objFactory = _model.getFirstObject<IFactory>();
            // Converts the percentage to a fraction: WindlessPercent 30 gives _P = 0.3. The 1.0
            // set above remains only when no factory is found.
            if (objFactory != null)
                _P = objFactory.WindlessPercent * 0.01;
        }

        public override string getDefaultName()
        {
            return Resources.CloudForming;
        }

        protected override void CalculateThis()
        {
            CalcP();
        }
    }
}
