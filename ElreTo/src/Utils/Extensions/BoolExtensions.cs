/*
 * Picks obj1 when the bool is true and obj2 otherwise, as an inline ternary.
 */
namespace ElreTo.Utils.Extensions
{
	public static class BoolExtensions
	{
		public static T Value<T>(this bool val, T obj1, T obj2)
		{
			return val ? obj1 : obj2;
		}
	}
}
