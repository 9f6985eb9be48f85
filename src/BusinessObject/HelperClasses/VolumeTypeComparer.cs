/*
 * Orders volume types by their volume, smallest first.
 */
using System;
using System.Collections.Generic;

namespace BusinessObject.HelperClasses
{
	public class VolumeTypeComparer : IComparer<VolumeType>
	{
		public int Compare(VolumeType x, VolumeType y)
		{
			return x.Volume.CompareTo(y.Volume);
		}
	}
}
