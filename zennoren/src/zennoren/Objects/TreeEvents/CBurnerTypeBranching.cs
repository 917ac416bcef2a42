/*
 * Sets a fixed branch probability. CalculateThis assigns _P = 0.67 whatever the model, incident or
 * substance. The default name reuses the HorizontalBurnerEvent resource string.
 */
using zennoren.Properties;

namespace zennoren.Objects.TreeEvents
{
    public class CBurnerTypeBranching : CTreeBranching
    {
        public override string ImageName
        {
            get
            {
                return "Burner.png";
            }
        }

        public override string getDefaultName()
        {
            return Resources.HorizontalBurnerEvent;
        }

        protected override void CalculateThis()
        {
            _P = 0.67;
        }
    }
}
