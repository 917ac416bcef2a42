using telrara.Objects;
using zennoren.BaseClasses.Calculation;
using zennoren.BaseClasses.TreeEvents;
using zennoren.BaseClasses.Zones;
using zennoren.Objects;
using devDept.Geometry;
using devDept.Eyeshot.Translators;
using devDept.Graphics;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;


namespace zennoren.BaseClasses.Incidents
{
    /// <summary>
    /// Contract for incidents with a spill: the volume and mass rates feed evaporation, and the
    /// area and vaporization time describe the spill pool.
    /// </summary>
    public interface IFlowingIncident : IIncident
	{  
    /// <summary> расход пролива, м3/с (используется при вычислении скорости испарения) </summary>
		double Qvol {get;}
    /// <summary> расход пролива, кг/с (используется при вычислении скорости испарения) </summary>
    double Qmass {get; }	
    /// <summary> площадь пролива, м2 </summary>
    double FlowingSquare {get; }	
    /// <summary> время испарения жидкости, с </summary>
    double TimeOfVaporing {get; }	
		/// <summary> масса паров вещества, хранящегося в трубопроводе, кг </summary>
    double m_vapor {get;}
    /// <summary>
    /// Instantly released share of the vapor mass, kept apart from m_vapor.
    /// </summary>
    double m_vaporInstantly {get;}

    /// <summary>
    /// Polygon that outlines the area this incident affects for risk.
    /// </summary>
    Polygon2D RiskPolygon {get;}

  }
}
