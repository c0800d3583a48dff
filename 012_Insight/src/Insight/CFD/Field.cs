/*
 * Holds a scalar's current value, its two previous values, a residual and dX, dY and dZ
 * components. The operators read only Value, so a Field can be used directly in float or double
 * arithmetic and comparisons.
 */
using Newtonsoft.Json;

namespace Insight.CFD
{
	/*
	 * Struct representing the current, old, and older values of a scalar quantity.
	 */
	
	internal struct Field
	{
		internal float Value { get; set;}
		internal float OldValue { get; set; }
		internal float OldOldValue { get; set; }
		internal float Residual { get; set; }
		internal float dX { get; set; }
		internal float dY { get; set; }
		internal float dZ { get; set; }

		public override string ToString()
		{
			return this.Value.ToString();
		}

		/// <summary>
		/// Zeroes the value history and the dX, dY and dZ components; Residual keeps whatever it
		/// held before.
		/// </summary>
		internal void Reset()
		{
			this.Value = 0f;
			this.OldValue = 0f;
			this.OldOldValue = 0f;
			this.dX = 0f;
			this.dY = 0f;
			this.dZ = 0f;
		}

		/// <summary>
		/// These operators return plain numbers rather than a Field, so the result carries no
		/// history; for example, Values 2 and 3 give 2 + 3 = 5f.
		/// </summary>
		public static float operator +(Field f1, Field f2)
		{
			return f1.Value + f2.Value;
		}

		public static float operator *(Field f1, Field f2)
		{
			return f1.Value * f2.Value;
		}

		public static float operator *(float f1, Field f2)
		{
			return f1 * f2.Value;
		}

		public static float operator *(Field f1, float f2)
		{
			return f1.Value * f2;
		}

		public static double operator *(double f1, Field f2)
		{
			return f1 * f2.Value;
		}

		public static float operator /(float f1, Field f2)
		{
			return f1 / f2.Value;
		}

		public static double operator /(double f1, Field f2)
		{
			return f1 / f2.Value;
		}

		public static float operator /(Field f1, float f2)
		{
			return f1.Value / f2;
		}

		public static double operator /(Field f1, double f2)
		{
			return f1.Value / f2;
		}

		public static bool operator <(Field f1, double f2)
		{
			return f1.Value < f2;
		}

		public static bool operator >(Field f1, double f2)
		{
			return f1.Value > f2;
		}
	}
}
