/*
 * One step class for each action a custom program can hold, with the values the action needs.
 */
using System;

namespace BusinessObject.CustomProgram.Step.Type
{
	/// <summary>
	/// Each step class fixes its ActionId, and the stored fldActionId is what rebuilds this class
	/// on load. The round-trip test compares every public property except Id, ActionId included, so
	/// any new property added to a step must also be stored and read back, or that test fails.
	/// </summary>
	public class CustomProgramStepAspirate : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.Aspirate; } }
		/// <summary>
		/// Decimal values keep their fractions through a save and a load; the test stores 150.5 and
		/// 0.25 and reads them back unchanged.
		/// </summary>
		public decimal Volume { get; set; }
		public int Speed { get; set; }
		public decimal Tracking { get; set; }
	}

	public class CustomProgramStepDispense : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.Dispense; } }
		public decimal Volume { get; set; }
		public int Speed { get; set; }
		public decimal Tracking { get; set; }
	}

	public class CustomProgramStepDispenseNBO : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.DispenseNBO; } }
		public decimal Volume { get; set; }
		public int Speed { get; set; }
		public decimal Tracking { get; set; }
	}

	public class CustomProgramStepMix : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.Mix; } }
		public decimal Volume { get; set; }
		public int Speed { get; set; }
		/// <summary>
		/// Mix adds a cycle count to the volume, speed and tracking that Aspirate and Dispense
		/// carry.
		/// </summary>
		public int Cycles { get; set; }
		public decimal Tracking { get; set; }
	}

	public class CustomProgramStepMixNBO : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.MixNBO; } }
		public decimal Volume { get; set; }
		public int Speed { get; set; }
		public int Cycles { get; set; }
		public decimal Tracking { get; set; }
	}

	public class CustomProgramStepPurge : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.Purge; } }
		/// <summary>
		/// Purge carries only a speed, kept in its own detail row; the load test reads back a
		/// stored speed of 4.
		/// </summary>
		public int Speed { get; set; }
	}

	public class CustomProgramStepPrompt : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.Prompt; } }
		/// <summary>
		/// The three prompt lines are stored as text and read back unchanged ("one", "two", "three"
		/// in the test).
		/// </summary>
		public string Line1 { get; set; }
		public string Line2 { get; set; }
		public string Line3 { get; set; }
	}

	public class CustomProgramStepSpacing : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.Spacing; } }
		public decimal Spacing { get; set; }
	}

	public class CustomProgramStepSetZHeight : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.SetZHeight; } }
		public decimal ZHeight { get; set; }
		/// <summary>
		/// ZHeightPos has no named members, so only numbers are stored, for example (ZHeightPos)2
		/// in the test.
		/// </summary>
		public ZHeightPos ZHeightPos { get; set; }
	}

	public class CustomProgramStepTipAlign : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.TipAlign; } }
		public bool PositionA { get; set; }
		public bool PositionB { get; set; }
		/// <summary>
		/// ColumnDetent is likewise used only as a number.
		/// </summary>
		public ColumnDetent ColumnDetent { get; set; }
		public int AlignmentStrength { get; set; }
	}

	public class CustomProgramStepTipAlign2Strengths : CustomProgramStep
	{
		/// <summary>
		/// The enum member is spelled TipAlign2Strenghts, so this class must name it that way even
		/// though the class name differs.
		/// </summary>
		public override ActionId ActionId { get { return ActionId.TipAlign2Strenghts; } }
		public bool PositionA { get; set; }
		public bool PositionB { get; set; }
		public ColumnDetent ColumnDetent { get; set; }
		public int AlignmentStrengthA { get; set; }
		public int AlignmentStrengthB { get; set; }
	}

	public class CustomProgramStepMoveAbsolute : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.MoveAbsolute; } }
		public decimal PositionX { get; set; }
		public decimal PositionZ { get; set; }
	}

	public class CustomProgramStepMoveX : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.MoveX; } }
		/// <summary>
		/// MoveX is a decimal distance, while MoveY below carries an int PositionY; the test
		/// round-trips 30.5 and 7.
		/// </summary>
		public decimal MoveX { get; set; }
	}

	public class CustomProgramStepMoveY : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.MoveY; } }
		public int PositionY { get; set; }
	}

	public class CustomProgramStepMoveZ : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.MoveZ; } }
		public decimal PositionZ { get; set; }
	}

	/// <summary>
	/// BlowOut, BlowIn, TipChange, TipLoad, TipEject and Beep have no values of their own; only the
	/// common step fields are stored for them.
	/// </summary>
	public class CustomProgramStepBlowOut : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.BlowOut; } }
	}

	public class CustomProgramStepBlowIn : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.BlowIn; } }
	}

	public class CustomProgramStepDelay : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.Delay; } }
		/// <summary>
		/// Delay is a decimal here, while Timer's Delay is an int and is paired with Unit.
		/// </summary>
		public decimal Delay { get; set; }
	}

	/// <summary>
	/// Unit tells which of two time units Delay counts in; the database folds it into one number.
	/// </summary>
	public class CustomProgramStepTimer : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.Timer; } }
		public bool Unit { get; set; }
		public int Delay { get; set; }
	}

	public class CustomProgramStepLoop : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.Loop; } }
		/// <summary>
		/// The test stores LoopToStep 2 with LoopCount 5 and reads both back unchanged.
		/// </summary>
		public int LoopToStep { get; set; }
		public int LoopCount { get; set; }
	}

	public class CustomProgramStepTipChange : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.TipChange; } }
	}

	public class CustomProgramStepCall : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.Call; } }
		/// <summary>
		/// StringSize and NameSubProgram are stored together; Program.cs stores 8 with "Rinse", and
		/// the test stores 12 with "Rinse".
		/// </summary>
		public int StringSize { get; set; }
		public string NameSubProgram { get; set; }
	}

	public class CustomProgramStepTipLoad : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.TipLoad; } }
	}

	public class CustomProgramStepTipEject : CustomProgramStep
	{
		public override ActionId ActionId { get { return ActionId.TipEject; } }
	}

	public class CustomProgramStepBeep : CustomProgramStep
	{
		/// <summary>
		/// Beep is the last ActionId member. Program.cs removes it again with Steps.RemoveAt(4).
		/// </summary>
		public override ActionId ActionId { get { return ActionId.Beep; } }
	}
}
