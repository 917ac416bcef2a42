/*
 * Collects unique integer calculation points and exposes a lazily built Point2D copy of them. That
 * copy is built on its first read and rebuilt only after Clear, so points added after the first
 * read do not appear in it.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace zennoren.BaseClasses.Calculation
{
  public class CalculationMesh
  {
    public CalculationMesh() 
    {
      _points2D = new Lazy<List<Point2D>>(getPoints2D);
    }
    public List<Point> Points { get; private set; } = new List<Point>();

    private Lazy<List<Point2D>> _points2D;
    public List<Point2D> Points2D
    {
      get =>_points2D.Value;
    }

    private List<Point2D> getPoints2D()=> Points.ConvertAll(p => new Point2D(p.X, p.Y));


    public void Clear()
    {
      Points.Clear();
      _points2D = new Lazy<List<Point2D>>(getPoints2D);
    }

    private int AddPoint(int X, int Y)
    {
      lock (Points)
      {
        // A linear search, so each add costs O(n); a duplicate point returns the index it already
        // has.
        var ind = Points.FindIndex(p => p.X == X && p.Y == Y);
        if (ind < 0)
        {
          Points.Add(new Point(X, Y));
          ind = Points.Count - 1;
        }
        return ind;
      }
    }

    public int AddPoint(Point2D point)
    {
      return AddPoint((int)Math.Round(point.X), (int)Math.Round(point.Y));
    }

  }
}
