/*
 * The base of every custom program step: its database id, its place in the program and the action
 * it performs.
 */
using System;

namespace BusinessObject.CustomProgram.Step
{
	public abstract class CustomProgramStep
	{
		/// <summary>
		/// The fldId of the step row; the data layer sets it by reflection after loading.
		/// </summary>
		public Int16 Id { get; private set; }
		public int SortId { get; set; }
		public abstract ActionId ActionId { get; }
	}

	/// <summary>
	/// The action of a step, stored as its number in fldActionId.
	/// </summary>
	public enum ActionId
	{
		Aspirate,
		Dispense,
		DispenseNBO,
		Mix,
		MixNBO,
		Purge,
		Prompt,
		Spacing,
		SetZHeight,
		TipAlign,
		TipAlign2Strenghts,
		MoveAbsolute,
		MoveX,
		MoveY,
		MoveZ,
		BlowOut,
		BlowIn,
		Delay,
		Timer,
		Loop,
		TipChange,
		Call,
		TipLoad,
		TipEject,
		Beep
	}

	public enum ColumnDetent
	{
	}

	public enum ZHeightPos
	{
	}
}
