/*
 * A tip spacing type: the range and step of the distance between tips, the default positions of
 * the first, middle and last tip, and the number of channels it serves.
 */
using System;

namespace BusinessObject
{
	public class TipSpacingType
	{
		public TipSpacingType(int id)
		{
			Id = id;
		}

		public int Id { get; private set; }
		public decimal SpacingMin { get; set; }
		public decimal SpacingMax { get; set; }
		public decimal SpacingStep { get; set; }
		public int Channels { get; set; }
		public decimal DefaultFirst { get; set; }
		public decimal DefaultMiddle { get; set; }
		public decimal DefaultLast { get; set; }
	}
}
