using System;

namespace CambienceEcology
{
	/// <summary>
	/// Summary description for ScaledValue.
	/// </summary>
	public class ScaledValue
	{
		#region Member Variables
		/// <summary>
		/// The constructors and setters keep min &lt;= orig &lt;= max and min &lt;= val &lt;= max.
		/// </summary>
		private double min = 0.0;					// Minimum possible value
		private double max = 0.0;					// Maximum possible value
		private double orig = 0.0;					// Origin/Default value
		private double val = 0.0;					// Actual value
		private ItemHook source = null;				// Source of value
		#endregion

		#region Ctor
		/// <summary>
		/// Creates a value of 0 in the range 0 to 1.
		/// </summary>
		public ScaledValue() : this(null, 0.0, 1.0, 0.0, 0.0)
		{
		}

		public ScaledValue(ScaledValue s)
		{
			min = s.Minimum;
			max = s.Maximum;
			orig = s.Origin;
			val = s.Value;
			source = s.Source;
		}

		/// <summary>
		/// Creates a new instance of a ScaledValue with the specified values.
		/// </summary>
		/// <param name="source">The ItemHook responsible for this data.</param>
		/// <param name="newmin">A minimum bound on the value.</param>
		/// <param name="newmax">A maximum bound on the value.</param>
		/// <param name="neworig">A default point for the data.</param>
		/// <param name="newval">The value.</param>
		public ScaledValue(ItemHook source, double newmin, double newmax, double neworig, double newval)
		{
			this.source = source;
			// The bounds are ordered whichever way round they are passed. Example: (10, 0, 5, 20)
			// becomes min 0, max 10, orig 5, val 10.
			min = Math.Min(newmin, newmax);
			max = Math.Max(newmax, newmin);
			orig = Math.Max(Math.Min(neworig, max), min);
			val = Math.Max(Math.Min(newval, max), min);
		}
		#endregion
		#region Bindings
		/// <summary>
		/// Gets or sets the minimum possible value.
		/// </summary>
		public double Minimum
		{
			get { return min; }
			set 
			{
				double tmp = min;
				// min cannot rise above max; if it moved down, max keeps its value, and orig and
				// val are clamped into the new range.
				min = Math.Min(value, max);
				max = Math.Max(max, tmp);
				orig = Math.Max(Math.Min(orig, max), min);
				val = Math.Max(Math.Min(val, max), min);
			}
		}

		/// <summary>
		/// Gets or sets the current maximum value.
		/// </summary>
		public double Maximum
		{
			get { return max; }
			set
			{
				double tmp = max;
				// max cannot fall below min; orig and val are then clamped into the new range.
				max = Math.Max(value, min);
				min = Math.Min(min, tmp);
				orig = Math.Max(Math.Min(orig, max), min);
				val = Math.Max(Math.Min(val, max), min);
			}
		}
		
		/// <summary>
		/// Gets or sets the origin value.
		/// </summary>
		public double Origin
		{
			get { return orig; }
			set { orig = Math.Max(Math.Min(value, max), min); }
		}
		
		/// <summary>
		/// Gets or sets the current value.
		/// </summary>
		public double Value
		{
			get { return val; }
			set { val = Math.Max(Math.Min(value, max),min); }
		}

		/// <summary>
		/// Indicates if both minimum and maximum are greater than 0.
		/// </summary>
		public bool IsNatural
		{
			get
			{
				// min >= 0 is enough, since the setters keep max >= min.
				if((max >= min) && (min >= 0.0))
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// Gets the size of the minimum to maximum range.
		/// </summary>
		public double Range
		{
			get { return (max - min); }
		}

		/// <summary>
		/// Gets the offset of the range, which is its minimum.
		/// </summary>
		public double Offset
		{
			get { return min; }
		}

		/// <summary>
		/// Gets or sets the ItemHook that produced this value.
		/// </summary>
		public ItemHook Source
		{
			get { return source; }
			set { source = value; }
		}
		#endregion
		#region Rescaling
		/// <summary>
		/// Rescales and rounds the current value based on new minimum and maximum values.
		/// </summary>
		/// <param name="newmin">The new minimum value.</param>
		/// <param name="newmax">The new maximum value.</param>
		/// <returns>The new value in the form of an int.</returns>
		public int Rescale(int newmin, int newmax)
		{
			// A zero-width source or target range returns newmin rather than dividing by zero.
			if(max - min == 0 || newmax - newmin == 0)
				return newmin;

			// Truncates toward zero. Example: val 5 in 0..10 mapped to 0..255 gives 127.
			return (int)(newmin + ((val - min) * (newmax - newmin)) / (max - min));
		}

		/// <summary>
		/// Rescales the current value based on new minimum and maximum values.
		/// </summary>
		/// <param name="newmin">The new minimum value.</param>
		/// <param name="newmax">The new maximum value.</param>
		/// <returns>The new value in the form of a double.</returns>
		public double Rescale(double newmin, double newmax)
		{
			if(max - min == 0.0 || newmax - newmin == 0.0)
				return newmin;

			return newmin + ((val - min) * (newmax - newmin)) / (max - min);
		}

		/// <summary>
		/// Rescales the passed value based on new minimum and maximum values.
		/// </summary>
		/// <param name="val">The value to rescale.</param>
		/// <param name="newmin">The new minimum value.</param>
		/// <param name="newmax">The new maximum value.</param>
		/// <returns>The new value in the form of a double.</returns>
		public double Rescale(double val, double newmin, double newmax)
		{
			// The val parameter hides the field, so the passed number is mapped using this value's
			// min and max.
			if(max - min == 0.0 || newmax - newmin == 0.0)
				return newmin;

			return newmin + ((val - min) * (newmax - newmin)) / (max - min);
		}
		#endregion
		#region Comparison

		/// <summary>
		/// Performs a unique comparison of this class.
		/// </summary>
		/// <param name="sv">A ScaledValue to compare against.</param>
		/// <returns>True when similar.</returns>
		public bool IsSameAs(ScaledValue sv)
		{
			// Compares exact doubles and ignores Source.
			if(	sv.Maximum == Maximum &&
				sv.Minimum == Minimum &&
				sv.Value == Value &&
				sv.Origin == Origin)
				return true;
			else
				return false;
		}
		#endregion
		#region IO
		/// <summary>
		/// Gets a textual representation of this value.
		/// </summary>
		/// <returns>A string containing the minimum, value, and maximum
		/// of this ScaledValue.</returns>
		public override string ToString()
		{
			return val + " [" + min + ", " + max + "]";
		}
		#endregion
		#region Operators

		/// <summary>
		/// Adds two ScaledValues and produces a new ScaledValue.
		/// </summary>
		/// <returns>A ScaledValue containing the addition result.</returns>
		/// <remarks>
		/// The returned ScaledValue has a minimum and maximum spanning
		/// both ranges.
		/// </remarks>
		public static ScaledValue operator +(ScaledValue sv1, ScaledValue sv2)
		{
			ScaledValue sv = new ScaledValue(sv1);
			// The range is widened before the arithmetic, and the result is clamped into the
			// combined range. Example: 8 in 0..10 plus 5 in 0..6 gives 10.
			sv.Maximum = Math.Max(sv1.Maximum, sv2.Maximum);
			sv.Minimum = Math.Min(sv1.Minimum, sv2.Minimum);
			sv.Value += sv2.Value;
			return sv;
		}

		/// <summary>
		/// Subtracts two ScaledValues and produces a new ScaledValue.
		/// </summary>
		/// <returns>A ScaledValue containing the subtraction result.</returns>
		/// <remarks>
		/// The returned ScaledValue has a minimum and maximum spanning
		/// both ranges.
		/// </remarks>
		public static ScaledValue operator -(ScaledValue sv1, ScaledValue sv2)
		{
			ScaledValue sv = new ScaledValue(sv1);
			sv.Maximum = Math.Max(sv1.Maximum, sv2.Maximum);
			sv.Minimum = Math.Min(sv1.Minimum, sv2.Minimum);
			sv.Value -= sv2.Value;
			return sv;
		}

		/// <summary>
		/// Multiplies two ScaledValues and produces a new ScaledValue.
		/// </summary>
		/// <returns>A ScaledValue containing the multiplication result.</returns>
		/// <remarks>
		/// The returned ScaledValue has a minimum and maximum spanning
		/// both ranges.
		/// </remarks>
		public static ScaledValue operator *(ScaledValue sv1, ScaledValue sv2)
		{
			ScaledValue sv = new ScaledValue(sv1);
			sv.Maximum = Math.Max(sv1.Maximum, sv2.Maximum);
			sv.Minimum = Math.Min(sv1.Minimum, sv2.Minimum);
			sv.Value *= sv2.Value;
			return sv;
		}

		/// <summary>
		/// Divides two ScaledValues and produces a new ScaledValue.
		/// </summary>
		/// <returns>A ScaledValue containing the division result.</returns>
		/// <remarks>
		/// The returned ScaledValue has a minimum and maximum spanning
		/// both ranges.  Division by zero yields the maximum.
		/// </remarks>
		public static ScaledValue operator /(ScaledValue sv1, ScaledValue sv2)
		{
			ScaledValue sv = new ScaledValue(sv1);
			sv.Maximum = Math.Max(sv1.Maximum, sv2.Maximum);
			sv.Minimum = Math.Min(sv1.Minimum, sv2.Minimum);
			if(sv2.Value != 0.0)
				sv.Value /= sv2.Value;
			else
				sv.Value = sv.Maximum;
			return sv;
		}
		#endregion
	}
}
