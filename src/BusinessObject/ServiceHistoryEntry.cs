/*
 * One dated line of a pipette's service history. NewEntry is false for entries read from the
 * database.
 */
using System;

namespace BusinessObject
{
	public class ServiceHistoryEntry
	{
		public DateTime Date { get; set; }
		public string Entry { get; set; }
		public bool NewEntry { get; set; }
	}
}
