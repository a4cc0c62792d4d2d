// Leanplum SDK variables (Var, Var<T>): plain stand-in; a variable keeps the default it was defined with.
namespace LeanplumSDK
{
	public static class Var
	{
		public static Var<U> Define<U>(string name, U defaultValue)
		{
			return new Var<U>(defaultValue);
		}
	}

	public class Var<T>
	{
		internal Var(T defaultValue)
		{
			Value = defaultValue;
		}

		public T Value { get; private set; }
	}
}
