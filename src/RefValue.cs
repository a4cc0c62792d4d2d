/// <summary>
/// Wraps a struct in a class so several holders share one mutable value.
/// </summary>
public class RefValue<T>
 where T : struct
{
	public T Object { get; set; }
	
	public RefValue(T obj)
	{
		Object = obj;
	}
	
	public override string ToString()
	{
		return string.Format("[RefValue: Object={0}]", Object);
	}
}
