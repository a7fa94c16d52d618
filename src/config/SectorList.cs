/*
 * Serializable set of inclusive sector ranges. ContainsSector returns true when any range holds
 * the sector, and an empty list holds none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.config
{
	[Serializable]
	public class SectorList
	{
		public int DataVersion;
		public List<SectorRange> Ranges = new List<SectorRange>();

		public bool ContainsSector( int _sector )
		{
			for ( var i = 0; i < Ranges.Count; i++ )
			{
				if ( Ranges[i].Contains( _sector ) )
				{
					return true;
				}
			}

			return false;
		}
	}

	[Serializable]
	public class SectorRange
	{
		public int From;
		public int To;

		public bool Contains( int _val )
		{
			// Both ends are inclusive, so From 3 and To 5 holds 3, 4 and 5; a range with From
			// above To holds nothing, which DoSanityCheck reports.
			return _val >= From && _val <= To;
		}

		public bool DoSanityCheck( UnityEngine.Object _obj )
		{
			if ( From > To )
			{
				Debug.LogWarning( "Invalid Sector Range: " + From + " - " + To, _obj );
				return false;
			}

			return true;
		}
	}
}
