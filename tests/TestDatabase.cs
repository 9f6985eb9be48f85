/*
 * A new database file for one test, made from the shipped schema with a few reference rows, and the
 * objects the tests store in it.
 */
using System;
using System.IO;
using System.Linq;

using BusinessObject;
using BusinessObject.CustomProgram;
using DatabaseInterface;

namespace DatabaseInterface.Tests
{
	internal sealed class TestDatabase : IDisposable
	{
		public string Filename { get; private set; }
		public SqLiteDatabaseManager Manager { get; private set; }

		/// <summary>
		/// Reference rows: tip spacings 1 (8 channels) and 2 (12 channels); volume types 1 (300,
		/// blue) and 2 (10, red); pipette types 1 (single channel, firmware 7, volume 10), 2 (8
		/// channels with spacing 1 and an image, firmware 8, volume 300) and 3 (Voyager with spacing
		/// 2, firmware 8, volume 300).
		/// </summary>
		public TestDatabase(bool referenceRows = true)
		{
			Filename = Path.Combine(Path.GetTempPath(), "dbi-" + Guid.NewGuid().ToString("N") + ".db3");
			Manager = new SqLiteDatabaseManager(Filename);
			Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
			if (!referenceRows)
				return;
			Execute("INSERT INTO tblTipSpacingType VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", 1, 9m, 20m, 0.5m, 8, 9.5m, 9m, 10m);
			Execute("INSERT INTO tblTipSpacingType VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", 2, 4.5m, 9m, 0.1m, 12, 4.5m, 4.5m, 4.5m);
			Execute("INSERT INTO tblColor VALUES(1, 255, 0, 0), (2, 0, 0, 255)");
			Execute("INSERT INTO tblVolumeType VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
				1, 300m, 2, "1%", 30m, 20m, 300m, 330m, 0.5m, 1m, 12.5m, 6.25m);
			Execute("INSERT INTO tblVolumeType VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
				2, 10m, 1, "2%", 0.5m, 0.2m, 10m, 12m, 0.01m, 0.1m, 400m, 200m);
			Execute("INSERT INTO tblPipetteType VALUES(@p0, @p1, @p2, @p3, @p4, @p5)", 1, DBNull.Value, 0, 100, 7, DBNull.Value);
			Execute("INSERT INTO tblPipetteType VALUES(@p0, @p1, @p2, @p3, @p4, @p5)", 2, 1, 8, 200, 8, Png);
			Execute("INSERT INTO tblPipetteType VALUES(@p0, @p1, @p2, @p3, @p4, @p5)", 3, 2, 0, 300, 8, DBNull.Value);
			Execute("INSERT INTO tblPipetteTypeVolumeTypeMap VALUES(1, 2), (2, 1), (3, 1)");
		}

		/// <summary>
		/// A 2 x 1 PNG image.
		/// </summary>
		public static readonly byte[] Png = Convert.FromBase64String(
			"iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAYAAAD0In+KAAAADklEQVR4nGP4z8AAQv8BD/kD/YURmXYAAAAASUVORK5CYII=");

		public int Execute(string sql, params object[] values)
		{
			var command = Manager.CreateNewCommand(sql);
			for (int i = 0; i < values.Length; i++)
				command.Parameters.Add(Manager.CreateNewParameter("@p" + i, values[i]));
			return Manager.ExecuteNonQuery(command);
		}

		public int Count(string table)
		{
			return Manager.GetDbValue<int>(Manager.CreateNewCommand("SELECT COUNT(*) FROM " + table));
		}

		public SqLiteDatabaseManager NewManager()
		{
			return new SqLiteDatabaseManager(Filename);
		}

		/// <summary>
		/// Stores a new pipette of type 2 through the manager.
		/// </summary>
		public Pipette StorePipette()
		{
			var pipette = new Pipette(0, Manager.PipettorTypes.Single(t => t.Id == 2))
			{
				Owner = "Lab 1",
				SerialNumber = "SN-1",
				PipetteVersion = new Version(4, 70),
				BaseUnitVersion = new Version(1, 2)
			};
			Manager.Persist(pipette);
			return pipette;
		}

		public static CustomProgram NewProgram(string name)
		{
			return new CustomProgram
			{
				Name = name,
				Description = name + " description",
				CreatedDate = new DateTime(2026, 1, 2, 3, 4, 5),
				LastChangedDate = new DateTime(2026, 6, 7, 8, 9, 10)
			};
		}

		public void Dispose()
		{
			File.Delete(Filename);
		}
	}
}
