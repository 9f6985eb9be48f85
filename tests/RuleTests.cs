/*
 * The branches and error paths that the jobs of SqLiteDatabaseManager rest on, grouped by what
 * they load or store.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;

using BusinessObject;
using BusinessObject.CustomProgram.Step;
using BusinessObject.CustomProgram.Step.Type;
using Xunit;

namespace DatabaseInterface.Tests
{
	/// <summary>
	/// Each test builds its own database file through TestDatabase and disposes it, so schema
	/// changes made with DROP and CREATE in one test never reach another.
	/// </summary>
	public class RuleTests
	{
		[Fact]
		public void OlderVolumeTypeLayoutIsReadFromTheViewInQueryOrder()
		{
			// Without reference rows, the only volume types are the two rows inserted below.
			using (var db = new TestDatabase(false))
			{
				// Without fldMultiplicatorGen2 the probe fails and viewVolumeType is read.
				db.Execute("DROP TABLE tblVolumeType");
				// The replacement keeps the table name but has only fldId, so the Gen2 column
				// cannot be found there.
				db.Execute("CREATE TABLE tblVolumeType (fldId SMALLINT)");
				db.Execute("CREATE TABLE tblOldVolumeType (fldId SMALLINT, fldVolume DECIMAL, fldColorR SMALLINT, fldColorG SMALLINT, fldColorB SMALLINT, " +
					"fldAccuracy TEXT, fldMin DECIMAL, fldExtendedMin DECIMAL, fldMax DECIMAL, fldExtendedMax DECIMAL, fldStepFine DECIMAL, " +
					"fldStepCoarse DECIMAL, fldMultiplicator DECIMAL)");
				// The view presents the old-layout rows under the name the manager falls back to.
				db.Execute("CREATE VIEW viewVolumeType AS SELECT * FROM tblOldVolumeType");
				// Row 1 gives colour R 0, G 128, B 255, so with full alpha the ARGB value is
				// 0xFF0080FF.
				db.Execute("INSERT INTO tblOldVolumeType VALUES(1, 300, 0, 128, 255, '1%', 30, 20, 300, 330, 0.5, 1, 12.5), " +
					"(2, 10, 255, 0, 0, '2%', 0.5, 0.2, 10, 12, 0.01, 0.1, 400)");

				var volumeTypes = db.NewManager().VolumeTypes;
				// The order 300 then 10 must match the insertion order of the rows.
				Assert.Equal(new[] { 300m, 10m }, volumeTypes.Select(v => v.Volume));
				Assert.Equal(unchecked((int)0xFF0080FF), volumeTypes[0].ColorCode.ToArgb());
				Assert.Equal(12.5m, volumeTypes[0].VolumeToStepsMultiplicator);
				// The old layout has no Gen2 multiplicator, so it is expected to load as 0.
				Assert.Equal(0m, volumeTypes[0].VolumeToStepsMultiplicatorGen2);
			}
		}

		[Fact]
		public void MultiChannelIsReadAsCountOrFlagWithTheSingleChannelAndVoyagerRules()
		{
			using (var db = new TestDatabase())
			{
				// As a count: 0 without spacing is one channel, 0 with a spacing is a Voyager.
				var single = db.Manager.PipettorTypes.Single(t => t.Id == 1);
				Assert.Equal(new object[] { 1, false, false }, new object[] { single.NrOfChannels, single.MultiChannel, single.Voyager });
				// Reference type 3 stores 0 channels with spacing 2, so it becomes a Voyager with
				// a count of 0.
				var voyager = db.Manager.PipettorTypes.Single(t => t.Id == 3);
				Assert.Equal(new object[] { 0, false, true }, new object[] { voyager.NrOfChannels, voyager.MultiChannel, voyager.Voyager });

				// As a flag, the channel count stays unset and the same rules apply.
				db.Execute("DROP TABLE tblPipetteType");
				// fldMultiChannel becomes a BIT flag here, not a channel count.
				db.Execute("CREATE TABLE tblPipetteType (fldId SMALLINT, fldTipSpacingId SMALLINT, fldMultiChannel BIT, fldModelCode SMALLINT, " +
					"fldFirmwareId SMALLINT, fldImage BLOB)");
				// Row 1 has flag 0 and no spacing, and row 2 has flag 1 and spacing 1.
				db.Execute("INSERT INTO tblPipetteType VALUES(1, NULL, 0, 100, 7, NULL), (2, 1, 1, 200, 8, NULL)");
				var types = db.NewManager().PipettorTypes;
				Assert.Equal(new object[] { 1, false, false }, new object[] { types[0].NrOfChannels, types[0].MultiChannel, types[0].Voyager });
				// The flag form sets no count, so it stays 0, and the spacing on row 2 still makes
				// it a Voyager.
				Assert.Equal(new object[] { 0, true, true }, new object[] { types[1].NrOfChannels, types[1].MultiChannel, types[1].Voyager });
			}
		}

		[Fact]
		public void ImageStoredByIdIsTakenFromThePipettorImages()
		{
			using (var db = new TestDatabase())
			{
				db.Execute("DROP TABLE tblPipetteType");
				// With fldImage as SMALLINT, the column holds a key into tblPipettorImages, not
				// the image bytes.
				db.Execute("CREATE TABLE tblPipetteType (fldId SMALLINT, fldTipSpacingId SMALLINT, fldMultiChannel SMALLINT, fldModelCode SMALLINT, " +
					"fldFirmwareId SMALLINT, fldImage SMALLINT)");
				db.Execute("INSERT INTO tblPipetteType VALUES(1, NULL, 1, 100, 7, 5), (2, NULL, 1, 200, 8, 6)");
				// Only key 5 gets an image, so type 2, which points to 6, finds no row.
				db.Execute("INSERT INTO tblPipettorImages VALUES(5, @p0)", TestDatabase.Png);

				var types = db.NewManager().PipettorTypes;
				// Png is a 2 x 1 image, so a width of 2 shows it was decoded from the image table.
				Assert.Equal(2, types[0].Image.Width);
				Assert.Null(types[1].Image);
			}
		}

		[Fact]
		public void StepAndProgramValuesAreEncodedAndDecoded()
		{
			using (var db = new TestDatabase())
			{
				// The Call step's string size from an INT column, and a program without tip spacing.
				db.Execute("DROP TABLE tblCustomProgramStepCall");
				// fldStringSize is redefined as an INT column so the Call step's size is read from
				// an INT.
				db.Execute("CREATE TABLE tblCustomProgramStepCall (fldId SMALLINT, fldStringSize INT, fldNameSubProgram TEXT)");
				// A stored pipette gives the program the owner that Persist requires.
				var pipette = db.StorePipette();
				var program = TestDatabase.NewProgram("Timers");
				program.VolumeType = db.Manager.GetVolumeType(300m);
				program.Steps.Add(new CustomProgramStepTimer { Unit = false, Delay = 59, SortId = 1 });
				program.Steps.Add(new CustomProgramStepTimer { Unit = true, Delay = 1, SortId = 2 });
				program.Steps.Add(new CustomProgramStepCall { StringSize = 40, NameSubProgram = "Sub", SortId = 3 });
				pipette.CustomPrograms.Add(program);
				// SortIds 1 to 3 fix the step order, so Steps[2] after loading is the Call step.
				db.Manager.Persist(program);

				// The timer's unit is folded into fldDelay: Unit true is stored as Delay + 59.
				Assert.Equal(new[] { 59, 60 }, db.Manager.ExecuteTable(db.Manager.CreateNewCommand("SELECT fldDelay FROM tblCustomProgramStepTimer ORDER BY fldId"))
					.Rows.Cast<DataRow>().Select(r => (int)r[0]));
				// A program with no TipSpacingType is stored as 0 and is expected to load back as
				// null.
				Assert.Equal(0, db.Manager.GetDbValue<int>(db.Manager.CreateNewCommand("SELECT fldTipSpacingTypeId FROM tblCustomProgram")));

				// A fresh manager reads from the file, so the values come from the stored rows.
				var loaded = db.NewManager().Pipettors.Single().CustomPrograms.Single();
				Assert.Null(loaded.TipSpacingType);
				var timers = loaded.Steps.OfType<CustomProgramStepTimer>().ToArray();
				Assert.Equal(new object[] { false, 59, true, 1 }, new object[] { timers[0].Unit, timers[0].Delay, timers[1].Unit, timers[1].Delay });
				var call = (CustomProgramStepCall)loaded.Steps[2];
				Assert.Equal(40, call.StringSize);
				Assert.Equal("Sub", call.NameSubProgram);
			}
		}

		[Fact]
		public void PipetteWithoutTypeAndProgramWithoutOwnerAreRefused()
		{
			using (var db = new TestDatabase())
			{
				// A pipette with a null type is refused, with the parameter name pipettor.
				Assert.Throws<ArgumentException>("pipettor", () => db.Manager.Persist(new Pipette(0, null)));
				Assert.Throws<ArgumentException>("customProgram", () => db.Manager.Persist(TestDatabase.NewProgram("Orphan")));
				// Neither refused call may leave a row behind.
				Assert.Equal(0, db.Count("tblPipette") + db.Count("tblCustomProgram"));
			}
		}

		/// <summary>
		/// An IDbCommand that is not a SQLiteCommand.
		/// </summary>
		public class OtherCommand : DispatchProxy
		{
			protected override object Invoke(MethodInfo targetMethod, object[] args)
			{
				// Every member call on the proxy returns null; the tests only check that it is
				// refused.
				return null;
			}
		}

		[Fact]
		public void CommandsOfAnotherProviderAreRefused()
		{
			// No reference rows are needed, because the commands are refused before they run.
			using (var db = new TestDatabase(false))
			{
				// Create builds an IDbCommand implementation derived from OtherCommand.
				var command = DispatchProxy.Create<IDbCommand, OtherCommand>();
				Assert.Throws<ArgumentException>("command", () => db.Manager.ExecuteTable(command));
				Assert.Throws<ArgumentException>("command", () => db.Manager.ExecuteNonQuery(command));
				Assert.Throws<ArgumentException>("command", () => db.Manager.GetDbValue<int>(command));
			}
		}
	}
}
