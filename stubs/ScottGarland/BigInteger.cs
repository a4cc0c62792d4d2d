// Stands in for ScottGarland.BigInteger (arbitrary-precision integer class): working replacement over System.Numerics.BigInteger.
using System;
using System.Globalization;
using N = System.Numerics.BigInteger;

namespace ScottGarland
{
	public class BigInteger
	{
		public static readonly BigInteger ZERO = new BigInteger();

		private readonly N value;

		public BigInteger() { }

		public BigInteger(long value) { this.value = value; }

		public BigInteger(ulong value) { this.value = value; }

		public BigInteger(string value) { this.value = N.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture); }

		private BigInteger(N value) { this.value = value; }

		public bool IsZero { get { return value.IsZero; } }

		public bool IsNegative { get { return value.Sign < 0; } }

		public static implicit operator BigInteger(int value) { return new BigInteger(value); }
		public static implicit operator BigInteger(long value) { return new BigInteger(value); }

		public static BigInteger operator +(BigInteger a, BigInteger b) { return new BigInteger(a.value + b.value); }
		public static BigInteger operator -(BigInteger a, BigInteger b) { return new BigInteger(a.value - b.value); }
		public static BigInteger operator *(BigInteger a, BigInteger b) { return new BigInteger(a.value * b.value); }
		public static BigInteger operator /(BigInteger a, BigInteger b) { return new BigInteger(a.value / b.value); }
		public static BigInteger operator ++(BigInteger a) { return new BigInteger(a.value + 1); }
		public static BigInteger operator --(BigInteger a) { return new BigInteger(a.value - 1); }

		public static bool operator ==(BigInteger a, BigInteger b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : !ReferenceEquals(b, null) && a.value == b.value; }
		public static bool operator !=(BigInteger a, BigInteger b) { return !(a == b); }
		public static bool operator <(BigInteger a, BigInteger b) { return a.value < b.value; }
		public static bool operator >(BigInteger a, BigInteger b) { return a.value > b.value; }
		public static bool operator <=(BigInteger a, BigInteger b) { return a.value <= b.value; }
		public static bool operator >=(BigInteger a, BigInteger b) { return a.value >= b.value; }

		public static int Compare(BigInteger a, BigInteger b) { return a.value.CompareTo(b.value); }
		public int CompareTo(BigInteger other) { return value.CompareTo(other.value); }

		public static int ToInt32(BigInteger a) { return (int)a.value; }
		public static long ToInt64(BigInteger a) { return (long)a.value; }
		public static ulong ToUInt64(BigInteger a) { return (ulong)a.value; }

		public override bool Equals(object obj) { var other = obj as BigInteger; return !ReferenceEquals(other, null) && value == other.value; }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value.ToString(CultureInfo.InvariantCulture); }
	}
}
