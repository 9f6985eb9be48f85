/*
 * A volume type: the nominal volume with its colour code, accuracy, ranges, steps and the
 * multiplicators that turn a volume into motor steps.
 */
using System;
using System.Drawing;

namespace BusinessObject
{
	public class VolumeType
	{
		public VolumeType(int id)
		{
			Id = id;
		}

		public int Id { get; private set; }
		public decimal Volume { get; set; }
		public Color ColorCode { get; set; }
		public string Accuracy { get; set; }
		public decimal Min { get; set; }
		public decimal ExtendedMin { get; set; }
		public decimal Max { get; set; }
		public decimal ExtendedMax { get; set; }
		public decimal StepFine { get; set; }
		public decimal StepCoarse { get; set; }
		public decimal VolumeToStepsMultiplicator { get; set; }
		public decimal VolumeToStepsMultiplicatorGen2 { get; set; }
	}
}
