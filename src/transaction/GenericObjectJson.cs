using System;
using System.Globalization;

namespace aldetor.transaction
{
	/// <summary>
	/// A value of one of the types DataStream.WriteGenericObject takes, in fields JsonUtility can
	/// write. c picks the type: 0 null, 1 bool in vb, 2 int in vi, 3 DateTime as its ticks in
	/// decimal text in vs with its Kind in vi, 4 float in vd, 5 string in vs, 6 double in vd.
	/// </summary>
	[Serializable]
	public class GenericObjectJson
	{
		public int c;
		public bool vb;
		public int vi;
		public double vd;
		public string vs;

		/// <summary>
		/// Reads back the value with the type it was set with; setting any other type throws
		/// ArgumentException.
		/// </summary>
		public object Value
		{
			get
			{
				switch (c)
				{
					case 1:
						return vb;
					case 2:
						return vi;
					case 3:
						return new DateTime(long.Parse(vs, CultureInfo.InvariantCulture), (DateTimeKind)vi);
					case 4:
						return (float)vd;
					case 5:
						return vs;
					case 6:
						return vd;
				}
				return null;
			}
			set
			{
				vb = false;
				vi = 0;
				vd = 0;
				vs = null;
				if (value == null)
				{
					c = 0;
				}
				else if (value is bool)
				{
					c = 1;
					vb = (bool)value;
				}
				else if (value is int)
				{
					c = 2;
					vi = (int)value;
				}
				else if (value is DateTime)
				{
					c = 3;
					vs = ((DateTime)value).Ticks.ToString(CultureInfo.InvariantCulture);
					vi = (int)((DateTime)value).Kind;
				}
				else if (value is float)
				{
					c = 4;
					vd = (float)value;
				}
				else if (value is string)
				{
					c = 5;
					vs = (string)value;
				}
				else if (value is double)
				{
					c = 6;
					vd = (double)value;
				}
				else
				{
					throw new ArgumentException("GenericObjectJson cannot hold a value of type " + value.GetType());
				}
			}
		}
	}
}
