/// <summary>
/// Declares a Copy method that returns a value of type T.
/// </summary>
public interface IDuplicatable<T>
{
  T Copy();
}
