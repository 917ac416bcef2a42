/*
 * Builds a jet-fire visual from Eyeshot meshes. Seven nested translucent cones share the apex and
 * axis, each shorter, narrower and whiter toward the core. Eight smaller cones at random positions
 * form tendrils, and a sphere glows at the apex. AddToModel adds every mesh to the model's
 * entities and invalidates the view. The random generator is static and fixed-seeded, so the first
 * Build in each process places its tendrils the same way every run, and later calls continue the
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;

public static class JetFireFactory
{
    private static readonly Random Rnd = new Random(45);

    /// <summary>
    /// SL and SR are the fractions of the full length and the full radius. A, R, G and B give the
    /// layer colour, running from a faint red outer layer with alpha 46 to a near-white core with
    /// alpha 179.
    /// </summary>
    private static readonly (double SL, double SR, int A, int R, int G, int B)[] Layers =
    {
        (1.00, 1.00,  46, 210,  35,   0),
        (0.90, 0.80,  66, 235,  70,   0),
        (0.78, 0.62,  89, 255, 120,  0),
        (0.63, 0.44, 112, 255, 170, 10),
        (0.47, 0.28, 133, 255, 210, 30),
        (0.30, 0.15, 158, 255, 245, 80),
        (0.14, 0.06, 179, 255, 255, 210),
    };

    public static void AddToModel(devDept.Eyeshot.Model model,Point3D apex, Vector3D direction, double length, double halfAngleDeg = 13.0)
    {
        var meshes = Build(apex, direction, length, halfAngleDeg);
        foreach (var m in meshes) model.Entities.Add(m);
        model.Invalidate();
    }

    public static List<Mesh> Build(Point3D apex, Vector3D direction, double length, double halfAngleDeg = 13.0)
    {
        direction = NormalizedCopy(direction);
        // The radius of the outer cone at full length. For example, a length of 10 at 13° gives
        // about 10 × 0.2309 = 2.31.
        double maxRadius = length * Math.Tan(halfAngleDeg * Math.PI / 180.0);
        List<Mesh> result = new List<Mesh>();

        foreach (var layer in Layers)
        {
            Color col = Color.FromArgb(layer.A, layer.R, layer.G, layer.B);
            result.Add(BuildConeLayer(apex, direction, length * layer.SL, maxRadius * layer.SR, col));
        }

        // Together with direction, these two vectors form an orthonormal frame used to offset the
        // tendrils sideways from the axis.
        var perp1 = GetPerpendicular(direction);
        var perp2 = NormalizedCopy(CrossProduct(direction, perp1));

        for (int i = 0; i < 8; i++)
            result.Add(BuildTendril(apex, direction, length, maxRadius, perp1, perp2));

        // The glow radius is 9% of the cone radius, with a minimum of 0.01.
        result.Add(BuildApexGlow(apex, Math.Max(0.01, maxRadius * 0.09)));
        return result;
    }

    private static Mesh BuildConeLayer(Point3D apex, Vector3D dir, double length, double radius, Color color, int segments = 36)
    {
        Mesh m = CreateRawCone(radius, length, segments);
        ApplyColor(m, color);
        OrientCone(m, apex, dir, length);
        return m;
    }

    private static Mesh BuildTendril(Point3D apex, Vector3D dir, double totalLen, double coneRadius, Vector3D perp1, Vector3D perp2)
    {
        // The tendril base sits between 15% and 85% of the way along the axis. It is offset
        // sideways by up to 55% of the cone radius at that distance, at a random angle around the
        // axis.
        double distFrac = 0.15 + Rnd.NextDouble() * 0.70;
        double coneRAtThis = coneRadius * distFrac;
        double lateral = Rnd.NextDouble() * coneRAtThis * 0.55;
        double theta = Rnd.NextDouble() * (2.0 * Math.PI);

        double ct = Math.Cos(theta), st = Math.Sin(theta);
        double baseDistFromApex = totalLen * distFrac;

        Point3D baseCenter = new Point3D(
            apex.X + dir.X * baseDistFromApex + (perp1.X * ct + perp2.X * st) * lateral,
            apex.Y + dir.Y * baseDistFromApex + (perp1.Y * ct + perp2.Y * st) * lateral,
            apex.Z + dir.Z * baseDistFromApex + (perp1.Z * ct + perp2.Z * st) * lateral);

        // Each tendril's length is 15–55% of the jet length. Its radius is 6–16% of its own
        // length.
        double tendilLen = totalLen * (0.15 + Rnd.NextDouble() * 0.40);
        double tendilRad = tendilLen * (0.06 + Rnd.NextDouble() * 0.10);

        // Heat falls with distance along the axis and with distance from it. For example, distFrac
        // 0.5 with lateral at half the local radius gives 0.8 × 0.75 = 0.6, which is (255, 223,
        // 0). The 1e-9 avoids a division by zero when the radius is 0.
        float heatAtBase = (float)((1.0 - distFrac * 0.40) * (1.0 - (lateral / (coneRAtThis + 1e-9)) * 0.5));
        Color baseCol = HeatToColor(heatAtBase);
        // Alpha ranges from 102 to 178.
        int alpha = (int)(255.0 * (0.40 + Rnd.NextDouble() * 0.30));
        Color finalCol = Color.FromArgb(alpha, baseCol.R, baseCol.G, baseCol.B);

        Mesh m = CreateRawCone(tendilRad, tendilLen, 12);
        ApplyColor(m, finalCol);
        OrientCone(m, baseCenter, dir, tendilLen);
        return m;
    }

    private static Mesh BuildApexGlow(Point3D apex, double radius)
    {
        Mesh m = Mesh.CreateSphere(radius, 16, 12);
        m.Translate(apex.X, apex.Y, apex.Z);
        ApplyColor(m, Color.FromArgb(230, 255, 255, 240));
        return m;
    }

    private static Mesh CreateRawCone(double radius, double height, int sides)
    {
        return Mesh.CreateCone(radius, 0.001, height, sides);
    }


    /// <summary>
    /// +Z is turned to −dir, and the mesh is then moved by apex + dir·length. As a result, the
    /// point at height length on +Z lands on apexPt, and the mesh origin lands length units along
    /// dir.
    /// </summary>
    private static void OrientCone(Mesh m, Point3D apexPt, Vector3D dir, double length)
    {
        dir = NormalizedCopy(dir);
        Vector3D negDir = new Vector3D(-dir.X, -dir.Y, -dir.Z);
        AlignPositiveZTo(m, negDir);
        m.Translate(new Vector3D(
            apexPt.X + dir.X * length,
            apexPt.Y + dir.Y * length,
            apexPt.Z + dir.Z * length));
    }

    /// <summary>
    /// Rotates the mesh about the origin so that +Z points along target, where target.Z is the
    /// cosine of the angle between them. Nearly parallel vectors need no rotation, and opposite
    /// ones are handled by a half turn about X. For example, target (1,0,0) gives axis (0,1,0) and
    /// an angle of π/2.
    /// </summary>
    private static void AlignPositiveZTo(Mesh m, Vector3D target)
    {
        target = NormalizedCopy(target);
        double dot = Math.Max(-1.0, Math.Min(1.0, target.Z)); 

        if (dot >= 0.999999999) return; 

        Transformation rot;
        if (dot <= -0.999999999)
        {
            rot = new Rotation(Math.PI, Vector3D.AxisX, Point3D.Origin);
        }
        else
        {
            // axis = cross((0,0,1), target) = (-target.Y, target.X, 0)
            double ax = -target.Y, ay = target.X;
            double len = Math.Sqrt(ax * ax + ay * ay);
            Vector3D axis = new Vector3D(ax / len, ay / len, 0);
            double angle = Math.Acos(dot);
            rot = new Rotation(angle, axis, Point3D.Origin);
        }

        m.TransformBy(rot);
    }

    private static void ApplyColor(Mesh m, Color color)
    {
        m.Color = color;
        // byEntity makes the mesh draw with this entity colour instead of a layer colour.
        m.ColorMethod = colorMethodType.byEntity;
    }

    private static Vector3D GetPerpendicular(Vector3D v)
    {
        // The helper axis is chosen so that it is never nearly parallel to v, which keeps the
        // cross product far from zero.
        Vector3D arbitrary = Math.Abs(v.X) < 0.9 ? new Vector3D(1, 0, 0) : new Vector3D(0, 1, 0);
        return NormalizedCopy(CrossProduct(v, arbitrary));
    }

    private static Vector3D CrossProduct(Vector3D a, Vector3D b)
    {
        return new Vector3D(
            a.Y * b.Z - a.Z * b.Y,
            a.Z * b.X - a.X * b.Z,
            a.X * b.Y - a.Y * b.X);
    }

    private static Vector3D NormalizedCopy(Vector3D v)
    {
        double len = Math.Sqrt(v.X * v.X + v.Y * v.Y + v.Z * v.Z);
        // A near-zero vector is returned unchanged rather than divided by a tiny length.
        if (len < 1e-9) return v;
        return new Vector3D(v.X / len, v.Y / len, v.Z / len);
    }

    /// <summary>
    /// Below 0.33, the colour runs from dark red (200,0,0) to (200,80,0). Up to 0.66, green rises
    /// from 80 to 255 with red at 255. Above 0.66, blue rises toward 240, ending near white.
    /// </summary>
    private static Color HeatToColor(float heat)
    {
        heat = Math.Max(0f, Math.Min(1f, heat));
        if (heat < 0.33f)
        {
            int b = (int)((heat / 0.33f) * 80);
            return Color.FromArgb(200, b, 0);
        }
        else if (heat < 0.66f)
        {
            int g = (int)(80 + ((heat - 0.33f) / 0.33f) * 175);
            return Color.FromArgb(255, g, 0);
        }
        else
        {
            int b = (int)(((heat - 0.66f) / 0.34f) * 240);
            return Color.FromArgb(255, 255, Math.Min(b, 240));
        }
    }
}
