/*
 * Numeric helpers for float, double and BigInteger (tolerant compares, clamps, exact fractional
 * scaling, ratios, random picks, saturating conversions), plus an in-place shuffle and bracketed
 * text of collections; GetRandom scales through the float multiply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ScottGarland;

public static class Utils
{
	public static int CompareFloatApprox(this float a, float b, float epsilon = 0.001f)
	{
		// The tolerance is inclusive: 1.0005 against 1 gives 0, 1.002 gives 1; NaN on either side
		// gives 1.
		return Math.Abs(a - b) <= epsilon ? 0 : (a < b ? -1 : 1);
	}

	public static int CompareDoubleApprox(double a, double b, float epsilon)
	{
		return Math.Abs(a - b) <= epsilon ? 0 : (a < b ? -1 : 1);
	}

	public static double Clamp(double value, double min, double max)
	{
		return value < min ? min : (value > max ? max : value);
	}

	public static BigInteger Clamp(BigInteger value, BigInteger min, BigInteger max)
	{
		return value < min ? min : (value > max ? max : value);
	}

	// The multiplier is taken at its shown decimal digits (0.7f counts as 0.7, not 0.699999988),
	// the product is exact and the fraction is cut off.
	public static BigInteger MultiplyBigIntegerByFloat(this BigInteger value, float multiplier)
	{
		// Casting NaN, infinity or a float past decimal's range to decimal throws
		// OverflowException.
		return MultiplyBigIntegerByDecimal(value, (decimal)multiplier);
	}

	public static BigInteger MultiplyBigIntegerByDouble(BigInteger value, double multiplier)
	{
		return MultiplyBigIntegerByDecimal(value, (decimal)multiplier);
	}

	private static BigInteger MultiplyBigIntegerByDecimal(BigInteger value, decimal multiplier)
	{
		// Decimal text never uses exponent form, so it is whole digits or has exactly one '.'.
		string digits = multiplier.ToString(CultureInfo.InvariantCulture);
		int point = digits.IndexOf('.');
		if (point < 0)
		{
			return value * new BigInteger(digits);
		}
		// E.g. 0.25 gives digits "025", so 10 becomes 10 * 25 / 10^2 = 2.
		return value * new BigInteger(digits.Remove(point, 1)) / PowerOfTen(digits.Length - point - 1);
	}

	private static BigInteger PowerOfTen(int exponent)
	{
		return new BigInteger("1" + new string('0', exponent));
	}

	// Share of total that part makes, e.g. (200, 50) gives 0.25. Both are scaled down alike first,
	// so values past double's range still give the right ratio.
	public static float GetBigIntegerPercentage(BigInteger total, BigInteger part)
	{
		// Cut counts the longer value's digits past 300, keeping both quotients below 10^300,
		// inside double's range; e.g. 305 digits divide both by 10^5. A zero total gives infinity
		// or NaN.
		int cut = Math.Max(0, Math.Max(total.ToString().Length, part.ToString().Length) - 300);
		BigInteger scale = PowerOfTen(cut);
		return (float)(double.Parse((part / scale).ToString(), CultureInfo.InvariantCulture) / double.Parse((total / scale).ToString(), CultureInfo.InvariantCulture));
	}

	// Uniform whole number from min to max, both included.
	public static BigInteger GetRandom(BigInteger min, BigInteger max)
	{
		// Unity's float Range can return 1, which gives max + 1, hence the cap below. E.g. min 5,
		// max 9, draw 0.7: 5 * 0.7 = 3.5, cut to 3, gives 8.
		BigInteger result = min + MultiplyBigIntegerByFloat(max - min + 1, UnityEngine.Random.Range(0f, 1f));
		return result > max ? max : result;
	}

	// The conversions saturate at the target type's limits instead of throwing.
	public static int ConvertBigIntegerToInt(BigInteger value)
	{
		return value > int.MaxValue ? int.MaxValue : (value < int.MinValue ? int.MinValue : BigInteger.ToInt32(value));
	}

	public static long ConvertBigIntegerToLong(this BigInteger value)
	{
		return value > long.MaxValue ? long.MaxValue : (value < long.MinValue ? long.MinValue : BigInteger.ToInt64(value));
	}

	public static ulong ConvertBigIntegerToUlong(this BigInteger value)
	{
		return value > new BigInteger(ulong.MaxValue) ? ulong.MaxValue : (value.IsNegative ? 0 : BigInteger.ToUInt64(value));
	}

	public static void ShuffleList<T>(List<T> list)
	{
		// Fisher-Yates from the end; the int Range excludes its top, so j runs 0 to i.
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	public static string PrintList<T>(List<T> list)
	{
		return "[" + string.Join(", ", list) + "]";
	}

	public static string PrintDictionary<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
	{
		List<string> entries = new List<string>();
		foreach (KeyValuePair<TKey, TValue> pair in dictionary)
		{
			entries.Add(pair.Key + ": " + pair.Value);
		}
		return "{" + string.Join(", ", entries) + "}";
	}
}
