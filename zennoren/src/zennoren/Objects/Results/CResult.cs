/*
 * Abstract base for calculation results. Subclasses supply an image name and two async steps:
 * preparing points on a calculation mesh, then calculating. This class holds an editable
 * multi-line description and a buffer for LaTeX text. Clear empties the buffer, and Destroy calls
 * Clear before the base teardown.
 */
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using telrara.Objects;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.Results;
using zennoren.Properties;

namespace zennoren.Objects.Results {
    public abstract class CResult : CObject, IResult {

        protected string _Description = "";

        public abstract string ImageName {
            get;
        }

        public abstract Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken);

        public abstract Task Calculate(CancellationToken cancellationToken);

        public override void initialize() {
            base.initialize();
            CStringProperty prop = new CStringProperty("Description", this, "_Description");
            prop.DisplayName = Properties.Resources.Description;
            prop.Category = "00_Identification";
            prop.MinWidthEditField = 200;
            prop.AcceptsReturn = true;
            addProperty(prop);
        }

        public override bool isCreatable() {
            return true;
        }

        /// <summary>
        /// Calling Clear first means that overrides of Clear in subclasses also run when the object
        /// is destroyed.
        /// </summary>
        public override void Destroy() {
            Clear();
            base.Destroy();
        }

        public virtual void Clear() {
            _latex.Clear();
        }
        /// <summary>
        /// Subclasses append LaTeX text here. LatexCode reads it back as a string, and Clear
        /// empties it.
        /// </summary>
        protected StringBuilder _latex = new StringBuilder();

        #region Properties
        public string Description {
            get {
                return _Description;
            }
            set {
                _Description = value;
            }
        }

        public string LatexCode {
            get {
                return _latex.ToString();
            }
        }
        #endregion
    }
}
