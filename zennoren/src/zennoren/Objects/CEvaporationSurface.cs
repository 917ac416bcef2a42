/*
 * Models an evaporation surface with an area and a mass that the user edits, plus two hidden
 * values that go into the report: evaporation duration and evaporated vapor mass. initialize
 * registers each value with the property system by the name of its field as a string, so those
 * strings must keep matching the protected fields. The public properties read and write the same
 * fields directly and do not check the limits set in initialize.
 */
using System.Diagnostics.CodeAnalysis;

using telrara;
using telrara.Objects;

using zennoren.BaseClasses;
using zennoren.Properties;

using static telrara.Properties.Resources;

namespace zennoren.Objects
{
    class CEvaporationSurface : CObject, IEvaporationSurface
    {
        /// <summary>
        /// Defaults give a new surface 5 m² of area and 1 kg of mass before the user edits
        /// anything.
        /// </summary>
        protected double _Square = 5;
        protected double _Mass = 1;
        protected double _Tvaporing;
        protected double _Mvapor;

        public override void initialize()
        {
            // The base properties are registered first, then this object's four properties are
            // added after them.
            base.initialize();
            CDoubleProperty p;
            //
            p = new CDoubleProperty("Square", this, "_Square");
            p.DisplayName = Resources.EvaporationSquare;
            p.Category = "01_CEvaporationSurface";
            p.Format = "0.#";
            p.MeasureUnit = muM2;
            // An area of at least 0.01 m² keeps the surface strictly positive, while Mass may go
            // down to 0 for an empty surface.
            p.MinValue = 0.01d;
            p.isAffectsTheResult = true;
            addProperty(p);
            //
            p = new CDoubleProperty("Mass", this, "_Mass");
            p.DisplayName = Resources.EvaporationMass;
            p.Category = "01_CEvaporationSurface";
            p.Format = "0.###";
            p.MeasureUnit = muKg;
            p.MinValue = 0;
            p.isAffectsTheResult = true;
            addProperty(p);
            //
            p = new CDoubleProperty("Tvaporing", this, "_Tvaporing");
            p.DisplayName = Resources.DurationOfEvaporation;
            p.isInReport = true;
            p.IsVisible = false;
            p.Format = "0.#";
            p.MeasureUnit = muSeconds;
            p.isAffectsTheResult = true;
            addProperty(p);
            //
            p = new CDoubleProperty("Mvapor", this, "_Mvapor");
            p.isInReport = true;
            p.IsVisible = false;
            p.Format = "0.###";
            p.MeasureUnit = muKg;
            addProperty(p);
        }

        public override string getDefaultName()
        {
            return Resources.EvaporationSurface;
        }

        public override bool isCreatable()
        {
            return true;
        }

        public double Square
        {
            get
            {
                return _Square;
            }

            set
            {
                _Square = value;
            }
        }

        public double Mass
        {
            get
            {
                return _Mass;
            }

            set
            {
                _Mass = value;
            }
        }

        public double Tvaporing
        {
            get
            {
                return _Tvaporing;
            }

            set
            {
                _Tvaporing = value;
            }
        }

        public double Mvapor
        {
            get
            {
                return _Mvapor;
            }

            set
            {
                _Mvapor = value;
            }
        }

        public string ImageName
        {
            get
            {
                return "EvaporationSurface.png";
            }
        }
    }
}
