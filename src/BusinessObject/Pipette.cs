/*
 * A pipette: a custom program owner of a given type, with its user, serial number, firmware and
 * base unit versions and its service history.
 */
using System;
using System.Collections.Generic;

namespace BusinessObject
{
	public class Pipette : CustomProgramOwner
	{
		public Pipette(int id, PipetteType type)
			: base(id)
		{
			Type = type;
			ServiceHistory = new List<ServiceHistoryEntry>();
		}

		public PipetteType Type { get; set; }
		public string Owner { get; set; }
		public string SerialNumber { get; set; }
		public Version PipetteVersion { get; set; }
		public Version BaseUnitVersion { get; set; }
		public List<ServiceHistoryEntry> ServiceHistory { get; private set; }
	}
}
