/*
 * Holds a line as y = K * x + B and tests which side of it a point lies on.
 */
using UnityEngine;

public struct LineEquation
{
  public float K { get; private set; }
  public float B { get; private set; }


  public static LineEquation FromTwoPoints(Vector2 point1, Vector2 point2)
  {
    var result = new LineEquation();
    
    // Slope is rise over run: for (0,1) and (2,5), K = 4 / 2 = 2 and B = 1 - 2 * 0 = 1.
    result.K = (point2.y - point1.y) / (point2.x - point1.x);
    result.B = point1.y - result.K * point1.x;

    return result;
  }
  

  public static LineEquation FromPointAndAngleTangent(Vector2 point, float angleTangent)
  {
    var result = new LineEquation();
    
    result.K = angleTangent;
    result.B = point.y - result.K * point.x;

    return result;
  }

  
  /// <summary>
  /// Compares the point's y with the line's y at the same x, so below means a smaller y.
  /// </summary>
  public bool IsPointBelow(Vector2 point)
  {
    return point.y < K * point.x + B;
  }

  
  public bool IsPointBelowOrOnLine(Vector2 point)
  {
    return point.y <= K * point.x + B;
  }

  
  public bool IsPointAbove(Vector2 point)
  {
    return point.y > K * point.x + B;
  }

  
  public bool IsPointAboveOrOnLine(Vector2 point)
  {
    return point.y >= K * point.x + B;
  }
}
