/*
 * A pipette type: the volume types it supports, its tip spacing type (null for none), its channels,
 * model code, firmware id and image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace BusinessObject
{
	public class PipetteType
	{
		public PipetteType(int id, List<VolumeType> volumeTypes, TipSpacingType tipSpacingType)
		{
			Id = id;
			VolumeTypes = volumeTypes;
			TipSpacingType = tipSpacingType;
		}

		public int Id { get; private set; }
		public List<VolumeType> VolumeTypes { get; private set; }
		public TipSpacingType TipSpacingType { get; private set; }
		public int NrOfChannels { get; set; }
		public bool MultiChannel { get; set; }
		public bool Voyager { get; set; }
		public int ModelCode { get; set; }
		public int FirmwareId { get; set; }
		public Image Image { get; set; }
	}
}
