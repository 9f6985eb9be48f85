/*
 * The enumerations of a custom program. They are stored as their numbers; only the names the data
 * layer needs are given.
 */
using System;

namespace BusinessObject.CustomProgram
{
	public enum CustomProgramMode
	{
	}

	public enum CustomProgramGeneration
	{
	}

	/// <summary>
	/// None is taken when a database has no assist version for a program.
	/// </summary>
	public enum CustomProgramAssistVersion
	{
		None = 0
	}

	/// <summary>
	/// The firmware type a program is written for.
	/// </summary>
	public enum PipetteId
	{
	}
}
