/*
 * Maps each of the eight EWindDirection values to a long or short localized resource string, a
 * direction vector and an angular sector. It also publishes a fixed ordering of the directions.
 * Every switch throws ArgumentException for any value outside the eight named cases.
 */
using System;
using devDept.Geometry;

namespace zennoren.BaseClasses
{
    public static class EWindDirectionExtensions
    {
        public static string ToLocalizedString(this EWindDirection me)
        {
            switch (me)
            {
                case EWindDirection.NW: return Properties.Resources.wNW;
                case EWindDirection.W:  return Properties.Resources.wW;
                case EWindDirection.SW: return Properties.Resources.wSW;
                case EWindDirection.S:  return Properties.Resources.wS;
                case EWindDirection.SE: return Properties.Resources.wSE;
                case EWindDirection.E:  return Properties.Resources.wE;
                case EWindDirection.NE: return Properties.Resources.wNE;
                case EWindDirection.N:  return Properties.Resources.wN;
                default: throw new ArgumentException();
            }
        }

        public static string ToLocalizedShort(this EWindDirection me)
        {
            switch (me)
            {
                case EWindDirection.NW: return Properties.Resources.wNW_;
                case EWindDirection.W:  return Properties.Resources.wW_;
                case EWindDirection.SW: return Properties.Resources.wSW_;
                case EWindDirection.S:  return Properties.Resources.wS_;
                case EWindDirection.SE: return Properties.Resources.wSE_;
                case EWindDirection.E:  return Properties.Resources.wE_;
                case EWindDirection.NE: return Properties.Resources.wNE_;
                case EWindDirection.N:  return Properties.Resources.wN_;
                default: throw new ArgumentException();
            }
        }

        /// <summary>
        /// The vector points opposite the centre of the sector from GetComesAnglesInterval. For
        /// example, N's sector is centred on +y and its vector is (0,-1). Diagonal vectors are not
        /// normalised and have length √2.
        /// </summary>
        public static Vector3D ToVector(this EWindDirection me)
        {
            switch (me)
            {
                case EWindDirection.NW: return new Vector3D(1, -1);
                case EWindDirection.W:  return new Vector3D(1, 0);
                case EWindDirection.SW: return new Vector3D(1, 1);
                case EWindDirection.S:  return new Vector3D(0, 1);
                case EWindDirection.SE: return new Vector3D(-1, 1);
                case EWindDirection.E:  return new Vector3D(-1, 0);
                case EWindDirection.NE: return new Vector3D(-1, -1);
                case EWindDirection.N:  return new Vector3D(0, -1);
                default: throw new ArgumentException();
            }
        }



        /// <summary>
        /// The order starts at N and runs through NW, W and SW, so the sector angles increase by
        /// π/4 at each step. IClimateExtentions iterates in this order.
        /// </summary>
        public static EWindDirection[] WindDirectionsOrdered { get; } = new EWindDirection[]
        {
                EWindDirection.N,
                EWindDirection.NW,
                EWindDirection.W,
                EWindDirection.SW,
                EWindDirection.S,
                EWindDirection.SE,
                EWindDirection.E,
                EWindDirection.NE
        };

        /// <summary>
        /// Each case sets the sector in sixteenths of a full turn, and every sector spans two
        /// sixteenths, which is 45°. E straddles zero, running from -1 to 1, so its begin angle is
        /// negative.
        /// </summary>
        public static void GetComesAnglesInterval(this EWindDirection me, out double beginAngle, out double endAngle)
        {
            switch (me)
            {
                case EWindDirection.NW: beginAngle = 5;  endAngle = 7;  break;
                case EWindDirection.W:  beginAngle = 7;  endAngle = 9;  break;
                case EWindDirection.SW: beginAngle = 9;  endAngle = 11; break;
                case EWindDirection.S:  beginAngle = 11; endAngle = 13; break;
                case EWindDirection.SE: beginAngle = 13; endAngle = 15; break;
                case EWindDirection.E:  beginAngle = -1; endAngle = 1;  break;
                case EWindDirection.NE: beginAngle = 1;  endAngle = 3;  break;
                case EWindDirection.N:  beginAngle = 3;  endAngle = 5;  break;
                default: throw new ArgumentException();
            }
            // This scales by 2π/16 = π/8. For example, N's 3 to 5 becomes 3π/8 to 5π/8 (67.5° to
            // 112.5°), which is centred on π/2.
            beginAngle *= 2 * Math.PI / 16;
            endAngle *= 2 * Math.PI / 16;
        }
    }
}
