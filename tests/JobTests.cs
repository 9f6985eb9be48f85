/*
 * One test for each job of SqLiteDatabaseManager, each on its own new database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;

using BusinessObject;
using BusinessObject.CustomProgram;
using BusinessObject.CustomProgram.Step;
using BusinessObject.CustomProgram.Step.Type;
using Xunit;

namespace DatabaseInterface.Tests
{
	public class JobTests
	{
		[Fact]
		public void OpeningAnUnopenablePathRaisesDatabaseNotFound()
		{
			// The random folder name ensures the folder does not exist, so the connection cannot
			// be opened.
			string path = Path.Combine(Path.GetTempPath(), "no-such-folder-" + Guid.NewGuid().ToString("N"), "x.db3");
			var manager = new SqLiteDatabaseManager(path);
			var received = new List<DatabaseNotFoundEventArgs>();
			manager.DatabaseNotFound += (sender, e) => received.Add(e);

			// ThrowsAny is used because reading the list raises DatabaseNotFound and then throws.
			Assert.ThrowsAny<Exception>(() => manager.TipSpacingTypes);

			// The event carries the connection string built as "Data Source=" plus the path, and
			// the SQLiteException that opening the connection threw.
			Assert.Equal("Data Source=" + path, received[0].ConnectionString);
			Assert.IsAssignableFrom<SQLiteException>(received[0].ExceptionObject);
		}

		[Fact]
		public void TypeListsAreLoaded()
		{
			using (var db = new TestDatabase())
			{
				var spacing = db.Manager.TipSpacingTypes[0];
				// The expected values are listed in the order of the properties on the second
				// line.
				Assert.Equal(new object[] { 1, 9m, 20m, 0.5m, 8, 9.5m, 9m, 10m },
					new object[] { spacing.Id, spacing.SpacingMin, spacing.SpacingMax, spacing.SpacingStep, spacing.Channels,
						spacing.DefaultFirst, spacing.DefaultMiddle, spacing.DefaultLast });

				// Sorted by volume, with the colour taken from tblColor.
				Assert.Equal(new[] { 2, 1 }, db.Manager.VolumeTypes.Select(v => v.Id));
				// The list is sorted by volume, so volume type 2 (10) comes first and index 1 is
				// the 300 type.
				var volume = db.Manager.VolumeTypes[1];
				Assert.Equal(unchecked((int)0xFF0000FF), volume.ColorCode.ToArgb());
				Assert.Equal(new object[] { 300m, "1%", 30m, 20m, 300m, 330m, 0.5m, 1m, 12.5m, 6.25m },
					new object[] { volume.Volume, volume.Accuracy, volume.Min, volume.ExtendedMin, volume.Max, volume.ExtendedMax,
						volume.StepFine, volume.StepCoarse, volume.VolumeToStepsMultiplicator, volume.VolumeToStepsMultiplicatorGen2 });

				var type = db.Manager.PipettorTypes.Single(t => t.Id == 2);
				// Assert.Same checks that the pipette type holds the very instances from the
				// cached lists, not separate copies.
				Assert.Same(spacing, type.TipSpacingType);
				Assert.Same(volume, type.VolumeTypes.Single());
				Assert.Equal(8, type.NrOfChannels);
				Assert.True(type.MultiChannel);
				Assert.Equal(200, type.ModelCode);
				Assert.Equal(8, type.FirmwareId);
				Assert.Equal(2, type.Image.Width);
				// A type stored without an image loads with a null Image.
				Assert.Null(db.Manager.PipettorTypes.Single(t => t.Id == 1).Image);
			}
		}

		[Fact]
		public void LookupsFindTheCachedTypes()
		{
			using (var db = new TestDatabase())
			{
				var manager = db.Manager;
				Assert.Equal(12, manager.GetTipSpacingTypeById(2).Channels);
				// Each lookup returns null, or an empty list, when nothing matches.
				Assert.Null(manager.GetTipSpacingTypeById(9));
				Assert.Equal(1, manager.GetTipSpacingType(8).Id);
				Assert.Null(manager.GetTipSpacingType(96));
				Assert.Equal(2, manager.GetVolumeType(10.0m).Id);
				Assert.Null(manager.GetVolumeType(10.5m));
				Assert.Equal(new[] { 2, 3 }, manager.GetPipetteTypeByFirmwareId(8).Select(t => t.Id));
				Assert.Empty(manager.GetPipetteTypeByFirmwareId(99));

				// A firmware id of one type returns it whatever else is asked.
				Assert.Equal(1, manager.GetPipettorType(300m, true, 96, 7).Id);
				// Volume 300, multichannel, 8 channels and firmware 8 match type 2; with 12
				// channels or volume 10 nothing matches and null comes back.
				Assert.Equal(2, manager.GetPipettorType(300m, true, 8, 8).Id);
				Assert.Null(manager.GetPipettorType(300m, true, 12, 8));
				Assert.Null(manager.GetPipettorType(10m, true, 8, 8));
				// The overload with the voyager flag finds type 3 for volume 300, single-channel,
				// 12 channels and firmware 8.
				var voyager = manager.GetPipettorType(300m, false, 12, 8, false);
				Assert.Equal(3, voyager.Id);
				Assert.False(voyager.Voyager);
			}
		}

		[Fact]
		public void OwnersAreLoadedWithVersionsProgramsStepsAndHistory()
		{
			using (var db = new TestDatabase())
			{
				// Rows are inserted by position, so each VALUES list must follow the column order
				// in the schema.
				db.Execute("INSERT INTO tblCustomProgramOwner VALUES(3)");
				db.Execute("INSERT INTO tblPipette VALUES(3, 2, 'Lab 3', 'SN-3')");
				db.Execute("INSERT INTO tblPipetteVersion VALUES(1, 3, '4.70.2', '', '1.5')");
				// Program 7 has sort id 2 and program 6 has sort id 1, so they load as A and then
				// B, ordered by sort id, not by row id. Program 7's final NULL loads as
				// AssistVersion None, while program 6's final 1 loads as 1.
				db.Execute("INSERT INTO tblCustomProgram VALUES(7, 1, 1, 3, 2, 'B', 'd', 1, 2, 8, '2026-01-02 03:04:05', '2026-02-03 04:05:06', 1, 1, NULL)");
				db.Execute("INSERT INTO tblCustomProgram VALUES(6, 2, 0, 3, 1, 'A', 'd', 0, 1, 8, '2026-01-02', '2026-01-02', 1, 0, 1)");
				// Step 1 is a Purge with sort id 2 and step 2 is a Beep with sort id 1, so the
				// steps load as Beep and then Purge, with ids 2 and 1.
				db.Execute("INSERT INTO tblCustomProgramStep VALUES(1, 7, @p0, 2), (2, 7, @p1, 1)", (int)ActionId.Purge, (int)ActionId.Beep);
				// The Purge detail row belongs to step 1 and gives it speed 4.
				db.Execute("INSERT INTO tblCustomProgramStepPurge VALUES(1, 4)");
				db.Execute("INSERT INTO tblServiceHistory VALUES(1, 3, @p0, 'Serviced')", new DateTime(2026, 3, 4, 5, 6, 7));

				Assert.Same(db.Manager.CustomProgramOwners.Single(), db.Manager.GetCustomProgramOwner(3));
				Assert.Null(db.Manager.GetCustomProgramOwner(4));
				var pipette = db.Manager.Pipettors.Single();
				// The version text '4.70.2' loads as Version(4, 70, 2), and '1.5' loads as the
				// base unit version.
				Assert.Equal(new object[] { 3, 2, "Lab 3", "SN-3", new Version(4, 70, 2), new Version(1, 5) },
					new object[] { pipette.Id, pipette.Type.Id, pipette.Owner, pipette.SerialNumber, pipette.PipetteVersion, pipette.BaseUnitVersion });

				Assert.Equal(new[] { "A", "B" }, pipette.CustomPrograms.Select(p => p.Name));
				var program = pipette.CustomPrograms[1];
				Assert.Same(pipette, program.Owner);
				Assert.Equal(new object[] { 7, 2, 300m, 1, true, 2, 8, new DateTime(2026, 1, 2, 3, 4, 5), new DateTime(2026, 2, 3, 4, 5, 6), 1, true, CustomProgramAssistVersion.None },
					new object[] { program.Id, program.SortId, program.VolumeType.Volume, program.TipSpacingType.Id, program.ExtendedVolume,
						(int)program.Mode, (int)program.PipetteId, program.CreatedDate, program.LastChangedDate, (int)program.Generation,
						program.IsAssistCustomProgram, program.AssistVersion });
				Assert.Equal(1, (int)pipette.CustomPrograms[0].AssistVersion);
				Assert.Equal(new[] { ActionId.Beep, ActionId.Purge }, program.Steps.Select(s => s.ActionId));
				// Id is set from fldId even though its setter is private.
				Assert.Equal(new[] { (short)2, (short)1 }, program.Steps.Select(s => s.Id));
				Assert.Equal(4, ((CustomProgramStepPurge)program.Steps[1]).Speed);

				var entry = pipette.ServiceHistory.Single();
				Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7), entry.Date);
				Assert.Equal("Serviced", entry.Entry);
				// Entries read from the database have NewEntry false.
				Assert.False(entry.NewEntry);
			}
		}

		[Fact]
		public void PipetteIsInsertedUpdatedReloadedAndDeleted()
		{
			using (var db = new TestDatabase())
			{
				var pipette = db.StorePipette();
				// The first stored pipette gets Id 1 and is added to the cached owner list.
				Assert.Equal(1, pipette.Id);
				Assert.Contains(pipette, db.Manager.CustomProgramOwners);

				// Persist on a pipette that already has an Id updates its rows; a fresh manager
				// then loads the changed type, serial and base unit version.
				pipette.Type = db.Manager.PipettorTypes.Single(t => t.Id == 3);
				pipette.SerialNumber = "SN-2";
				pipette.BaseUnitVersion = new Version(2, 0);
				db.Manager.Persist(pipette);
				var other = db.NewManager();
				var loaded = other.Pipettors.Single();
				Assert.Equal(new object[] { 1, 3, "Lab 1", "SN-2", new Version(4, 70), new Version(2, 0) },
					new object[] { loaded.Id, loaded.Type.Id, loaded.Owner, loaded.SerialNumber, loaded.PipetteVersion, loaded.BaseUnitVersion });

				// These rows are changed directly in the database, so the next assertions can only
				// pass if Reload reads the rows again.
				db.Execute("UPDATE tblPipette SET fldOwner = 'Lab 9'");
				db.Execute("UPDATE tblPipetteVersion SET fldFirmware = '5.0'");
				other.Reload(loaded);
				Assert.Equal("Lab 9", loaded.Owner);
				Assert.Equal(new Version(5, 0), loaded.PipetteVersion);

				// A pipette whose first save fails stays new: without a version the insert throws.
				var unsaved = new Pipette(0, loaded.Type);
				// A new pipette without versions makes Persist throw, and its Id stays 0, so a
				// later Persist still treats it as new.
				Assert.Throws<NullReferenceException>(() => other.Persist(unsaved));
				Assert.Equal(0, unsaved.Id);

				var program = TestDatabase.NewProgram("P");
				program.VolumeType = other.GetVolumeType(300m);
				program.Steps.Add(new CustomProgramStepMix { Volume = 1m, Speed = 2, Cycles = 3, Tracking = 0.1m });
				loaded.CustomPrograms.Add(program);
				other.Persist(program);
				// Deleting the pipette clears its Id and removes its owner, version, program, step
				// and step detail rows.
				other.Delete(loaded);
				Assert.Equal(0, loaded.Id);
				Assert.Empty(other.CustomProgramOwners);
				foreach (var table in new[] { "tblPipette", "tblPipetteVersion", "tblCustomProgramOwner", "tblCustomProgram", "tblCustomProgramStep", "tblCustomProgramStepMix" })
					Assert.Equal(0, db.Count(table));
			}
		}

		/// <summary>
		/// The values of a step but its database id.
		/// </summary>
		private static Dictionary<string, object> Values(CustomProgramStep step)
		{
			// Reflection over the public properties, with Id left out, lets two steps of the same
			// class be compared by their values.
			return step.GetType().GetProperties().Where(p => p.Name != "Id").ToDictionary(p => p.Name, p => p.GetValue(step));
		}

		[Fact]
		public void CustomProgramIsStoredWithEveryStepTypeReloadedAndDeleted()
		{
			using (var db = new TestDatabase())
			{
				var pipette = db.StorePipette();
				var program = TestDatabase.NewProgram("All");
				program.VolumeType = db.Manager.GetVolumeType(300m);
				program.TipSpacingType = db.Manager.GetTipSpacingTypeById(1);
				program.SortId = 4;
				program.ExtendedVolume = true;
				program.Mode = (CustomProgramMode)2;
				program.PipetteId = (PipetteId)8;
				program.Generation = (CustomProgramGeneration)1;
				program.IsAssistCustomProgram = true;
				program.AssistVersion = (CustomProgramAssistVersion)3;
				var steps = new CustomProgramStep[]
				{
					new CustomProgramStepAspirate { Volume = 150.5m, Speed = 5, Tracking = 0.25m },
					new CustomProgramStepDispense { Volume = 100m, Speed = 4, Tracking = 0.5m },
					new CustomProgramStepDispenseNBO { Volume = 50m, Speed = 3, Tracking = 0.75m },
					new CustomProgramStepMix { Volume = 20m, Speed = 2, Cycles = 6, Tracking = 1.5m },
					new CustomProgramStepMixNBO { Volume = 30m, Speed = 1, Cycles = 7, Tracking = 2.5m },
					new CustomProgramStepPurge { Speed = 6 },
					new CustomProgramStepPrompt { Line1 = "one", Line2 = "two", Line3 = "three" },
					new CustomProgramStepSpacing { Spacing = 9.5m },
					new CustomProgramStepSetZHeight { ZHeight = 12.25m, ZHeightPos = (ZHeightPos)2 },
					new CustomProgramStepTipAlign { PositionA = true, PositionB = false, ColumnDetent = (ColumnDetent)1, AlignmentStrength = 3 },
					new CustomProgramStepTipAlign2Strengths { PositionA = false, PositionB = true, ColumnDetent = (ColumnDetent)2, AlignmentStrengthA = 4, AlignmentStrengthB = 5 },
					new CustomProgramStepMoveAbsolute { PositionX = 10.5m, PositionZ = 20.5m },
					new CustomProgramStepMoveX { MoveX = 30.5m },
					new CustomProgramStepMoveY { PositionY = 7 },
					new CustomProgramStepMoveZ { PositionZ = 40.5m },
					new CustomProgramStepBlowOut(),
					new CustomProgramStepBlowIn(),
					new CustomProgramStepDelay { Delay = 1.5m },
					new CustomProgramStepTimer { Unit = true, Delay = 3 },
					new CustomProgramStepLoop { LoopToStep = 2, LoopCount = 5 },
					new CustomProgramStepTipChange(),
					new CustomProgramStepCall { StringSize = 12, NameSubProgram = "Rinse" },
					new CustomProgramStepTipLoad(),
					new CustomProgramStepTipEject(),
					new CustomProgramStepBeep()
				};
				// Sort ids run from 1 to 25 in array order, so the loaded steps should come back
				// in this order.
				for (int i = 0; i < steps.Length; i++)
				{
					steps[i].SortId = i + 1;
					program.Steps.Add(steps[i]);
				}
				pipette.CustomPrograms.Add(program);
				db.Manager.Persist(program);
				Assert.Equal(1, program.Id);

				var other = db.NewManager();
				var loaded = other.Pipettors.Single().CustomPrograms.Single();
				// Every property of every step, ActionId included, must survive a save followed by
				// a load in another manager.
				Assert.Equal(steps.Select(Values), loaded.Steps.Select(Values));
				// Step ids follow the order in which the steps were written, from 1 to 25.
				Assert.Equal(Enumerable.Range(1, steps.Length), loaded.Steps.Select(s => (int)s.Id));
				Assert.Equal(new object[] { "All", "All description", 300m, 1, 4, true, 2, 8, 1, true, 3, program.CreatedDate, program.LastChangedDate },
					new object[] { loaded.Name, loaded.Description, loaded.VolumeType.Volume, loaded.TipSpacingType.Id, loaded.SortId,
						loaded.ExtendedVolume, (int)loaded.Mode, (int)loaded.PipetteId, (int)loaded.Generation, loaded.IsAssistCustomProgram,
						(int)loaded.AssistVersion, loaded.CreatedDate, loaded.LastChangedDate });

				// Update: the steps are written anew, and the old detail rows go.
				program.Name = "Changed";
				// Only the last step, the Beep, is left.
				program.Steps.RemoveRange(0, steps.Length - 1);
				db.Manager.Persist(program);
				Assert.Equal(1, db.Count("tblCustomProgram"));
				Assert.Equal(1, db.Count("tblCustomProgramStep"));
				// The detail rows of the removed steps are gone after the update.
				Assert.Equal(0, db.Count("tblCustomProgramStepAspirate") + db.Count("tblCustomProgramStepTipAlign") + db.Count("tblCustomProgramStepCall"));

				// A save that fails keeps the stored steps and leaves a new program new: without a
				// volume type the update and the insert throw.
				program.VolumeType = null;
				// With VolumeType null the save throws, and the step count is still 1 afterwards,
				// so the stored steps are kept.
				Assert.Throws<NullReferenceException>(() => db.Manager.Persist(program));
				Assert.Equal(1, db.Count("tblCustomProgramStep"));
				var unsaved = TestDatabase.NewProgram("Unsaved");
				pipette.CustomPrograms.Add(unsaved);
				Assert.Throws<NullReferenceException>(() => db.Manager.Persist(unsaved));
				// A new program whose first save fails keeps Id 0.
				Assert.Equal(0, unsaved.Id);

				// Reload refreshes the instance in place and keeps it once in its owner's list.
				other.Reload(loaded);
				Assert.Equal("Changed", loaded.Name);
				// The remaining step has id 1 because the steps were written anew.
				Assert.Equal(new object[] { ActionId.Beep, 1 }, new object[] { loaded.Steps.Single().ActionId, (int)loaded.Steps.Single().Id });
				// The reloaded instance is still the only program in its owner's list.
				Assert.Same(loaded, other.Pipettors.Single().CustomPrograms.Single());

				db.Manager.Delete(program);
				// Delete sets the Id back to 0 and removes the program row together with its step
				// rows.
				Assert.Equal(0, program.Id);
				Assert.Equal(0, db.Count("tblCustomProgram") + db.Count("tblCustomProgramStep"));

				// Update4700Delete removes the program with its steps and every detail row.
				var old = TestDatabase.NewProgram("Old");
				old.VolumeType = db.Manager.GetVolumeType(10m);
				// All 25 step objects are added again, so every step detail table gets a row.
				old.Steps.AddRange(steps);
				pipette.CustomPrograms.Add(old);
				db.Manager.Persist(old);
				db.Manager.Update4700Delete(old);
				Assert.Equal(0, old.Id);
				// Lists every table whose name starts with tblCustomProgram except the owner
				// table, and expects each to be empty after Update4700Delete.
				foreach (var table in db.Manager.ExecuteTable(db.Manager.CreateNewCommand("SELECT name FROM sqlite_master WHERE name LIKE 'tblCustomProgram%' AND name <> 'tblCustomProgramOwner'")).Rows.Cast<DataRow>())
					Assert.Equal(0, db.Count((string)table[0]));
			}
		}

		[Fact]
		public void ServiceHistoryIsStoredReplacedAndDeleted()
		{
			using (var db = new TestDatabase())
			{
				var pipette = db.StorePipette();
				var first = new ServiceHistoryEntry { Date = new DateTime(2026, 5, 1, 8, 0, 0), Entry = "Calibrated", NewEntry = true };
				pipette.ServiceHistory.Add(first);
				db.Manager.Persist(first, pipette);
				// A new manager reads the stored entry back.
				Assert.Equal("Calibrated", db.NewManager().Pipettors.Single().ServiceHistory.Single().Entry);

				pipette.ServiceHistory.Add(new ServiceHistoryEntry { Date = new DateTime(2026, 6, 1, 9, 0, 0), Entry = "Seals", NewEntry = true });
				db.Manager.DeleteServiceHistory(pipette);
				db.Manager.PersistServiceHistory(pipette);
				// After the delete and the re-persist, the two entries are stored with ids 1 and
				// 2.
				Assert.Equal(new[] { 1, 2 }, db.Manager.ExecuteTable(db.Manager.CreateNewCommand("SELECT fldId FROM tblServiceHistory ORDER BY fldId"))
					.Rows.Cast<DataRow>().Select(r => (int)(short)r[0]));

				// A reload replaces the list with the stored entries.
				db.Manager.Reload(pipette);
				Assert.Equal(new[] { "Calibrated", "Seals" }, pipette.ServiceHistory.Select(e => e.Entry));
				Assert.Equal(new DateTime(2026, 6, 1, 9, 0, 0), pipette.ServiceHistory[1].Date);
				// After the reload, every entry in the list comes from the database, so all have
				// NewEntry false.
				Assert.All(pipette.ServiceHistory, e => Assert.False(e.NewEntry));

				db.Manager.DeleteServiceHistory(pipette);
				// DeleteServiceHistory removes every stored entry of the pipette.
				Assert.Equal(0, db.Count("tblServiceHistory"));
			}
		}

		[Fact]
		public void BackupKeepsOneRowForThisMachine()
		{
			using (var db = new TestDatabase(false))
			{
				// A row for another machine, with id 5, must survive this machine's backups.
				db.Execute("INSERT INTO tblBackup VALUES(5, 'other machine', '<other/>')");
				db.Manager.Persist("<backup n=\"1\"/>");
				db.Manager.Persist("<backup n=\"2\"/>");

				var rows = db.Manager.ExecuteTable(db.Manager.CreateNewCommand("SELECT * FROM tblBackup ORDER BY fldId")).Rows;
				Assert.Equal(2, rows.Count);
				// Only two rows remain: this machine's row, with id 6, holds the latest XML.
				Assert.Equal(new object[] { (short)6, Environment.MachineName, "<backup n=\"2\"/>" }, rows[1].ItemArray);
			}
		}

		[Fact]
		public void GenericAccessRunsCommandsAndUpdatesTables()
		{
			using (var db = new TestDatabase(false))
			{
				var manager = db.Manager;
				Assert.Equal(0, manager.GetDbValue<int>(manager.CreateNewCommand("SELECT MAX(fldId) FROM tblColor")));
				Assert.Null(manager.GetDbValue<string>(manager.CreateNewCommand("SELECT fldText FROM tblServiceHistory")));
				Assert.Equal(2, db.Execute("INSERT INTO tblColor VALUES(1, 1, 2, 3), (2, 4, 5, 6)"));
				Assert.Equal(2L, manager.GetDbValue<long>(manager.CreateNewCommand("SELECT MAX(fldId) FROM tblColor")));

				var table = manager.ExecuteTable(manager.CreateNewCommand("SELECT * FROM tblColor ORDER BY fldId"));
				// The columns come back as short values.
				Assert.Equal(new object[] { (short)2, (short)4, (short)5, (short)6 }, table.Rows[1].ItemArray);
				// One changed row, one deleted row and one added row make the three rows that
				// UpdateTable reports.
				table.Rows[0]["fldRed"] = (short)9;
				table.Rows[1].Delete();
				table.Rows.Add((short)3, (short)7, (short)8, (short)9);
				// The insert sets only the id and red columns; the other two columns are written
				// as 0.
				var insert = manager.CreateNewCommand("INSERT INTO tblColor VALUES(@id, @red, 0, 0)");
				// The source column binds each parameter to that column of the DataRow being
				// saved.
				insert.Parameters.Add(manager.CreateNewParameter("@id", DbType.Int16, "fldId"));
				insert.Parameters.Add(manager.CreateNewParameter("@red", DbType.Int16, "fldRed"));
				var update = manager.CreateNewCommand("UPDATE tblColor SET fldRed = @red WHERE fldId = @id");
				update.Parameters.Add(manager.CreateNewParameter("@red", DbType.Int16, "fldRed"));
				update.Parameters.Add(manager.CreateNewParameter("@id", DbType.Int16, "fldId"));
				var delete = manager.CreateNewCommand("DELETE FROM tblColor WHERE fldId = @id");
				delete.Parameters.Add(manager.CreateNewParameter("@id", DbType.Int16, "fldId"));
				Assert.Equal(3, manager.UpdateTable(table, insert, update, delete));
				// Row 1 now has red 9, row 2 is gone and row 3 was inserted with red 7.
				Assert.Equal("1:9,3:7", string.Join(",", manager.ExecuteTable(manager.CreateNewCommand("SELECT * FROM tblColor ORDER BY fldId"))
					.Rows.Cast<DataRow>().Select(r => r["fldId"] + ":" + r["fldRed"])));

				// A command made with its connection runs on it, and the connection stays open.
				var injected = manager.CreateNewCommand("DELETE FROM tblColor", true);
				// With injectConnection true, the command's connection is already open.
				Assert.Equal(ConnectionState.Open, injected.Connection.State);
				// The command deletes the two remaining rows, and its connection stays open
				// afterwards.
				Assert.Equal(2, manager.ExecuteNonQuery(injected));
				Assert.Equal(ConnectionState.Open, injected.Connection.State);
				// The caller owns the open connection and closes it here.
				injected.Connection.Close();
			}
		}
	}
}
