/*
 * Defines objects that can be calculated, cleared and asked to register points on a shared
 * CalculationMesh, plus extensions that walk an object tree. The walk stops at each
 * ICalculatingObject child and otherwise recurses into that child's own children, so calculating
 * objects nested under another calculating object are left to their parent.
 */
using telrara.Objects;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace zennoren.BaseClasses.Calculation
{
  public interface ICalculatingObject: IObject, System.ICloneable
  {        
    Task Calculate(CancellationToken cancellationToken);

    void Clear();

    Task PrepareCalculationPoints(CalculationMesh calcMesh, CancellationToken cancellationToken);
  }

  public static class ICalculatingObjectExtentions
  {
    public static async Task CalculateChilds(this ICalculatingObject me, IObject parentObj, CancellationToken cancellationToken)
    {
      foreach (var child in parentObj.getChildsCast<IObject>())
      {
        if (child is ICalculatingObject calcObj)
          await calcObj.Calculate(cancellationToken);
        else
          await me.CalculateChilds(child, cancellationToken);
      }
    }

    public static void ClearChilds(this ICalculatingObject me, IObject parentObj) 
    {
      foreach (var child in parentObj.getChildsCast<IObject>())
      {
        if (child is ICalculatingObject calcObj)
          calcObj.Clear();
        else
          me.ClearChilds(child);
      }      
    }

    public static async Task PrepareCalculationPointsOfChilds(this ICalculatingObject me, IObject parentObj, CalculationMesh calcMesh, CancellationToken cancellationToken) 
    {
      // Sibling calculating objects prepare their points concurrently and are awaited together,
      // while each recursion into a non-calculating child is awaited before the loop moves on; the
      // mesh's lock serializes their concurrent AddPoint calls.
      var tasks = new List<Task>();
      foreach (var child in parentObj.getChildsCast<IObject>())
      {
        if (child is ICalculatingObject calcObj)
          tasks.Add(calcObj.PrepareCalculationPoints(calcMesh, cancellationToken));
        else
          await me.PrepareCalculationPointsOfChilds(child, calcMesh, cancellationToken);
      }
      await Task.WhenAll(tasks);
    }
  }
}
