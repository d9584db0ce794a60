/*
 * Scales every entry of a matrix by a number, or adds two matrices entry by entry, through
 * Matrix4x4's linear index 0 to 15.
 */
using UnityEngine;

public static class MatrixUtils
{
  public static Matrix4x4 Mul(float k, Matrix4x4 matrix)
  {
    var result = new Matrix4x4();
    for (int i = 0; i < 16; i++)
    {
      result[i] = matrix[i] * k;
    }

    return result;
  }

  public static Matrix4x4 Sum(Matrix4x4 m1, Matrix4x4 m2)
  {
    var result = new Matrix4x4();
    for (int i = 0; i < 16; i++)
    {
      result[i] = m1[i] + m2[i];
    }

    return result;
  }
}
