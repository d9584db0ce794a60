/// <summary>
/// Holds two values, each set once through the constructor.
/// </summary>
public class Pair<T1, T2>
{
  public Pair(T1 nD, T2 nI)
  {
    Elem1 = nD;
    Elem2 = nI;
  }

  public T1 Elem1 { get; private set; }

  public T2 Elem2 { get; private set; }
}
