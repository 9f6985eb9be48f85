/*
 * Creates a new database from the shipped schema at the path given on the command line, adds a few
 * reference rows and runs every job of SqLiteDatabaseManager on it, printing what it loads.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

using BusinessObject;
using BusinessObject.CustomProgram;
using BusinessObject.CustomProgram.Step;
using BusinessObject.CustomProgram.Step.Type;

namespace DatabaseInterface.Example
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			// Exactly one argument, the database path, is accepted; any other count prints the
			// usage line to standard error and exits with code 1.
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: dotnet run --project example -- <database path>");
				return 1;
			}
			// Removes any earlier file at the path so the schema below runs on an empty database;
			// File.Delete does not throw when the file is absent.
			File.Delete(args[0]);
			var manager = new SqLiteDatabaseManager(args[0]);

			#region Create the database
			// The schema script is read from Schema.sql beside the program's binaries and passed
			// to ExecuteNonQuery as one command, so the tables exist before any insert below.
			manager.ExecuteNonQuery(manager.CreateNewCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql"))));
			// The reference rows are inserted by position, so each value list must follow the
			// column order of its table in Schema.sql; the 8 here is what GetTipSpacingType(8)
			// finds further down.
			Execute(manager, "INSERT INTO tblTipSpacingType VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", 1, 9m, 20m, 0.5m, 8, 9m, 9m, 9m);
			Execute(manager, "INSERT INTO tblColor VALUES(@p0, @p1, @p2, @p3)", 1, 255, 0, 0);
			Execute(manager, "INSERT INTO tblColor VALUES(@p0, @p1, @p2, @p3)", 2, 0, 0, 255);
			// The second value is the volume that GetVolumeType(300m) and GetVolumeType(10m) look
			// up below, so volume type 1 is the 300 one and volume type 2 the 10 one.
			Execute(manager, "INSERT INTO tblVolumeType VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
				1, 300m, 2, "1%", 30m, 20m, 300m, 330m, 0.5m, 1m, 12.5m, 6.25m);
			Execute(manager, "INSERT INTO tblVolumeType VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
				2, 10m, 1, "2%", 0.5m, 0.2m, 10m, 12m, 0.01m, 0.1m, 400m, 200m);
			// One single-channel type, and one 8-channel type with a tip spacing and an image.
			Execute(manager, "INSERT INTO tblPipetteType VALUES(@p0, @p1, @p2, @p3, @p4, @p5)", 1, DBNull.Value, 0, 100, 7, DBNull.Value);
			// Type 2 points at tip spacing 1, has 8 channels, model 200, firmware 8 and a PNG
			// image; type 1 has no spacing and no image, so the listing prints "none" for both.
			Execute(manager, "INSERT INTO tblPipetteType VALUES(@p0, @p1, @p2, @p3, @p4, @p5)", 2, 1, 8, 200, 8, NewImage());
			// Each map row pairs a pipette type with a volume type: type 1 with volume type 2 (10)
			// and type 2 with volume type 1 (300). That pairing is why GetPipettorType(300m, true,
			// 8, 8) returns type 2.
			Execute(manager, "INSERT INTO tblPipetteTypeVolumeTypeMap VALUES(@p0, @p1)", 1, 2);
			Execute(manager, "INSERT INTO tblPipetteTypeVolumeTypeMap VALUES(@p0, @p1)", 2, 1);
			#endregion

			#region Types and lookups
			foreach (var spacing in manager.TipSpacingTypes)
				Console.WriteLine("Tip spacing {0}: {1} channels, {2} to {3}", spacing.Id, spacing.Channels, spacing.SpacingMin, spacing.SpacingMax);
			foreach (var volume in manager.VolumeTypes)
				Console.WriteLine("Volume type {0}: {1} ul, colour {2}", volume.Id, volume.Volume, volume.ColorCode.Name);
			foreach (var type in manager.PipettorTypes)
				Console.WriteLine("Pipette type {0}: firmware {1}, {2} channel(s), multichannel {3}, spacing {4}, volumes {5}, image {6}",
					type.Id, type.FirmwareId, type.NrOfChannels, type.MultiChannel, type.TipSpacingType == null ? "none" : type.TipSpacingType.Id.ToString(),
					string.Join("/", type.VolumeTypes.Select(v => v.Volume)), type.Image == null ? "none" : type.Image.Width + "x" + type.Image.Height);
			// The lookups return null when nothing matches, so each .Id here relies on the rows
			// inserted above; only type 2 has firmware 8, which is what lets Single() succeed.
			Console.WriteLine("GetTipSpacingType(8) = {0}", manager.GetTipSpacingType(8).Id);
			Console.WriteLine("GetVolumeType(10) = {0}", manager.GetVolumeType(10m).Id);
			Console.WriteLine("GetPipetteTypeByFirmwareId(8) = {0}", manager.GetPipetteTypeByFirmwareId(8).Single().Id);
			var pipetteType = manager.GetPipettorType(300m, true, 8, 8);
			Console.WriteLine("GetPipettorType(300, multi, 8, firmware 8) = {0}", pipetteType.Id);
			#endregion

			#region Pipette, custom program and service history
			// Id 0 marks a pipette that is not stored yet. The versions must be set, because the
			// tests show Persist throws NullReferenceException on a new pipette without one.
			var pipette = new Pipette(0, pipetteType)
			{
				Owner = "Lab 1",
				SerialNumber = "SN-0001",
				PipetteVersion = new Version(4, 70),
				BaseUnitVersion = new Version(1, 2)
			};
			// Stores the pipette and gives it an Id, which must happen before the program is
			// persisted, since the program row refers to its owner's Id.
			manager.Persist(pipette);
			var program = new CustomProgram
			{
				VolumeType = manager.GetVolumeType(300m),
				TipSpacingType = pipetteType.TipSpacingType,
				SortId = 1,
				Name = "Dilution",
				Description = "Aspirate, wait, align, call",
				CreatedDate = DateTime.Now,
				LastChangedDate = DateTime.Now
			};
			program.Steps.Add(new CustomProgramStepAspirate { SortId = 1, Volume = 150m, Speed = 5, Tracking = 0.5m });
			program.Steps.Add(new CustomProgramStepTimer { SortId = 2, Unit = true, Delay = 3 });
			program.Steps.Add(new CustomProgramStepTipAlign { SortId = 3, PositionA = true, AlignmentStrength = 2 });
			program.Steps.Add(new CustomProgramStepCall { SortId = 4, StringSize = 8, NameSubProgram = "Rinse" });
			program.Steps.Add(new CustomProgramStepBeep { SortId = 5 });
			// Adding the program to CustomPrograms sets its Owner, which Persist(program) on the
			// next line needs.
			pipette.CustomPrograms.Add(program);
			manager.Persist(program);
			// NewEntry true marks an entry that is not yet stored; entries read back from the
			// database have it false.
			var entry = new ServiceHistoryEntry { Date = new DateTime(2026, 12, 1, 9, 30, 0), Entry = "Calibrated", NewEntry = true };
			pipette.ServiceHistory.Add(entry);
			manager.Persist(entry, pipette);
			#endregion

			#region Load with a second manager, update, reload and delete
			// A second manager on the same file loads everything anew from the database, so what
			// it prints is what was actually stored, not the objects built above.
			var second = new SqLiteDatabaseManager(args[0]);
			Console.WriteLine("Second manager: {0} owner(s), {1} pipette(s)", second.CustomProgramOwners.Count, second.Pipettors.Count);
			var loaded = second.Pipettors.Single();
			Print(loaded);
			loaded.Owner = "Lab 2";
			loaded.PipetteVersion = new Version(4, 71);
			second.Persist(loaded);
			loaded.ServiceHistory.Add(new ServiceHistoryEntry { Date = new DateTime(2026, 12, 20, 14, 0, 0), Entry = "Seals replaced", NewEntry = true });
			// Deleting the stored history and then persisting the list replaces the stored entries
			// with the two entries now in the list.
			second.DeleteServiceHistory(loaded);
			second.PersistServiceHistory(loaded);
			var loadedProgram = loaded.CustomPrograms.Single();
			loadedProgram.Name = "Dilution 2";
			// Index 4 is the fifth step, the Beep. Persist writes the steps anew, so the Beep's
			// rows are removed from the database.
			loadedProgram.Steps.RemoveAt(4);
			second.Persist(loadedProgram);
			// Reload refreshes these instances in place from the database, so the second Print
			// shows the stored owner, version, name and steps.
			second.Reload(loaded);
			second.Reload(loaded.CustomPrograms.Single());
			Console.WriteLine("After update and reload:");
			Print(loaded);

			second.Delete(loaded.CustomPrograms.Single());
			// This copy has no tip spacing type and a single MoveY step, so it gets a row in the
			// MoveY detail table that Update4700Delete must remove.
			var copy = new CustomProgram { VolumeType = program.VolumeType, Name = "Old", Description = "", CreatedDate = DateTime.Now, LastChangedDate = DateTime.Now };
			copy.Steps.Add(new CustomProgramStepMoveY { SortId = 1, PositionY = 4 });
			loaded.CustomPrograms.Add(copy);
			second.Persist(copy);
			second.Update4700Delete(copy);
			// Deleting the pipette also removes its owner row and any programs it still holds, so
			// the counts printed below are expected to be zero, and a new manager loads no
			// pipettes.
			second.Delete(loaded);
			Console.WriteLine("After deletes: {0} program row(s), {1} step row(s), {2} MoveY row(s), {3} pipette row(s), {4} pipette(s) loaded",
				second.GetDbValue<int>(second.CreateNewCommand("SELECT COUNT(*) FROM tblCustomProgram")),
				second.GetDbValue<int>(second.CreateNewCommand("SELECT COUNT(*) FROM tblCustomProgramStep")),
				second.GetDbValue<int>(second.CreateNewCommand("SELECT COUNT(*) FROM tblCustomProgramStepMoveY")),
				second.GetDbValue<int>(second.CreateNewCommand("SELECT COUNT(*) FROM tblPipette")),
				new SqLiteDatabaseManager(args[0]).Pipettors.Count);
			#endregion

			#region Backup
			// Persist(string) keeps one backup row per machine name, so after two calls this
			// machine has a single row that holds the second XML.
			manager.Persist("<backup n=\"1\"/>");
			manager.Persist("<backup n=\"2\"/>");
			var backups = manager.ExecuteTable(manager.CreateNewCommand("SELECT * FROM tblBackup"));
			Console.WriteLine("Backups: {0} row(s); {1}: {2}", backups.Rows.Count, backups.Rows[0]["fldMachineName"], backups.Rows[0]["fldBackupXml"]);
			#endregion

			#region A database that cannot be opened
			// The folder does not exist, so the database cannot be opened. Constructing the
			// manager succeeds; the failure only shows when a list is first read.
			var missing = new SqLiteDatabaseManager(Path.Combine(Path.GetTempPath(), "no-such-folder", "missing.db3"));
			// The handler is attached before the first read, because the tests show
			// DatabaseNotFound is raised during that read.
			missing.DatabaseNotFound += (sender, e) =>
				Console.WriteLine("DatabaseNotFound: {0}: {1}", e.ConnectionString, e.ExceptionObject.Message);
			// After the event is raised the read still throws, so without this catch the program
			// would end here.
			try
			{
				Console.WriteLine("Tip spacings: {0}", missing.TipSpacingTypes.Count);
			}
			catch (Exception e)
			{
				Console.WriteLine("The load then fails: {0}", e.GetType().Name);
			}
			#endregion
			return 0;
		}

		/// <summary>
		/// Runs a parameterised statement, with the values bound to @p0, @p1 and so on.
		/// </summary>
		private static void Execute(IDatabaseManager manager, string sql, params object[] values)
		{
			// Parameter names follow the position of each value, so value i binds to @pi and the
			// SQL must use @p0, @p1 and so on in the same order.
			var command = manager.CreateNewCommand(sql);
			for (int i = 0; i < values.Length; i++)
				command.Parameters.Add(manager.CreateNewParameter("@p" + i, values[i]));
			manager.ExecuteNonQuery(command);
		}

		private static byte[] NewImage()
		{
			// A blank 4 by 3 bitmap saved as PNG supplies the image bytes for pipette type 2; it
			// is printed back as 4x3.
			using (var bitmap = new Bitmap(4, 3))
			using (var stream = new MemoryStream())
			{
				bitmap.Save(stream, ImageFormat.Png);
				return stream.ToArray();
			}
		}

		private static void Print(Pipette pipette)
		{
			Console.WriteLine("Pipette {0}: type {1}, owner {2}, serial {3}, firmware {4}, base unit {5}",
				pipette.Id, pipette.Type.Id, pipette.Owner, pipette.SerialNumber, pipette.PipetteVersion, pipette.BaseUnitVersion);
			// VolumeType is read without a null check and must be set on every stored program;
			// TipSpacingType may be null.
			foreach (var program in pipette.CustomPrograms)
			{
				Console.WriteLine("  Program {0} '{1}': {2} ul, spacing {3}, created {4:yyyy-MM-dd}", program.Id, program.Name,
					program.VolumeType.Volume, program.TipSpacingType == null ? "none" : program.TipSpacingType.Id.ToString(), program.CreatedDate);
				foreach (var step in program.Steps)
					Console.WriteLine("    Step {0} (id {1}): {2}", step.SortId, step.Id, step.ActionId);
			}
			foreach (var entry in pipette.ServiceHistory)
				Console.WriteLine("  History {0:yyyy-MM-dd HH:mm}: {1}", entry.Date, entry.Entry);
		}
	}
}
