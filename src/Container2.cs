/// <summary>
/// A mutable pair of two values whose types the caller picks.
/// </summary>
public class Container2<T1, T2>
{
	public T1 ObjectA { get; set; }
	public T2 ObjectB { get; set; }

	public Container2(T1 objectA, T2 objectB)
	{
		ObjectA = objectA;
		ObjectB = objectB;
	}
}
