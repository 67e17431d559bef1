using System;

namespace Valvinex.Imaging
{
	/// <summary>
	/// Steps an exposure up or down: by IncVal when it is set, otherwise by a factor of the square
	/// root of two; results stay within MinExp..MaxExp.
	/// </summary>
	public class ExposureInc
	{
		public double MinExp { get; set; } = 0.0001;
		public double MaxExp { get; set; } = 14400.0;
		public double IncVal { get; set; }

		public double incExp(double exp)
		{
			return Limit(IncVal > 0 ? exp + IncVal : exp * Math.Sqrt(2.0));
		}

		public double decExp(double exp)
		{
			return Limit(IncVal > 0 ? exp - IncVal : exp / Math.Sqrt(2.0));
		}

		private double Limit(double exp)
		{
			return Math.Min(Math.Max(exp, MinExp), MaxExp);
		}
	}
}
