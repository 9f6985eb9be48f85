/*
 * A custom program: its settings and its ordered steps, owned by a pipette or another custom
 * program owner.
 */
using System;
using System.Collections.Generic;
using BusinessObject.CustomProgram.Step;

namespace BusinessObject.CustomProgram
{
	public class CustomProgram
	{
		public CustomProgram()
		{
			Steps = new List<CustomProgramStep>();
		}

		/// <summary>
		/// 0 until the program is stored.
		/// </summary>
		public int Id { get; set; }
		/// <summary>
		/// Set when the program is added to the owner's CustomPrograms.
		/// </summary>
		public CustomProgramOwner Owner { get; set; }
		public VolumeType VolumeType { get; set; }
		public TipSpacingType TipSpacingType { get; set; }
		public int SortId { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public bool ExtendedVolume { get; set; }
		public CustomProgramMode Mode { get; set; }
		public PipetteId PipetteId { get; set; }
		public DateTime CreatedDate { get; set; }
		public DateTime LastChangedDate { get; set; }
		public CustomProgramGeneration Generation { get; set; }
		public bool IsAssistCustomProgram { get; set; }
		public CustomProgramAssistVersion AssistVersion { get; set; }
		public List<CustomProgramStep> Steps { get; private set; }

		/// <summary>
		/// True between BeginLoadData and EndLoadData, while the program is filled from the database.
		/// </summary>
		public bool LoadingData { get; private set; }

		public void BeginLoadData()
		{
			LoadingData = true;
		}

		public void EndLoadData()
		{
			LoadingData = false;
		}
	}
}
