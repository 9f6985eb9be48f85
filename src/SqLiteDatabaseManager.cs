/*
 * Maps pipette data between one SQLite file and business objects, opening a new connection for
 * each unit of work. The lists of tip spacing, volume and pipette types are read together on the
 * first access to any of them and kept for the life of the instance. Pipettes, with their
 * versions, custom programs, steps and service history, are loaded the first time
 * CustomProgramOwners is read. The Persist, Delete and Reload overloads write or refresh these
 * objects, and new ids are taken as a table's current maximum plus one. The Execute and Create
 * helpers run commands: a command without a connection gets one opened and closed around the call,
 * while a command that carries a connection and transaction runs inside them.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Drawing;

using BusinessObject;
using BusinessObject.HelperClasses;
using BusinessObject.CustomProgram;
using BusinessObject.CustomProgram.Step;
using BusinessObject.CustomProgram.Step.Type;

namespace DatabaseInterface
{
	/// <summary>
	/// Implements IDatabaseManager over a single SQLite file whose path is fixed at construction.
	/// The instance caches the type lists and owners it loads, so every caller is handed the same
	/// object instances.
	/// </summary>
	public class SqLiteDatabaseManager : IDatabaseManager
	{
		#region Event definition
		/// <summary>
		/// Raised from GetNewOpenConnection when opening a connection throws. The handler gets the
		/// connection string and the exception, and the caller then carries on with the connection
		/// that did not open.
		/// </summary>
		public event EventHandler<DatabaseNotFoundEventArgs> DatabaseNotFound;
		protected virtual void OnDatabaseNotFound(DatabaseNotFoundEventArgs e)
		{
			// Raising is skipped when no handler is subscribed, because invoking a null delegate
			// would throw NullReferenceException.
			if (DatabaseNotFound != null)
				DatabaseNotFound(this, e);
		}
		#endregion

		/// <summary>
		/// Holds the path passed to the constructor; it is not updated if ConnectionString is
		/// reassigned later.
		/// </summary>
		public string Filename { get; private set; }

		#region Constructors
		public SqLiteDatabaseManager(string databaseFullFilename)
		{
			Filename = databaseFullFilename;
			// Builds the minimal SQLite connection string. For example, a path of pipettes.db3
			// gives Data Source=pipettes.db3.
			ConnectionString = string.Format("Data Source={0}", databaseFullFilename);
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Every read and write path gets its connection here, and the caller owns the returned
		/// connection and must close it. An exception from Open is not rethrown: it is reported
		/// through DatabaseNotFound and the connection is returned unopened, so a later command on
		/// it throws when it runs.
		/// </summary>
		protected SQLiteConnection GetNewOpenConnection()
		{
			var newConnection = new SQLiteConnection(ConnectionString);
			try
			{
				newConnection.Open();
			}
			catch (Exception e)
			{
				OnDatabaseNotFound(new DatabaseNotFoundEventArgs(ConnectionString, e));
			}
			return newConnection;
		}

		/// <summary>
		/// Returns the largest value in the column, or 0 when the table is empty because GetDbValue
		/// maps NULL to default(int). Callers add 1 to get a new id, so an empty table starts at 1.
		/// The table and column names are formatted straight into the SQL, so they must be fixed
		/// identifiers. The query runs on a new connection opened by GetDbValue, outside any
		/// transaction the caller holds.
		/// </summary>
		private int GetMaxDatabaseValue(string tablename, string columnName = "fldId")
		{
			return GetDbValue<int>(new SQLiteCommand(string.Format("SELECT MAX({0}) FROM {1}", columnName, tablename)));
		}
		#endregion

		#region Type Loading functions
		/// <summary>
		/// The PipettorTypes, VolumeTypes and TipSpacingTypes getters call InitializeTypes while
		/// this flag is false.
		/// </summary>
		public bool TypesInitialized { get; protected set; }

		#region InitializeTypes
		protected virtual void InitializeTypes()
		{
			// This must be set first. The loaders read TipSpacingTypes and VolumeTypes through
			// their getters, and with the flag still false each read would call InitializeTypes
			// again and recurse.
			TypesInitialized = true;

			// The order matters. Pipette types look up their tip spacing by id and their volume
			// types in VolumeTypes, so both lists must be filled before LoadPipettorTypes runs.
			LoadTipSpacingTypes();
			LoadVolumeTypes();
			LoadPipettorTypes();
		}
		#endregion

		#region LoadTipSpacingTypes
		/// <summary>
		/// Loads the list of available tip spacing types and creates the internal list to access them.
		/// </summary>
		private void LoadTipSpacingTypes()
		{
			// The list is replaced through the setter, and reading it back below goes through the
			// getter, which returns this field because TypesInitialized is already true. Ids and
			// channel counts are unboxed as Int16 and spacing values as decimal, so the stored
			// columns must come back as exactly those types or the cast throws
			// InvalidCastException.
			TipSpacingTypes = new List<TipSpacingType>();
			DataTable dt = ExecuteTable(new SQLiteCommand("SELECT * FROM tblTipSpacingType"));
			foreach (DataRow row in dt.Rows)
			{
				var tipSpacing = new TipSpacingType((Int16)row["fldId"])
				{
					SpacingMin = (decimal)row["fldSpacingMin"],
					SpacingMax = (decimal)row["fldSpacingMax"],
					SpacingStep = (decimal)row["fldSpacingStep"],
					Channels = (Int16)row["fldChannels"],
					DefaultFirst = (decimal)row["fldDefaultFirst"],
					DefaultMiddle = (decimal)row["fldDefaultMiddle"],
					DefaultLast = (decimal)row["fldDefaultLast"]
				};
				TipSpacingTypes.Add(tipSpacing);
			}
		}
		#endregion

		#region LoadColorList

		/// <summary>
		/// Loads the list of available colors and creates the internal list to translate a color id to a color
		/// </summary>
		/// <returns>a dictionary containing used colors</returns>
		private Dictionary<Int16, Color> InitColorList()
		{
			// Maps tblColor ids to fully opaque colours built from the stored red, green and blue
			// values. A duplicate id makes Add throw ArgumentException, and a component outside 0
			// to 255 makes FromArgb throw.
			var colorList = new Dictionary<Int16, Color>();
			foreach (DataRow row in ExecuteTable(new SQLiteCommand("SELECT * FROM tblColor")).Rows)
			{
				var color = Color.FromArgb(255, (Int16)row["fldRed"], (Int16)row["fldGreen"], (Int16)row["fldBlue"]);
				colorList.Add((Int16)row["fldId"], color);
			}
			return colorList;
		}

		private Dictionary<Int16, Color> _colorList;
		/// <summary>
		/// Loads tblColor on first read and keeps the dictionary. Only the newer volume type layout
		/// reads it, through GetColor.
		/// </summary>
		private Dictionary<Int16, Color> ColorList
		{
			get
			{
				if (_colorList == null)
					_colorList = InitColorList();
				return _colorList;
			}
			set { _colorList = value; }
		}

		/// <summary>
		/// An unknown id does not throw; it leaves the result as the default Color, whose ARGB
		/// value is 0.
		/// </summary>
		private Color GetColor(Int16 colorId)
		{
			Color color = new Color();
			ColorList.TryGetValue(colorId, out color);
			return color;
		}
		#endregion

		#region LoadVolumeTypes

		/// <summary>
		/// Loads the list of available volume types and creates the internal list to access them.
		/// </summary>
		private void LoadVolumeTypes()
		{
			// Detects the schema by probing for fldMultiplicatorGen2. If the probe query throws,
			// for example because the column is missing, the older layout is assumed. The probe
			// command has no connection, so ExecuteTable opens and closes one just for it.
			VolumeTypes = new List<VolumeType>();

			bool oldFormat = false;
			try
			{
				DbCommand readCommand = CreateNewCommand("SELECT * FROM tblVolumeType WHERE fldMultiplicatorGen2 != 0",
																								 false);
				ExecuteTable(readCommand);

			}
			catch
			{
				oldFormat = true;
			}

			// Older layout: the colour comes as separate R, G and B columns of viewVolumeType, and
			// VolumeToStepsMultiplicatorGen2 is not set. These rows stay in query order, without
			// the sort applied to the newer layout.
			if (oldFormat)
			{
				foreach (DataRow row in ExecuteTable(new SQLiteCommand("SELECT * FROM viewVolumeType")).Rows)
				{
					VolumeType volumeType = new VolumeType((Int16)row["fldId"])
																					{
																						Volume = (decimal)row["fldVolume"],
																						ColorCode =
																							Color.FromArgb(255, (Int16)row["fldColorR"], (Int16)row["fldColorG"],
																														 (Int16)row["fldColorB"]),
																						Accuracy = row["fldAccuracy"].ToString(),
																						Min = (decimal)row["fldMin"],
																						ExtendedMin = (decimal)row["fldExtendedMin"],
																						Max = (decimal)row["fldMax"],
																						ExtendedMax = (decimal)row["fldExtendedMax"],
																						StepFine = (decimal)row["fldStepFine"],
																						StepCoarse = (decimal)row["fldStepCoarse"],
																						VolumeToStepsMultiplicator = (decimal)row["fldMultiplicator"]
																					};
					VolumeTypes.Add(volumeType);
				}
			}
			else
			{
				// Newer layout: the colour is an id resolved through ColorList, and the second
				// multiplicator is read as well.
				foreach (DataRow row in ExecuteTable(new SQLiteCommand("SELECT * FROM tblVolumeType")).Rows)
				{
					VolumeType volumeType = new VolumeType((Int16)row["fldId"])
					{
						Volume = (decimal)row["fldVolume"],
						ColorCode = GetColor((Int16)row["fldColorId"]),
						Accuracy = row["fldAccuracy"].ToString(),
						Min = (decimal)row["fldMin"],
						ExtendedMin = (decimal)row["fldExtendedMin"],
						Max = (decimal)row["fldMax"],
						ExtendedMax = (decimal)row["fldExtendedMax"],
						StepFine = (decimal)row["fldStepFine"],
						StepCoarse = (decimal)row["fldStepCoarse"],
						VolumeToStepsMultiplicator = (decimal)row["fldMultiplicator"],
						VolumeToStepsMultiplicatorGen2 = (decimal)row["fldMultiplicatorGen2"],
					};

					VolumeTypes.Add(volumeType);
				}

				// Only the newer layout is sorted, using VolumeTypeComparer.
				// GetVolumeType(decimal) returns the first match, so this order decides which type
				// wins when two share a volume.
				VolumeTypes.Sort(new VolumeTypeComparer());
			}
		}
		#endregion

		#region LoadPipettorTypes
		/// <summary>
		/// Used to load pipettes images from database for pipettors like Quadra 4
		/// Is used for pipettes without a specific image 
		/// </summary>
		private Image LoadPipettorImage(int imageId)
		{
			// Reads the whole image table on every call and keeps the last row whose fldPipettorId
			// equals the id, so it returns null when no row matches. The memory stream is left
			// open because Image.FromStream needs its stream for the life of the image.
			Image image = null;
			foreach (DataRow row in ExecuteTable(new SQLiteCommand("SELECT * FROM tblPipettorImages")).Rows)		// Loads all available pipettors images.
			{
				// The fldPipettorId column is unboxed as Int16 and compared with the int argument
				// after widening.
				if ((Int16)row["fldPipettorId"] == imageId)
					image = Image.FromStream(new MemoryStream((byte[])row["fldImage"]), true);						// Creates a .NET Image-object from image-data stored in the database.
			}
			return image;
		}

		/// <summary>
		/// Loads the list of available pipettor types and creates the internal list to access them.
		/// </summary>
		private void LoadPipettorTypes()
		{
			// Each pipette type row takes its tip spacing and volume types from the lists already
			// loaded, so this has to run last in InitializeTypes.
			PipettorTypes = new List<PipetteType>();

			foreach (DataRow row in ExecuteTable(new SQLiteCommand("SELECT * FROM tblPipetteType")).Rows)		// Loads all available pipettors from this database.
			{
				// A NULL fldTipSpacingId becomes 0, which the next line treats as having no
				// spacing type. A non-null id that is not in TipSpacingTypes also gives null
				// there.
				int tipSpacingID = (row["fldTipSpacingId"] is DBNull)
						 ? 0							// Not set = 0
						 : (Int16)row["fldTipSpacingId"];

				TipSpacingType tipSpacingInfo = tipSpacingID == 0 ? null : GetTipSpacingTypeById(tipSpacingID);									// Check, if a specific tip spacingtype exists.

				// The volume types come from the map table through GetVolumeTypesOfPipettorType,
				// which costs one extra query per pipette type.
				var pipetteType = new PipetteType((Int16)row["fldId"], GetVolumeTypesOfPipettorType((Int16)row["fldId"]), tipSpacingInfo);	// Create a new pipette type.

				object multiChannel = row["fldMultiChannel"];
				if (multiChannel.GetType() == typeof(Int16))														// The field may hold the number of channels instead of a flag.
				{
					// Example: a stored 8 gives NrOfChannels 8 and MultiChannel true. A stored 0
					// gives MultiChannel false and, when there is no spacing type, becomes 1 a few
					// lines below.
					pipetteType.NrOfChannels = (Int16)multiChannel;
					pipetteType.MultiChannel = pipetteType.NrOfChannels > 0;
				}
				else
					pipetteType.MultiChannel = (bool)multiChannel;
				// Model code and firmware id are unboxed as Int16, so NULL in either column throws
				// InvalidCastException. GetPipetteTypeByFirmwareId later groups types by this
				// firmware id.
				pipetteType.ModelCode = (Int16)row["fldModelCode"];										// Retrieve Modelcode
				pipetteType.FirmwareId = (Int16)row["fldFirmwareId"];									// Retrieve the firmware-id of the pipette type.

				if (tipSpacingInfo == null && pipetteType.NrOfChannels == 0) pipetteType.NrOfChannels = 1;					// No spacing = single channel.
				else if (tipSpacingInfo != null && pipetteType.NrOfChannels == 0) pipetteType.Voyager = true;				// Spacing without channel count = Voyager.
				if (!(row["fldImage"] is DBNull))														// If field has an image in it.
					if (row["fldImage"].GetType() == typeof(Int16))													// Check, if the Image is stored as a Int16 Value
						pipetteType.Image = LoadPipettorImage((Int16)row["fldImage"]);											// Load the Image from the list of stored images.
					else																												// Otherwise it is an binary object.
						pipetteType.Image = Image.FromStream(new MemoryStream((byte[])row["fldImage"]),						// Create a new image-object out of a memory stream.
																								 true);
				PipettorTypes.Add(pipetteType);																		// Add the new pipettor type to the list of available types.
			}
		}
		#endregion
		#region LoadCustomProgramOwner
		/// <summary>
		/// Builds one Pipette for each tblPipette row and fills it through LoadPipettor. A
		/// fldPipetteTypeId that is not in PipettorTypes makes GetPipettorType throw
		/// KeyNotFoundException, which ends the whole load. The CustomProgramOwners getter creates
		/// the list before calling this, and the Add below relies on that.
		/// </summary>
		protected virtual void LoadCustomProgramOwner()
		{
			foreach (DataRow row in ExecuteTable(new SQLiteCommand("SELECT * FROM tblPipette")).Rows)				// Load all pipettes from the pipette-table, which contains the id, owner-id and userinformation of a pipette.
			{
				var pipettor = new Pipette((Int16)row["fldId"], GetPipettorType((Int16)row["fldPipetteTypeId"]));		// Create a new pipette object.
				LoadPipettor(row, pipettor);									// Load all the user-information into the pipette-object.
				CustomProgramOwners.Add(pipettor);
			}
		}
		#endregion

		#region Pipettor Accessor functions
		/// <summary>
		/// Load the user-information of a pipette. These are user-information and its pipette version and its custom programs.
		/// </summary>
		/// <param name="row">containing the pipetteinformation</param>
		/// <param name="pipettor">is the pipettor object, which has to be filled with the user-information.</param>
		private void LoadPipettor(DataRow row, Pipette pipettor)
		{
			// Owner and serial number are cast to string, so NULL in either column throws
			// InvalidCastException. Both the first load and Reload(Pipette) use this method;
			// Reload passes an existing object to be refreshed in place.
			pipettor.Owner = (string)row["fldOwner"];
			pipettor.SerialNumber = (string)row["fldSerialNumber"];
			DbCommand readCommand = CreateNewCommand("SELECT * FROM tblPipetteVersion WHERE fldPipetteId = @fldPipetteId",
																							 false);

			readCommand.Parameters.Add(CreateNewParameter("@fldPipetteId", pipettor.Id));
			DataTable versionTable = ExecuteTable(readCommand);										// Load the pipettor version-data.
			// Only the first version row is used. With none, PipetteVersion and BaseUnitVersion
			// keep their current values. The Version constructor throws if the stored text is not
			// a valid version string.
			if (versionTable.Rows.Count > 0)																// Pipette Version stored?
			{
				DataRow versionRow = versionTable.Rows[0];
				pipettor.PipetteVersion = new Version((string)versionRow["fldFirmware"]);
				pipettor.BaseUnitVersion = new Version((string)versionRow["fldBaseUnit"]);
			}

			pipettor.CustomPrograms.Clear();																		// Clear any custom-programs, if they are set for the pipettor, just to make sure, that they are not add twice.
			LoadCustomPrograms(pipettor);																			// Load custom-programs for the pipettor.
			pipettor.ServiceHistory.Clear();																		// Clear the service-history as well, so that a reload does not add it twice.
			LoadServiceHistory(pipettor);																			// Load the service-history.
		}

		/// <summary>
		/// Adds each of the owner's programs in ascending fldSortId order, and LoadCustomProgram
		/// loads each one together with its steps.
		/// </summary>
		protected void LoadCustomPrograms(CustomProgramOwner owner)
		{
			var query = new SQLiteCommand("SELECT * FROM tblCustomProgram WHERE fldOwnerId = @fldOwnerId ORDER BY fldSortId ASC");
			query.Parameters.Add(new SQLiteParameter("@fldOwnerId", owner.Id));
			foreach (DataRow row in ExecuteTable(query).Rows)
			{
				LoadCustomProgram(row, owner);
			}
		}

		/// <summary>
		/// When no program is passed, a new one is created from fldId. Reload passes an existing
		/// instance, which is refilled in place. In both cases the program is added to the owner's
		/// CustomPrograms list unless it is already there.
		/// </summary>
		private void LoadCustomProgram(DataRow row, CustomProgramOwner owner, BusinessObject.CustomProgram.CustomProgram customProgram = null)
		{
			//Create new CustomProgram if not existing
			if (customProgram == null)
				customProgram = new BusinessObject.CustomProgram.CustomProgram { Id = (Int16)row["fldId"] };

			// All property assignments and the step load happen between BeginLoadData and
			// EndLoadData, so a new field has to be set inside this bracket too.
			customProgram.BeginLoadData();

			// GetVolumeType(int) returns null for an unknown id. GetTipSpacingTypeById returns
			// null for the 0 that GetTipSpacingTypeId writes when a program has no spacing type,
			// unless a spacing type with id 0 exists.
			customProgram.VolumeType = GetVolumeType((Int16)row["fldVolumeTypeId"]);
			customProgram.TipSpacingType = GetTipSpacingTypeById((Int16)row["fldTipSpacingTypeId"]);
			if (!owner.CustomPrograms.Contains(customProgram))
				owner.CustomPrograms.Add(customProgram);
			// Integer columns are unboxed as Int16 first and then converted, because a boxed Int16
			// cannot be unboxed directly to int or to an enum with an int base.
			customProgram.SortId = (Int16)row["fldSortId"];
			customProgram.Name = (string)row["fldName"];
			customProgram.Description = (string)row["fldDescription"];
			customProgram.ExtendedVolume = (bool)row["fldExtendedVolume"];
			customProgram.Mode = (CustomProgramMode)(Int16)row["fldModeId"];
			customProgram.PipetteId = (PipetteId)(Int16)row["fldFirmwareTypeId"];
			// The dates are read as text and parsed with DateTime.Parse, which follows the current
			// culture.
			customProgram.CreatedDate = DateTime.Parse((string)row["fldCreatedDate"]);
			customProgram.LastChangedDate = DateTime.Parse((string)row["fldLastChangedDate"]);

			customProgram.Generation = (CustomProgramGeneration)(Int16)row["fldGeneration"];
			customProgram.IsAssistCustomProgram = (bool)row["fldIsAssistCstProg"];
			// The assist version is optional. Reading it throws ArgumentException when the column
			// is absent and InvalidCastException when it is NULL, and in both cases it falls back
			// to None.
			try
			{
				customProgram.AssistVersion = (CustomProgramAssistVersion)(Int16)row["fldAssistVersion"];
			}
			catch
			{
				customProgram.AssistVersion = CustomProgramAssistVersion.None;
			}

			// Load CustomProgram Steps
			LoadCustomProgramSteps(customProgram);

			customProgram.EndLoadData();
		}

		/// <summary>
		/// Rebuilds Steps from tblCustomProgramStep in fldSortId order. Each row's fldActionId
		/// selects the detail table, which is queried with the same fldId as the step row.
		/// </summary>
		private void LoadCustomProgramSteps(BusinessObject.CustomProgram.CustomProgram customProgram)
		{
			var stepQuery = new SQLiteCommand("SELECT * FROM tblCustomProgramStep WHERE fldCustomProgramId = @fldCustomProgramId ORDER BY fldSortId ASC");
			stepQuery.Parameters.Add(new SQLiteParameter("@fldCustomProgramId", customProgram.Id));
			DataTable stepTable = ExecuteTable(stepQuery);

			// Cleared so that a reload does not add to steps already in the list.
			customProgram.Steps.Clear();

			foreach (DataRow stepRow in stepTable.Rows)
			{
				Int16 id = (Int16)stepRow["fldId"];
				Int16 actionId = (Int16)stepRow["fldActionId"];
				CustomProgramStep step = null;
				// An action id without a case here, or a detail table with no matching row, leaves
				// step null and the row is skipped. The loaded program can therefore have fewer
				// steps than the table holds.
				switch ((ActionId)actionId)
				{
					case ActionId.Aspirate:
						var aspirateQuery = new SQLiteCommand("SELECT * FROM tblCustomProgramStepAspirate WHERE fldId = @fldId");
						aspirateQuery.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable aspirateTable = ExecuteTable(aspirateQuery);
						// Volume and tracking are unboxed as decimal and speed as Int16; the same
						// column types are expected in the dispense and mix tables below.
						if (aspirateTable.Rows.Count > 0)
							step = new CustomProgramStepAspirate
							{
								Volume = (decimal)aspirateTable.Rows[0]["fldVolume"],
								Speed = (Int16)aspirateTable.Rows[0]["fldSpeed"],
								Tracking = (decimal)aspirateTable.Rows[0]["fldTracking"]
							};
						break;
					case ActionId.Dispense:
						var dispenseQuery = new SQLiteCommand("SELECT * FROM tblCustomProgramStepDispense WHERE fldId = @fldId");
						dispenseQuery.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable dispenseTable = ExecuteTable(dispenseQuery);
						if (dispenseTable.Rows.Count > 0)
							step = new CustomProgramStepDispense
							{
								Volume = (decimal)dispenseTable.Rows[0]["fldVolume"],
								Speed = (Int16)dispenseTable.Rows[0]["fldSpeed"],
								Tracking = (decimal)dispenseTable.Rows[0]["fldTracking"]
							};
						break;
					case ActionId.DispenseNBO:
						var dispenseNBOQuery = new SQLiteCommand("SELECT * FROM tblCustomProgramStepDispenseNBO WHERE fldId = @fldId");
						dispenseNBOQuery.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable dispenseNBOTable = ExecuteTable(dispenseNBOQuery);
						if (dispenseNBOTable.Rows.Count > 0)
						{
							step = new CustomProgramStepDispenseNBO
							{
								Volume = (decimal)dispenseNBOTable.Rows[0]["fldVolume"],
								Speed = (Int16)dispenseNBOTable.Rows[0]["fldSpeed"],
								Tracking = (decimal)dispenseNBOTable.Rows[0]["fldTracking"]
							};
						}
						break;
					case ActionId.Mix:
						var mixQuery = new SQLiteCommand("SELECT * FROM tblCustomProgramStepMix WHERE fldId = @fldId");
						mixQuery.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable mixTable = ExecuteTable(mixQuery);
						if (mixTable.Rows.Count > 0)
						{
							step = new CustomProgramStepMix
							{
								Volume = (decimal)mixTable.Rows[0]["fldVolume"],
								Speed = (Int16)mixTable.Rows[0]["fldSpeed"],
								Cycles = (Int16)mixTable.Rows[0]["fldCycles"],
								Tracking = (decimal)mixTable.Rows[0]["fldTracking"]
							};
						}
						break;
					case ActionId.MixNBO:
						var mixNBOQuery = new SQLiteCommand("SELECT * FROM tblCustomProgramStepMixNBO WHERE fldId = @fldId");
						mixNBOQuery.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable mixNBOTable = ExecuteTable(mixNBOQuery);
						if (mixNBOTable.Rows.Count > 0)
						{
							step = new CustomProgramStepMixNBO
							{
								Volume = (decimal)mixNBOTable.Rows[0]["fldVolume"],
								Speed = (Int16)mixNBOTable.Rows[0]["fldSpeed"],
								Cycles = (Int16)mixNBOTable.Rows[0]["fldCycles"],
								Tracking = (decimal)mixNBOTable.Rows[0]["fldTracking"]
							};
						}
						break;
					case ActionId.Purge:
						var purgeQuery = new SQLiteCommand("SELECT * FROM tblCustomProgramStepPurge WHERE fldId = @fldId");
						purgeQuery.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable purgeTable = ExecuteTable(purgeQuery);
						if (purgeTable.Rows.Count > 0)
							step = new CustomProgramStepPurge
							{
								Speed = (Int16)purgeTable.Rows[0]["fldSpeed"]
							};
						break;
					case ActionId.Prompt:
						var promptQuery = new SQLiteCommand("SELECT * FROM tblCustomProgramStepPrompt WHERE fldId = @fldId");
						promptQuery.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable promptTable = ExecuteTable(promptQuery);
						if (promptTable.Rows.Count > 0)
							step = new CustomProgramStepPrompt
							{
								Line1 = (string)promptTable.Rows[0]["fldLine1"],
								Line2 = (string)promptTable.Rows[0]["fldLine2"],
								Line3 = (string)promptTable.Rows[0]["fldLine3"]
							};
						break;
					case ActionId.Spacing:
						var spacingQuery = new SQLiteCommand("SELECT * FROM tblCustomProgramStepSpacing WHERE fldId = @fldId");
						spacingQuery.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable spacingTable = ExecuteTable(spacingQuery);
						if (spacingTable.Rows.Count > 0)
							step = new CustomProgramStepSpacing
							{
								Spacing = (decimal)spacingTable.Rows[0]["fldSpacing"]
							};

						break;
					case ActionId.SetZHeight:
						var setZHeightQuery = new SQLiteCommand("SELECT * FROM tblCustomProgramStepSetZHeight WHERE fldId = @fldId");
						setZHeightQuery.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable setZHeightTable = ExecuteTable(setZHeightQuery);
						if (setZHeightTable.Rows.Count > 0)
							step = new CustomProgramStepSetZHeight
							{
								ZHeight = (decimal)setZHeightTable.Rows[0]["fldZHeight"],
								ZHeightPos = (ZHeightPos)setZHeightTable.Rows[0]["fldZHeightPos"]
							};
						break;
					// TipAlign and TipAlign2Strenghts share tblCustomProgramStepTipAlign, and the
					// single-strength form reads only fldAlignmentStrengthA. Positions are stored
					// as integers, and only 1 counts as true.
					case ActionId.TipAlign:
						var tipAlignQuery = new SQLiteCommand("SELECT * FROM tblCustomProgramStepTipAlign WHERE fldId = @fldId");
						tipAlignQuery.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable tipAlignTable = ExecuteTable(tipAlignQuery);
						if (tipAlignTable.Rows.Count > 0)
							step = new CustomProgramStepTipAlign
							{
								PositionA = ((int)tipAlignTable.Rows[0]["fldPositionA"] == 1),
								PositionB = ((int)tipAlignTable.Rows[0]["fldPositionB"] == 1),
								ColumnDetent = (ColumnDetent)tipAlignTable.Rows[0]["fldColumnDetent"],
								AlignmentStrength = (int)tipAlignTable.Rows[0]["fldAlignmentStrengthA"]
							};
						break;
					case ActionId.TipAlign2Strenghts:
						var tipalign2Strengthsq = new SQLiteCommand("SELECT * FROM tblCustomProgramStepTipAlign WHERE fldId = @fldId");
						tipalign2Strengthsq.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable tipalign2StrengthsTable = ExecuteTable(tipalign2Strengthsq);
						if (tipalign2StrengthsTable.Rows.Count > 0)
							step = new CustomProgramStepTipAlign2Strengths
							{
								PositionA = ((int)tipalign2StrengthsTable.Rows[0]["fldPositionA"] == 1),
								PositionB = ((int)tipalign2StrengthsTable.Rows[0]["fldPositionB"] == 1),
								ColumnDetent = (ColumnDetent)tipalign2StrengthsTable.Rows[0]["fldColumnDetent"],
								AlignmentStrengthA = (int)tipalign2StrengthsTable.Rows[0]["fldAlignmentStrengthA"],
								AlignmentStrengthB = (int)tipalign2StrengthsTable.Rows[0]["fldAlignmentStrengthB"]
							};
						break;
					case ActionId.MoveAbsolute:
						var moveAbsoluteq = new SQLiteCommand("SELECT * FROM tblCustomProgramStepMoveAbsolute WHERE fldId = @fldId");
						moveAbsoluteq.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable moveAbsoluteTable = ExecuteTable(moveAbsoluteq);
						if (moveAbsoluteTable.Rows.Count > 0)
						{
							step = new CustomProgramStepMoveAbsolute
							{
								PositionX = (decimal)moveAbsoluteTable.Rows[0]["fldPositionX"],
								PositionZ = (decimal)moveAbsoluteTable.Rows[0]["fldPositionZ"]
							};
						}
						break;
					case ActionId.MoveX:
						var moveXq = new SQLiteCommand("SELECT * FROM tblCustomProgramStepMoveX WHERE fldId = @fldId");
						moveXq.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable moveXTable = ExecuteTable(moveXq);
						if (moveXTable.Rows.Count > 0)
						{
							step = new CustomProgramStepMoveX
							{
								MoveX = (decimal)moveXTable.Rows[0]["fldPositionX"]
							};
						}
						break;
					case ActionId.MoveY:
						var moveYq = new SQLiteCommand("SELECT * FROM tblCustomProgramStepMoveY WHERE fldId = @fldId");
						moveYq.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable moveYTable = ExecuteTable(moveYq);
						if (moveYTable.Rows.Count > 0)
						{
							step = new CustomProgramStepMoveY
							{
								PositionY = (int)moveYTable.Rows[0]["fldPositionY"]
							};
						}
						break;
					case ActionId.MoveZ:
						var moveZq = new SQLiteCommand("SELECT * FROM tblCustomProgramStepMoveZ WHERE fldId = @fldId");
						moveZq.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable moveZTable = ExecuteTable(moveZq);
						if (moveZTable.Rows.Count > 0)
						{
							step = new CustomProgramStepMoveZ
							{
								PositionZ = (decimal)moveZTable.Rows[0]["fldPositionZ"]
							};
						}
						break;
					// BlowOut, BlowIn, TipChange, TipLoad, TipEject and Beep carry no parameters
					// and have no detail table; the step row alone is enough to recreate them.
					case ActionId.BlowOut:
						step = new CustomProgramStepBlowOut();
						break;
					case ActionId.BlowIn:
						step = new CustomProgramStepBlowIn();
						break;
					case ActionId.Delay:
						var delayq = new SQLiteCommand("SELECT * FROM tblCustomProgramStepDelay WHERE fldId = @fldId");
						delayq.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable delayTable = ExecuteTable(delayq);
						if (delayTable.Rows.Count > 0)
						{
							step = new CustomProgramStepDelay
							{
								Delay = (decimal)delayTable.Rows[0]["fldDelay"]
							};
						}
						break;
					case ActionId.Timer:
						var timerq = new SQLiteCommand("SELECT * FROM tblCustomProgramStepTimer WHERE fldId = @fldId");
						timerq.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable timerTable = ExecuteTable(timerq);
						if (timerTable.Rows.Count > 0)
						{
							// Decodes the unit that PersistCustomProgramSteps folds into fldDelay.
							// Values up to 59 mean Unit false with the same Delay; larger values
							// mean Unit true with 59 subtracted. Example: a stored 62 gives Unit
							// true and Delay 3, and a stored 59 gives Unit false and Delay 59.
							var value = (Int32)timerTable.Rows[0]["fldDelay"];
							if (value > 59)
							{
								step = new CustomProgramStepTimer
								{
									Unit = true,
									Delay = value - 59
								};
							}
							else
							{
								step = new CustomProgramStepTimer
								{
									Unit = false,
									Delay = value
								};
							}
						}
						break;
					case ActionId.Loop:
						var loopq = new SQLiteCommand("SELECT * FROM tblCustomProgramStepLoop WHERE fldId = @fldId");
						loopq.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable loopTable = ExecuteTable(loopq);
						if (loopTable.Rows.Count > 0)
						{
							step = new CustomProgramStepLoop
							{
								LoopToStep = (Int32)loopTable.Rows[0]["fldLoopToStep"],
								LoopCount = (Int32)loopTable.Rows[0]["fldLoopCount"]
							};
						}
						break;
					case ActionId.TipChange:
						step = new CustomProgramStepTipChange();
						break;
					case ActionId.Call:
						var callq = new SQLiteCommand("SELECT * FROM tblCustomProgramStepCall WHERE fldId = @fldId");
						callq.Parameters.Add(new SQLiteParameter("@fldId", id));
						DataTable callTable = ExecuteTable(callq);
						if (callTable.Rows.Count > 0)
						{
							// A boxed Int16 cannot be unboxed as int, so each form of
							// fldStringSize needs its own cast.
							var stringSizeTmp = callTable.Rows[0]["fldStringSize"];
							var nameSubProgramTmp = callTable.Rows[0]["fldNameSubProgram"];
							if (stringSizeTmp.GetType() == typeof(short))				// Check if the string size is a Int16 or Int32
							{
								step = new CustomProgramStepCall																		// Store the CallStep-Values
									   {
										 StringSize = (Int16)stringSizeTmp,
										 NameSubProgram = (string)nameSubProgramTmp
									   };
							}
							else
							{
								step = new CustomProgramStepCall
									   {
										 StringSize = (int)stringSizeTmp,				// Store the CallStep-Values
										 NameSubProgram = (string)nameSubProgramTmp
									   };
							}
							}
						break;
					case ActionId.TipLoad:
						step = new CustomProgramStepTipLoad();
						break;
					case ActionId.TipEject:
						step = new CustomProgramStepTipEject();
						break;
					case ActionId.Beep:
						step = new CustomProgramStepBeep();
						break;
				}

				if (step != null)
				{
					// The sort id and id come from the step row, not the detail row. Id is set by
					// reflection through CustomProgramStep's Id property, using the raw column
					// value.
					step.SortId = (Int16)stepRow["fldSortId"];
					// Set the step's unique id from the DB
					typeof(CustomProgramStep).GetProperty("Id").SetValue(step, stepRow["fldId"], null);
					customProgram.Steps.Add(step);
				}
			}
		}

		/// <summary>
		/// Load the service history for a pipette.
		/// </summary>
		/// <param name="pipettor">representing the pipette of which the service history should be loaded.</param>
		private void LoadServiceHistory(Pipette pipettor)
		{
			// Adds one entry per tblServiceHistory row of the pipette, in the order the query
			// returns them, and marks each with NewEntry false. LoadPipettor clears the list first.
			DbCommand command = CreateNewCommand("SELECT * FROM tblServiceHistory WHERE fldPipettorId = @fldPipettorId",
				false);

			command.Parameters.Add(CreateNewParameter("@fldPipettorId", pipettor.Id));
			var dt = ExecuteTable(command);
			foreach (DataRow row in dt.Rows)
			{
				var entry = new ServiceHistoryEntry
				{
					Date = (DateTime)row["fldDateTime"],
					Entry = row["fldText"].ToString(),
					NewEntry = false
				};
				pipettor.ServiceHistory.Add(entry);
			}
		}
		#endregion
		#region nonPublic Methods for Data Persistence

		/// <summary>
		/// Creates the owner row whose id the pipette row then reuses. This is why tblPipette and
		/// tblCustomProgramOwner share ids, and why custom programs store the owner id as
		/// fldOwnerId.
		/// </summary>
		protected int InsertCustomProgramOwner(SQLiteConnection conn, SQLiteTransaction transaction)
		{
			int id = GetMaxDatabaseValue("tblCustomProgramOwner") + 1;
			var command = new SQLiteCommand("INSERT INTO tblCustomProgramOwner(fldId) VALUES(@fldId)", conn, transaction);
			command.Parameters.Add(new SQLiteParameter("@fldId", id));
			command.ExecuteNonQuery();
			return id;
		}

		private void InsertPipettor(Pipette pipettor, SQLiteConnection conn, SQLiteTransaction transaction)
		{
			int id = InsertCustomProgramOwner(conn, transaction);
			// The id is written to the pipette before the inserts run, because the version row
			// below needs pipettor.Id.
			pipettor.Id = id;
			var command = new SQLiteCommand("INSERT INTO tblPipette(fldId, fldPipetteTypeId, fldOwner, fldSerialNumber) " +
																			"VALUES(@fldId, @fldPipetteTypeId, @fldOwner, @fldSerialNumber)", conn, transaction);
			command.Parameters.Add(new SQLiteParameter("@fldId", id));
			command.Parameters.Add(new SQLiteParameter("@fldPipetteTypeId", pipettor.Type.Id));
			command.Parameters.Add(new SQLiteParameter("@fldOwner", pipettor.Owner));
			command.Parameters.Add(new SQLiteParameter("@fldSerialNumber", pipettor.SerialNumber));

			command.ExecuteNonQuery();

			// The version insert lists no column names, so the order of the values must match the
			// table's column order. PipetteVersion and BaseUnitVersion must be set, since calling
			// ToString on null throws NullReferenceException.
			id = GetMaxDatabaseValue("tblPipetteVersion") + 1;
			command =
				new SQLiteCommand(
					"INSERT INTO tblPipetteVersion VALUES(@fldId, @fldPipetteId, @fldFirmware, @fldBootloader, @fldBaseUnit)",
					conn, transaction);
			command.Parameters.Add(new SQLiteParameter("@fldId", id));
			command.Parameters.Add(new SQLiteParameter("@fldPipetteId", pipettor.Id));
			command.Parameters.Add(new SQLiteParameter("@fldFirmware", pipettor.PipetteVersion.ToString()));
			command.Parameters.Add(new SQLiteParameter("@fldBootloader", String.Empty));
			command.Parameters.Add(new SQLiteParameter("@fldBaseUnit", pipettor.BaseUnitVersion.ToString()));
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Both updates match by pipette id without checking how many rows changed. If the pipette
		/// has no tblPipetteVersion row, the second UPDATE matches nothing and no row is created.
		/// </summary>
		private void UpdatePipettor(Pipette pipettor, SQLiteConnection conn, SQLiteTransaction transaction)
		{
			var command =
				new SQLiteCommand(
					"UPDATE tblPipette SET fldPipetteTypeId = @fldPipetteTypeId, fldOwner = @fldOwner, fldSerialNumber = @fldSerialNumber " +
					"WHERE fldId = @fldId", conn, transaction);
			command.Parameters.Add(new SQLiteParameter("@fldId", pipettor.Id));
			command.Parameters.Add(new SQLiteParameter("@fldPipetteTypeId", pipettor.Type.Id));
			command.Parameters.Add(new SQLiteParameter("@fldOwner", pipettor.Owner));
			command.Parameters.Add(new SQLiteParameter("@fldSerialNumber", pipettor.SerialNumber));

			command.ExecuteNonQuery();

			command =
				new SQLiteCommand("UPDATE tblPipetteVersion SET fldFirmware = @fldFirmware, fldBootloader = @fldBootloader, fldBaseUnit = @fldBaseUnit " +
				                  "WHERE fldPipetteId = @fldPipetteId", conn, transaction);
			command.Parameters.Add(new SQLiteParameter("@fldPipetteId", pipettor.Id));

			command.Parameters.Add(new SQLiteParameter("@fldFirmware", pipettor.PipetteVersion.ToString()));
			command.Parameters.Add(new SQLiteParameter("@fldBootloader", String.Empty));
			command.Parameters.Add(new SQLiteParameter("@fldBaseUnit", pipettor.BaseUnitVersion.ToString()));
			command.ExecuteNonQuery();
		}
		/// <summary>
		/// Takes the next id as the maximum plus one and stores it on the program by reflection on
		/// its runtime type before the insert, so the steps written afterwards can refer to it.
		/// Owner must already have an id, because fldOwnerId comes from customProgram.Owner.Id.
		/// </summary>
		private void InsertCustomProgram(BusinessObject.CustomProgram.CustomProgram customProgram, SQLiteConnection conn, SQLiteTransaction transaction)
		{
			int id = GetMaxDatabaseValue("tblCustomProgram") + 1;
			customProgram.GetType().GetProperty("Id").SetValue(customProgram, id, null);

			var command = new SQLiteCommand("INSERT INTO tblCustomProgram(fldId, fldVolumeTypeId, fldTipSpacingTypeId, fldOwnerId, fldSortId, fldName, " +
																			"fldDescription, fldExtendedVolume, fldModeId, fldFirmwareTypeId, fldCreatedDate, fldLastChangedDate, fldGeneration, fldIsAssistCstProg) " +
																			"VALUES(@fldId, @fldVolumeTypeId, @fldTipSpacingTypeId, @fldOwnerId, @fldSortId, @fldName, " +
																			"@fldDescription, @fldExtendedVolume, @fldModeId, @fldFirmwareTypeId, @fldCreatedDate, @fldLastChangedDate, @fldGeneration, @fldIsAssistCstProg)", conn, transaction);
			command.Parameters.Add(new SQLiteParameter("@fldId", id));
			command.Parameters.Add(new SQLiteParameter("@fldVolumeTypeId", customProgram.VolumeType.Id));
			command.Parameters.Add(new SQLiteParameter("@fldTipSpacingTypeId", GetTipSpacingTypeId(customProgram)));
			command.Parameters.Add(new SQLiteParameter("@fldOwnerId", customProgram.Owner.Id));
			command.Parameters.Add(new SQLiteParameter("@fldSortId", customProgram.SortId));
			command.Parameters.Add(new SQLiteParameter("@fldName", customProgram.Name));
			command.Parameters.Add(new SQLiteParameter("@fldDescription", customProgram.Description));
			command.Parameters.Add(new SQLiteParameter("@fldExtendedVolume", customProgram.ExtendedVolume));
			command.Parameters.Add(new SQLiteParameter("@fldModeId", (int)customProgram.Mode));
			command.Parameters.Add(new SQLiteParameter("@fldFirmwareTypeId", (int)customProgram.PipetteId));
			command.Parameters.Add(new SQLiteParameter("@fldCreatedDate", customProgram.CreatedDate));
			command.Parameters.Add(new SQLiteParameter("@fldLastChangedDate", customProgram.LastChangedDate));
			command.Parameters.Add(new SQLiteParameter("@fldGeneration", (int)customProgram.Generation));
			command.Parameters.Add(new SQLiteParameter("@fldIsAssistCstProg", customProgram.IsAssistCustomProgram));

			command.ExecuteNonQuery();

			// The assist version is written by a separate UPDATE. If it fails, for instance on a
			// schema without fldAssistVersion, the failure is ignored and the rest of the program
			// is still saved.
			try
			{
				command =
					new SQLiteCommand(
						"UPDATE tblCustomProgram SET fldAssistVersion = @fldAssistVersion WHERE fldId = @fldId",
						conn, transaction);

				command.Parameters.Add(new SQLiteParameter("@fldAssistVersion", (int)customProgram.AssistVersion));
				command.Parameters.Add(new SQLiteParameter("@fldId", customProgram.Id));

				command.ExecuteNonQuery();
			}
			catch
			{
				/* ignore if not applicable */
			}
		}

		/// <summary>
		/// Rewrites every column of the program row by id, including fldCreatedDate, so CreatedDate
		/// must still hold the loaded value. No row changes if the id is not in the table.
		/// </summary>
		private void UpdateCustomProgram(BusinessObject.CustomProgram.CustomProgram customProgram, SQLiteConnection conn, SQLiteTransaction transaction)
		{
			var command =
				new SQLiteCommand("UPDATE tblCustomProgram SET fldOwnerId = @fldOwnerId, fldVolumeTypeId = @fldVolumeTypeId, " +
					"fldTipSpacingTypeId = @fldTipSpacingTypeId, fldSortId = @fldSortId, fldName = @fldName, fldDescription = @fldDescription, " +
					"fldExtendedVolume = @fldExtendedVolume, fldModeId = @fldModeId, fldFirmwareTypeId = @fldFirmwareTypeId, " +
					"fldCreatedDate = @fldCreatedDate, fldLastChangedDate = @fldLastChangedDate, fldGeneration = @fldGeneration, fldIsAssistCstProg = @fldIsAssistCstProg " +
					"WHERE fldId = @fldId", conn, transaction);

			command.Parameters.Add(new SQLiteParameter("@fldId", customProgram.Id));

			command.Parameters.Add(new SQLiteParameter("@fldVolumeTypeId", customProgram.VolumeType.Id));
			command.Parameters.Add(new SQLiteParameter("@fldTipSpacingTypeId", GetTipSpacingTypeId(customProgram)));
			command.Parameters.Add(new SQLiteParameter("@fldOwnerId", customProgram.Owner.Id));
			command.Parameters.Add(new SQLiteParameter("@fldSortId", customProgram.SortId));
			command.Parameters.Add(new SQLiteParameter("@fldName", customProgram.Name));
			command.Parameters.Add(new SQLiteParameter("@fldDescription", customProgram.Description));
			command.Parameters.Add(new SQLiteParameter("@fldExtendedVolume", customProgram.ExtendedVolume));
			command.Parameters.Add(new SQLiteParameter("@fldModeId", (int)customProgram.Mode));
			command.Parameters.Add(new SQLiteParameter("@fldFirmwareTypeId", (int)customProgram.PipetteId));
			command.Parameters.Add(new SQLiteParameter("@fldCreatedDate", customProgram.CreatedDate));
			command.Parameters.Add(new SQLiteParameter("@fldLastChangedDate", customProgram.LastChangedDate));
			command.Parameters.Add(new SQLiteParameter("@fldGeneration", (int)customProgram.Generation));
			command.Parameters.Add(new SQLiteParameter("@fldIsAssistCstProg", customProgram.IsAssistCustomProgram));


			command.ExecuteNonQuery();

			// The same optional assist version write as on insert, with failures ignored in the
			// same way.
			try
			{
				command =
					new SQLiteCommand(
						"UPDATE tblCustomProgram SET fldAssistVersion = @fldAssistVersion WHERE fldId = @fldId",
						conn, transaction);

				command.Parameters.Add(new SQLiteParameter("@fldAssistVersion", (int)customProgram.AssistVersion));
				command.Parameters.Add(new SQLiteParameter("@fldId", customProgram.Id));

				command.ExecuteNonQuery();
			}
			catch
			{
				/* ignore if not applicable */
			}
		}

		/// <summary>
		/// Writes every step as new rows, so the old rows must be removed first, as
		/// Persist(CustomProgram) does. Step ids continue from the maximum, which is read once:
		/// with a maximum of 40 and three steps, the rows get 41, 42 and 43. Action types without a
		/// case below get only the base row, which is all LoadCustomProgramSteps needs to rebuild
		/// them.
		/// </summary>
		private void PersistCustomProgramSteps(BusinessObject.CustomProgram.CustomProgram customProgram, SQLiteConnection conn, SQLiteTransaction transaction)
		{
			// The maximum is read once inside this transaction, so the steps just deleted are not
			// counted, and later ids are counted up locally instead of being read again.
			int stepid = Convert.ToInt32(new SQLiteCommand("SELECT IFNULL(MAX(fldId), 0) FROM tblCustomProgramStep", conn, transaction).ExecuteScalar());
			foreach (var step in customProgram.Steps)
			{
				stepid++;
				var command = new SQLiteCommand(
						"INSERT INTO tblCustomProgramStep(fldId, fldCustomProgramId, fldActionId, fldSortId) " +
						"VALUES(@fldId, @fldCustomProgramId, @fldActionId, @fldSortId)", conn, transaction);
				command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
				command.Parameters.Add(new SQLiteParameter("@fldCustomProgramId", customProgram.Id));
				command.Parameters.Add(new SQLiteParameter("@fldActionId", (int)step.ActionId));
				command.Parameters.Add(new SQLiteParameter("@fldSortId", step.SortId));

				command.ExecuteNonQuery();


				// Each detail row uses the step's id as its key; the loader and the delete methods
				// find it by that id.
				switch (step.ActionId)
				{
					case ActionId.Aspirate:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepAspirate(fldId, fldVolume, fldSpeed, fldTracking) " +
									"VALUES (@fldId, @fldVolume, @fldSpeed, @fldTracking)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldVolume", ((CustomProgramStepAspirate)step).Volume));
							command.Parameters.Add(new SQLiteParameter("@fldSpeed", ((CustomProgramStepAspirate)step).Speed));
							command.Parameters.Add(new SQLiteParameter("@fldTracking", ((CustomProgramStepAspirate)step).Tracking));

							command.ExecuteNonQuery();
							break;
						}
					case ActionId.Dispense:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepDispense(fldId, fldVolume, fldSpeed, fldTracking) " +
									"VALUES (@fldId, @fldVolume, @fldSpeed, @fldTracking)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldVolume", ((CustomProgramStepDispense)step).Volume));
							command.Parameters.Add(new SQLiteParameter("@fldSpeed", ((CustomProgramStepDispense)step).Speed));
							command.Parameters.Add(new SQLiteParameter("@fldTracking", ((CustomProgramStepDispense)step).Tracking));
							command.ExecuteNonQuery();
							break;
						}
					case ActionId.DispenseNBO:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepDispenseNBO(fldId, fldVolume, fldSpeed, fldTracking) " +
									"VALUES (@fldId, @fldVolume, @fldSpeed, @fldTracking)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldVolume", ((CustomProgramStepDispenseNBO)step).Volume));
							command.Parameters.Add(new SQLiteParameter("@fldSpeed", ((CustomProgramStepDispenseNBO)step).Speed));
							command.Parameters.Add(new SQLiteParameter("@fldTracking", ((CustomProgramStepDispenseNBO)step).Tracking));
							command.ExecuteNonQuery();
							break;
						}
					case ActionId.Mix:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepMix(fldId, fldVolume, fldSpeed, fldCycles, fldTracking) " +
									"VALUES (@fldId, @fldVolume, @fldSpeed, @fldCycles, @fldTracking)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldVolume", ((CustomProgramStepMix)step).Volume));
							command.Parameters.Add(new SQLiteParameter("@fldSpeed", ((CustomProgramStepMix)step).Speed));
							command.Parameters.Add(new SQLiteParameter("@fldCycles", ((CustomProgramStepMix)step).Cycles));
							command.Parameters.Add(new SQLiteParameter("@fldTracking", ((CustomProgramStepMix)step).Tracking));
							command.ExecuteNonQuery();
							break;
						}
					case ActionId.MixNBO:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepMixNBO(fldId, fldVolume, fldSpeed, fldCycles, fldTracking) " +
									"VALUES (@fldId, @fldVolume, @fldSpeed, @fldCycles, @fldTracking)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldVolume", ((CustomProgramStepMixNBO)step).Volume));
							command.Parameters.Add(new SQLiteParameter("@fldSpeed", ((CustomProgramStepMixNBO)step).Speed));
							command.Parameters.Add(new SQLiteParameter("@fldCycles", ((CustomProgramStepMixNBO)step).Cycles));
							command.Parameters.Add(new SQLiteParameter("@fldTracking", ((CustomProgramStepMixNBO)step).Tracking));
							command.ExecuteNonQuery();
							break;
						}
					case ActionId.Purge:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepPurge(fldId, fldSpeed) " +
									"VALUES (@fldId, @fldSpeed)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldSpeed", ((CustomProgramStepPurge)step).Speed));
							command.ExecuteNonQuery();
							break;
						}
					case ActionId.Prompt:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepPrompt(fldId, fldLine1, fldLine2, fldLine3) " +
									"VALUES (@fldId, @fldLine1, @fldLine2, @fldLine3)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldLine1", ((CustomProgramStepPrompt)step).Line1));
							command.Parameters.Add(new SQLiteParameter("@fldLine2", ((CustomProgramStepPrompt)step).Line2));
							command.Parameters.Add(new SQLiteParameter("@fldLine3", ((CustomProgramStepPrompt)step).Line3));
							command.ExecuteNonQuery();
							break;
						}
					case ActionId.Spacing:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepSpacing(fldId, fldSpacing) " +
									"VALUES (@fldId, @fldSpacing)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldSpacing", ((CustomProgramStepSpacing)step).Spacing));
							command.ExecuteNonQuery();
							break;
						}
					case ActionId.SetZHeight:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepSetZHeight(fldId, fldZHeight, fldZHeightPos) " +
									"VALUES (@fldId, @fldZHeight, @fldZHeightPos)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldZHeight", ((CustomProgramStepSetZHeight)step).ZHeight));
							command.Parameters.Add(new SQLiteParameter("@fldZHeightPos", (int)((CustomProgramStepSetZHeight)step).ZHeightPos));
							command.ExecuteNonQuery();
							break;
						}
					case ActionId.TipAlign:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepTipAlign(fldId, fldPositionA, fldPositionB, fldColumnDetent, fldAlignmentStrengthA) " +
									"VALUES (@fldId, @fldPositionA, @fldPositionB, @fldColumnDetent, @fldAlignmentStrengthA)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldPositionA", (((CustomProgramStepTipAlign)step).PositionA ? 1 : 0)));
							command.Parameters.Add(new SQLiteParameter("@fldPositionB", (((CustomProgramStepTipAlign)step).PositionB ? 1 : 0)));
							command.Parameters.Add(new SQLiteParameter("@fldColumnDetent", (int)(((CustomProgramStepTipAlign)step).ColumnDetent)));
							command.Parameters.Add(new SQLiteParameter("@fldAlignmentStrengthA", ((CustomProgramStepTipAlign)step).AlignmentStrength));
							command.ExecuteNonQuery();
							break;
						}
					case ActionId.MoveAbsolute:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepMoveAbsolute(fldId, fldPositionX, fldPositionZ) " +
									"VALUES (@fldId, @fldPositionX, @fldPositionZ)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldPositionX", ((CustomProgramStepMoveAbsolute)step).PositionX));
							command.Parameters.Add(new SQLiteParameter("@fldPositionZ", ((CustomProgramStepMoveAbsolute)step).PositionZ));
							command.ExecuteNonQuery();
							break;
						}
					case ActionId.MoveX:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepMoveX(fldId, fldPositionX) " +
									"VALUES (@fldId, @fldPositionX)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldPositionX", ((CustomProgramStepMoveX)step).MoveX));
							command.ExecuteNonQuery();
							break;
						}
					case ActionId.MoveY:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepMoveY(fldId, fldPositionY) " +
									"VALUES (@fldId, @fldPositionY)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldPositionY", ((CustomProgramStepMoveY)step).PositionY));
							command.ExecuteNonQuery();
							break;
						}
					case ActionId.MoveZ:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepMoveZ(fldId, fldPositionZ) " +
									"VALUES (@fldId, @fldPositionZ)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldPositionZ", ((CustomProgramStepMoveZ)step).PositionZ));
							command.ExecuteNonQuery();
							break;
						}
					case ActionId.Delay:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepDelay(fldId, fldDelay) " +
									"VALUES (@fldId, @fldDelay)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldDelay", ((CustomProgramStepDelay)step).Delay));
							command.ExecuteNonQuery();
							break;
						}
					case ActionId.Timer:
						{
							// Folds the unit into one number, the reverse of the load. Unit true
							// with Delay 3 stores 62, and Unit false with Delay 45 stores 45.
							var delay = ((CustomProgramStepTimer)step).Unit
											? ((CustomProgramStepTimer)step).Delay + 59
											: ((CustomProgramStepTimer)step).Delay;
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepTimer(fldId, fldDelay) " +
									"VALUES (@fldId, @fldDelay)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldDelay", delay));
							command.ExecuteNonQuery();
							break;
						}
					case ActionId.Loop:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepLoop(fldId, fldLoopTostep, fldLoopCount) " +
									"VALUES (@fldId, @fldLoopTostep, @fldLoopCount)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldLoopTostep", ((CustomProgramStepLoop)step).LoopToStep));
							command.Parameters.Add(new SQLiteParameter("@fldLoopCount", ((CustomProgramStepLoop)step).LoopCount));
							command.ExecuteNonQuery();
							break;
						}
					// Writes to the same TipAlign table and also fills fldAlignmentStrengthB.
					case ActionId.TipAlign2Strenghts:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepTipAlign(fldId, fldPositionA, fldPositionB, fldColumnDetent, fldAlignmentStrengthA, fldAlignmentStrengthB) " +
									"VALUES (@fldId, @fldPositionA, @fldPositionB, @fldColumnDetent, @fldAlignmentStrengthA, @fldAlignmentStrengthB)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldPositionA", (((CustomProgramStepTipAlign2Strengths)step).PositionA ? 1 : 0)));
							command.Parameters.Add(new SQLiteParameter("@fldPositionB", (((CustomProgramStepTipAlign2Strengths)step).PositionB ? 1 : 0)));
							command.Parameters.Add(new SQLiteParameter("@fldColumnDetent", (int)(((CustomProgramStepTipAlign2Strengths)step).ColumnDetent)));
							command.Parameters.Add(new SQLiteParameter("@fldAlignmentStrengthA", ((CustomProgramStepTipAlign2Strengths)step).AlignmentStrengthA));
							command.Parameters.Add(new SQLiteParameter("@fldAlignmentStrengthB", ((CustomProgramStepTipAlign2Strengths)step).AlignmentStrengthB));
							command.ExecuteNonQuery();
							break;
						}
					case ActionId.Call:
						{
							command =
								new SQLiteCommand(
									"INSERT INTO tblCustomProgramStepCall(fldId, fldStringSize, fldNameSubProgram) " +
									"VALUES (@fldId, @fldStringSize, @fldNameSubProgram)", conn, transaction);
							command.Parameters.Add(new SQLiteParameter("@fldId", stepid));
							command.Parameters.Add(new SQLiteParameter("@fldStringSize", ((CustomProgramStepCall)step).StringSize));
							command.Parameters.Add(new SQLiteParameter("@fldNameSubProgram", ((CustomProgramStepCall)step).NameSubProgram));
							command.ExecuteNonQuery();
							break;
						}
				}
			}
		}

		/// <summary>
		/// Looks up the program's step ids inside the caller's transaction. For each id it deletes
		/// from every detail table, whatever the action type, and deletes the base step row last.
		/// </summary>
		private void DeleteCustomProgramSteps(BusinessObject.CustomProgram.CustomProgram customProgram, SQLiteConnection conn, SQLiteTransaction transaction)
		{
			var query = new SQLiteCommand("SELECT fldId FROM tblCustomProgramStep WHERE fldCustomProgramId = @fldCustomProgramId", conn, transaction);
			query.Parameters.Add(new SQLiteParameter("@fldCustomProgramId", customProgram.Id));
			foreach (DataRow row in ExecuteTable(query).Rows)
			{
				// Step ids are unboxed as Int16, so fldId values must come back as that type.
				Int16 stepId = (Int16)row["fldId"];
				new SQLiteCommand("DELETE FROM tblCustomProgramStepAspirate WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepDispense WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepDispenseNBO WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepMix WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepMixNBO WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepPurge WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepPrompt WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepSpacing WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepSetZHeight WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepTipAlign WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepMoveAbsolute WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepMoveX WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepMoveY WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepMoveZ WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepDelay WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepTimer WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepLoop WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepTipAlign WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepCall WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStep WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Delete the custom program and its depending steps.
		/// It assumes that there is an open connection.
		/// </summary>
		/// <param name="customProgram">the customProgram which should be deleted.</param>
		public void InternalDelete(BusinessObject.CustomProgram.CustomProgram customProgram, SQLiteConnection conn, SQLiteTransaction transaction)
		{
			//Delete the depending steps for delete cp
			DeleteCustomProgramSteps(customProgram, conn, transaction);

			// The steps are deleted first, so no step rows are left referring to the removed
			// program id. All statements share the caller's transaction, and the caller commits or
			// rolls it back.
			new SQLiteCommand("DELETE FROM tblCustomProgram WHERE fldId = @fldId", conn, transaction) { Parameters = { new SQLiteParameter("@fldId", customProgram.Id) } }.ExecuteNonQuery();
		}

		/// <summary>
		/// This method is calling in some cases where custom programs have to
		/// be deleted. i.e. when you update your pipette to 4.70 and your custom 
		/// programs are incompatible with the 4.70 they will be deleted w/o 
		/// copying to data base as backup
		/// </summary>
		/// <param name="customProgram">the customProgram which should be deleted.</param>
		public void InternalUpdate4700Delete(BusinessObject.CustomProgram.CustomProgram customProgram, SQLiteConnection conn, SQLiteTransaction transaction)
		{
			//Delete the depending steps for delete cp
			DeleteUpdate4700CustomProgramSteps(customProgram, conn, transaction);

			// Works like InternalDelete, except that the steps are removed through
			// DeleteUpdate4700CustomProgramSteps.
			new SQLiteCommand("DELETE FROM tblCustomProgram WHERE fldId = @fldId", conn, transaction) { Parameters = { new SQLiteParameter("@fldId", customProgram.Id) } }.ExecuteNonQuery();
		}

		/// <summary>
		/// Clears the same tables as DeleteCustomProgramSteps.
		/// </summary>
		private void DeleteUpdate4700CustomProgramSteps(BusinessObject.CustomProgram.CustomProgram customProgram, SQLiteConnection conn, SQLiteTransaction transaction)
		{
			var query = new SQLiteCommand("SELECT fldId FROM tblCustomProgramStep WHERE fldCustomProgramId = @fldCustomProgramId", conn, transaction);
			query.Parameters.Add(new SQLiteParameter("@fldCustomProgramId", customProgram.Id));
			foreach (DataRow row in ExecuteTable(query).Rows)
			{
				Int16 stepId = (Int16)row["fldId"];
				new SQLiteCommand("DELETE FROM tblCustomProgramStepAspirate WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepDispense WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepDispenseNBO WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepMix WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepMixNBO WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepPurge WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepPrompt WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepSpacing WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepSetZHeight WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepTipAlign WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepMoveAbsolute WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepMoveX WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepMoveY WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepMoveZ WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepDelay WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepTimer WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepLoop WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepTipAlign WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStepCall WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
				new SQLiteCommand("DELETE FROM tblCustomProgramStep WHERE fldId = @id", conn, transaction) { Parameters = { new SQLiteParameter("@id", stepId) } }.ExecuteNonQuery();
			}
		}

		private void InsertServiceHistoryEntry(ServiceHistoryEntry entry, int pipettorId, SQLiteConnection conn, SQLiteTransaction transaction, int id = -1)
		{
			// An id of -1 asks for the next id after the table maximum. PersistServiceHistory
			// passes its own ids instead, because the maximum is read on a separate connection and
			// cannot see rows its transaction has already inserted.
			if (id == -1)
				id = GetMaxDatabaseValue("tblServiceHistory") + 1;
			var query =
				new SQLiteCommand(
					"INSERT INTO tblServiceHistory(fldId, fldPipettorId, fldDateTime, fldText) VALUES(@fldId, @fldPipettorId, @fldDateTime, @fldText)"
				, conn, transaction);
			query.Parameters.Add(CreateNewParameter("@fldId", id));
			query.Parameters.Add(CreateNewParameter("@fldPipettorId", pipettorId));
			query.Parameters.Add(CreateNewParameter("@fldDateTime", entry.Date));
			query.Parameters.Add(CreateNewParameter("@fldText", entry.Entry));
			// The command carries the caller's connection, so ExecuteNonQuery runs it inside that
			// transaction instead of opening a connection of its own.
			ExecuteNonQuery(query);


		}
		#endregion

		#region nonPublic Accessor functions
		/// <summary>
		/// Get the tip spacing id of a custom program; if the tip spacing type of a custom program is not set, a default id (0) is returned.
		/// </summary>
		/// <param name="customProgram">the custom program for which the tip spacing id should be retrieved.</param>
		/// <returns>the id of the tip spacing type the custom program is assigned to, or 0 if not applicable.</returns>
		protected int GetTipSpacingTypeId(BusinessObject.CustomProgram.CustomProgram customProgram)
		{
			// 0 means no spacing type. On load, GetTipSpacingTypeById finds nothing for 0 unless a
			// spacing type with that id exists.
			if (customProgram.TipSpacingType != null)
				return customProgram.TipSpacingType.Id;
			return 0;
		}

		/// <summary>
		/// Unlike the public lookups, this one throws KeyNotFoundException for an unknown id
		/// instead of returning null.
		/// </summary>
		private PipetteType GetPipettorType(int id)
		{
			foreach (var pipettorType in PipettorTypes)
			{
				if (pipettorType.Id == id)
				{
					return pipettorType;
				}
			}
			throw new KeyNotFoundException(string.Format("The pipette type with the id '{0}' was not found!", id));
		}

		/// <summary>
		/// Matches each map row against VolumeTypes, keeping map order. Ids missing from
		/// VolumeTypes are dropped, and an id that appears twice in the map is added twice.
		/// </summary>
		private List<VolumeType> GetVolumeTypesOfPipettorType(int id)
		{
			var query = new SQLiteCommand("SELECT * FROM tblPipetteTypeVolumeTypeMap WHERE fldPipetteTypeId = @Id");
			query.Parameters.Add(CreateNewParameter("@Id", id));
			var volumeDataTable = ExecuteTable(query);
			var result = new List<VolumeType>();
			foreach (DataRow row in volumeDataTable.Rows)
			{
				var volumeId = (Int16)row["fldVolumeTypeId"];
				foreach (var volumeType in VolumeTypes)
				{
					if (volumeType.Id == volumeId)
					{
						result.Add(volumeType);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Linear search by id that returns null when no type matches.
		/// </summary>
		private VolumeType GetVolumeType(int id)
		{
			foreach (var volumeType in VolumeTypes)
			{
				if (volumeType.Id == id)
				{
					return volumeType;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the TipSpacingType out of a given tip-spacing-id.
		/// </summary>
		/// <param name="id">representation of a tip spacing type.</param>
		/// <returns>tip spacing type with the given id, or null if not existing.</returns>
		public TipSpacingType GetTipSpacingTypeById(int id)
		{
			foreach (var tipSpacing in TipSpacingTypes)
			{
				if (tipSpacing.Id == id)
				{
					return tipSpacing;
				}
			}
			return null;
		}

		/// <summary>
		/// Search for the pipette types which are using a given firmwareId.
		/// </summary>
		/// <param name="firmwareId">representation of a firmware.</param>
		/// <returns>pipette types which are using the given firmware, or an empty list.</returns>
		public List<PipetteType> GetPipetteTypeByFirmwareId(int firmwareId)
		{
			// Returns a new list on each call, which is empty when no type uses the firmware.
			var pipetteTypes = new List<PipetteType>();
			foreach (var pipetteType in PipettorTypes)
			{
				if (pipetteType.FirmwareId == firmwareId)
				{
					pipetteTypes.Add(pipetteType);
				}
			}
			return pipetteTypes;
		}

		#endregion
		#endregion

		#region Write functions
		#region public Methods

		/// <summary>
		/// The connection string of the database; it automatically genereated if the data source of the database is set
		/// at initialization of the manager.
		/// </summary>
		public string ConnectionString { get; set; }

		#region PipettorMethods

		/// <summary>
		/// Sets Voyager on the returned type, which is the cached instance from PipettorTypes, so
		/// every holder of that instance sees the change. If the search returns null, the
		/// assignment throws NullReferenceException.
		/// </summary>
		public virtual PipetteType GetPipettorType(decimal volume, bool multiChannel, int channels, int firmwareId,
			bool voyager)
		{
			PipetteType pipettorType = GetPipettorType(volume, multiChannel, channels, firmwareId);

			pipettorType.Voyager = voyager;
			return pipettorType;
		}

		/// <summary>
		/// Search for a pipettetype by its values. Only Voyager and reservoir pipettes may have more than one
		/// </summary>
		/// <param name="volume">the pipette type must support.</param>
		/// <param name="multiChannel">flags if multichannel is needed or not.</param>
		/// <param name="channels">is the number of channels which are needed.</param>
		/// <param name="firmwareId">flags the pipettteType for which the pipettteType are wanted.</param>
		/// <returns>a type of a pipette, whichs is found by the given values, else null.</returns>
		public virtual PipetteType GetPipettorType(decimal volume, bool multiChannel, int channels, int firmwareId)
		{
			var types = GetPipetteTypeByFirmwareId(firmwareId);

			// A firmware id used by exactly one type returns that type without checking volume or
			// channels.
			if (types.Count == 1)
				return types[0];

			// Otherwise, the first type in PipettorTypes order that lists exactly this volume and
			// has the same MultiChannel flag is a candidate. A channel count of 1 accepts it at
			// once. Voyager types must have a spacing type with that many channels, and other
			// types a matching NrOfChannels. Example: volume 300, multiChannel true and 8 channels
			// skips a 12-channel type and returns the first 8-channel one. Null is returned when
			// nothing matches.
			foreach (var type in types)
			{
				bool hasVolume = false;
				foreach (var typevolume in type.VolumeTypes)
				{
					if (typevolume.Volume == volume)
					{
						hasVolume = true;
						break;
					}
				}

				if (hasVolume && type.MultiChannel == multiChannel)
				{
					if (channels == 1)
					{
						return type;
					}
					if (type.Voyager)
					{
						if (type.TipSpacingType == null || type.TipSpacingType.Channels != channels)
							continue;
					}
					else
					{
						if (type.NrOfChannels != channels)
							continue;
					}
					return type;
				}
			}
			return null;
		}
		#endregion

		#region Retrieving Volume Types
		/// <summary>
		/// Return the VolumeType with the given volume from our list of all VolumeTypes
		/// If no volume type is found, null is returned.
		/// This method is overridable in case some of the volume types must be calculated, 
		/// instead of being pulled from the configuration database.
		/// </summary>
		/// <param name="volume"></param>
		/// <returns></returns>
		public virtual VolumeType GetVolumeType(decimal volume)
		{
			// Uses exact decimal comparison, so 10 and 10.0 are equal but 10 and 10.5 are not; the
			// first match in VolumeTypes order wins.
			foreach (var type in VolumeTypes)
			{
				if (type.Volume == volume)
				{
					return type;
				}
			}

			return null;
		}
		#endregion

		#region Retrieving Tip Spacing Types
		/// <summary>
		/// Returns the first spacing type with this channel count, or null.
		/// </summary>
		public virtual TipSpacingType GetTipSpacingType(int channels)
		{
			foreach (var spacing in TipSpacingTypes)
			{
				if (spacing.Channels == channels)
					return spacing;
			}
			return null;
		}
		#endregion

		#region Retrieving CustomProgramOwners
		/// <summary>
		/// Gets the customprogram owner based on its id.
		/// </summary>
		/// <param name="ownerId">representation of a custom-program owner.</param>
		/// <returns>custom-program-owner with the given id, null if not exist.</returns>
		public virtual CustomProgramOwner GetCustomProgramOwner(int ownerId)
		{
			// Searches the cached owners, which are loaded on the first read of
			// CustomProgramOwners.
			foreach (var o in CustomProgramOwners)
			{
				if (o.Id == ownerId)
				{
					return o;
				}
			}

			return null;
		}
		#endregion

		#endregion

		#region Retrieving Static Types
		/// <summary>
		/// Filled together with VolumeTypes and TipSpacingTypes by the first read of any of the
		/// three. The loaders use the private setter.
		/// </summary>
		public List<PipetteType> PipettorTypes
		{
			get
			{
				if (!TypesInitialized)
				{
					InitializeTypes();
				}
				return _pipettorTypes;
			}
			private set { _pipettorTypes = value; }
		}
		private List<PipetteType> _pipettorTypes;

		public List<VolumeType> VolumeTypes
		{
			get
			{
				if (!TypesInitialized)
				{
					InitializeTypes();
				}
				return _pipettorVolumeTypes;
			}
			private set { _pipettorVolumeTypes = value; }
		}
		private List<VolumeType> _pipettorVolumeTypes;

		public List<TipSpacingType> TipSpacingTypes
		{
			get
			{
				if (!TypesInitialized)
				{
					InitializeTypes();
				}
				return _tipSpacingTypes;
			}
			// Unlike the other two type lists, this one has a public setter, so it can be replaced
			// from outside without going to the database.
			set { _tipSpacingTypes = value; }
		}
		private List<TipSpacingType> _tipSpacingTypes;

		#endregion

		#region Retrieving Dynamic Types
		/// <summary>
		/// All available pipettors for the database are accessible by this property.
		/// </summary>
		public List<Pipette> Pipettors
		{
			// Builds a new list on each call holding only the owners that are Pipette instances;
			// adding to it does not change CustomProgramOwners.
			get
			{
				var pipettors = new List<Pipette>();
				foreach (var owner in CustomProgramOwners)
				{
					var pipettor = owner as Pipette;
					if (pipettor != null)
					{
						pipettors.Add(pipettor);
					}
				}
				return pipettors;
			}
		}

		/// <summary>
		/// Gets the custom program owners; they are loaded from the database on first access.
		/// </summary>
		/// <value>The custom program owners.</value>
		public List<CustomProgramOwner> CustomProgramOwners
		{
			// Loaded once and cached. Persist(Pipette) and Delete(Pipette) add and remove entries
			// so the list matches the stored pipettes.
			get
			{
				if (_customProgramOwners == null)
				{
					_customProgramOwners = new List<CustomProgramOwner>();
					LoadCustomProgramOwner();
				}
				return _customProgramOwners;
			}
		}
		private List<CustomProgramOwner> _customProgramOwners;
		#endregion

		#region Persistence Methods
		/// <summary>
		/// An Id of 0 marks a pipette that has not been stored yet: it is inserted and added to the
		/// cached owners. Any other Id updates the existing rows. Any failure rolls the transaction
		/// back, gives the pipette its old Id back and rethrows the exception.
		/// </summary>
		public virtual void Persist(Pipette pipettor)
		{
			if (pipettor.Type == null)
			{
				throw new ArgumentException("Pipette witout type could not be stored!", "pipettor");
			}

			var storedId = pipettor.Id;
			using (var conn = GetNewOpenConnection())
			{
				// The transaction is begun on this method's own connection, and the helpers get
				// both passed in so all their statements share it.
				var transaction = conn.BeginTransaction();
				try
				{
					if (pipettor.Id == 0)
					{
						InsertPipettor(pipettor, conn, transaction);
						CustomProgramOwners.Add(pipettor);
					}
					else
					{
						UpdatePipettor(pipettor, conn, transaction);
					}
					transaction.Commit();
				}
				catch (Exception)
				{
					transaction.Rollback();
					pipettor.Id = storedId;
					throw;
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Removes the pipette's in-memory programs together with their steps, then its version,
		/// owner and pipette rows, all in one transaction. The Id is set to 0 and the pipette
		/// removed from the cached owners only after the commit, so a failure leaves both
		/// unchanged.
		/// </summary>
		public virtual void Delete(Pipette pipettor)
		{
			using (var conn = GetNewOpenConnection())
			{
				var transaction = conn.BeginTransaction();
				try
				{
					foreach (var p in pipettor.CustomPrograms)
					{
						InternalDelete(p, conn, transaction);
					}
					var command =
						new SQLiteCommand("DELETE FROM tblPipetteVersion WHERE fldPipetteId = @fldId", conn, transaction);
					command.Parameters.Add(new SQLiteParameter("@fldId", pipettor.Id));
					command.ExecuteNonQuery();

					command =
						new SQLiteCommand("DELETE FROM tblCustomProgramOwner WHERE fldId = @fldId", conn, transaction);
					command.Parameters.Add(new SQLiteParameter("@fldId", pipettor.Id));
					command.ExecuteNonQuery();

					command =
						new SQLiteCommand("DELETE FROM tblPipette WHERE fldId = @fldId", conn, transaction);
					command.Parameters.Add(new SQLiteParameter("@fldId", pipettor.Id));
					command.ExecuteNonQuery();

					transaction.Commit();
					pipettor.Id = 0;
					CustomProgramOwners.Remove(pipettor);
				}
				catch (Exception)
				{
					transaction.Rollback();
					throw;
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Reloads the pipette's information from the database.
		/// </summary>
		/// <param name="pipettor">the pipette to reload.</param>
		public virtual void Reload(Pipette pipettor)
		{
			// Refreshes the given object in place through LoadPipettor; an id with no row leaves
			// the object as it was.
			SQLiteCommand query = new SQLiteCommand("SELECT * FROM tblPipette WHERE fldId = @fldId");
			query.Parameters.Add(new SQLiteParameter("@fldId", pipettor.Id));
			DataTable table = ExecuteTable(query);

			if (table.Rows.Count == 0)
				return;

			LoadPipettor(table.Rows[0], pipettor);
		}

		/// <summary>
		/// Stores a CustomProgram with all the steps to the database; works for first save and save of changes.
		/// </summary>
		/// <param name="customProgram">the program to store</param>
		public virtual void Persist(BusinessObject.CustomProgram.CustomProgram customProgram)
		{
			// An owner is required because the program row stores the owner's id.
			if (customProgram.Owner == null)
			{
				throw new ArgumentException("Owner of custom program could not be null!", "customProgram");
			}

			// Remove the old steps and save the full custom program in one transaction, so a
			// failed save keeps the stored steps. A failure also sets Id back to its value before
			// the call, so a new program stays new.
			var storedId = customProgram.Id;
			using (var conn = GetNewOpenConnection())
			{
				var transaction = conn.BeginTransaction();
				try
				{
					DeleteCustomProgramSteps(customProgram, conn, transaction);
					// Id 0 means the program has not been stored. InsertCustomProgram gives it an
					// id before PersistCustomProgramSteps needs that id.
					if (customProgram.Id == 0)
					{
						InsertCustomProgram(customProgram, conn, transaction);
					}
					else
					{
						UpdateCustomProgram(customProgram, conn, transaction);
					}
					PersistCustomProgramSteps(customProgram, conn, transaction);
					transaction.Commit();
				}
				catch (Exception)
				{
					transaction.Rollback();
					customProgram.Id = storedId;
					throw;
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Deletes the program and its steps in one transaction and sets Id back to 0 after the
		/// commit. The program is not removed from its owner's CustomPrograms list here.
		/// </summary>
		public virtual void Delete(BusinessObject.CustomProgram.CustomProgram customProgram)
		{
			using (var conn = GetNewOpenConnection())
			{
				var transaction = conn.BeginTransaction();

				try
				{
					InternalDelete(customProgram, conn, transaction);
					transaction.Commit();
					customProgram.Id = 0;
				}
				catch (Exception)
				{
					transaction.Rollback();
					throw;
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Works like Delete(CustomProgram), but goes through InternalUpdate4700Delete.
		/// </summary>
		public virtual void Update4700Delete(BusinessObject.CustomProgram.CustomProgram customProgram)
		{
			using (var conn = GetNewOpenConnection())
			{
				var transaction = conn.BeginTransaction();

				try
				{
					InternalUpdate4700Delete(customProgram, conn, transaction);
					transaction.Commit();
					customProgram.Id = 0;
				}
				catch (Exception)
				{
					transaction.Rollback();
					throw;
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Refreshes a program in place from its row. Nothing changes if the row is missing or its
		/// owner is not among the cached owners.
		/// </summary>
		public virtual void Reload(BusinessObject.CustomProgram.CustomProgram customProgram)
		{
			var query =
				new SQLiteCommand("SELECT * FROM tblCustomProgram WHERE fldId = @fldId ORDER BY fldSortId ASC");
			query.Parameters.Add(new SQLiteParameter("@fldId", customProgram.Id));
			DataTable table = ExecuteTable(query);

			if (table.Rows.Count == 0)
				return;

			DataRow row = table.Rows[0];

			// fldOwnerId is unboxed as Int16 and looked up among the cached owners, which loads
			// them on first use.
			var owner = GetCustomProgramOwner((Int16)row["fldOwnerId"]);
			if (owner == null)
				return;

			LoadCustomProgram(row, owner, customProgram);
		}

		/// <summary>
		/// Stores a single service history entry to the database.
		/// </summary>
		/// <param name="entry">service history entry to persist.</param>
		/// <param name="pipettor">pipette to which the history entry should be belonging.</param>
		public virtual void Persist(ServiceHistoryEntry entry, Pipette pipettor)
		{
			// Inserts one entry with the next free id in its own transaction; the entry's NewEntry
			// flag is not changed.
			using (var conn = GetNewOpenConnection())
			{
				var transaction = conn.BeginTransaction();
				try
				{
					InsertServiceHistoryEntry(entry, pipettor.Id, conn, transaction, -1);
					transaction.Commit();
				}
				catch (Exception)
				{
					transaction.Rollback();
					throw;
				}
				finally
				{
					conn.Close();
				}
			}
		}


		/// <summary>
		/// Stores all service history entries.
		/// </summary>
		/// <param name="pipettor">pipettor for which the service history should be stored.</param>
		public virtual void PersistServiceHistory(Pipette pipettor)
		{
			// Inserts every entry in the list, including loaded ones, with ids counted up from a
			// maximum read once. A maximum of 10 and three entries gives 11, 12 and 13, because id
			// += 1 passes the incremented value. Nothing is removed here; DeleteServiceHistory
			// clears a pipette's old rows.
			using (var conn = GetNewOpenConnection())
			{
				var transaction = conn.BeginTransaction();

				try
				{
					int id = GetMaxDatabaseValue("tblServiceHistory");
					foreach (var entry in pipettor.ServiceHistory)
					{
						InsertServiceHistoryEntry(entry, pipettor.Id, conn, transaction, id += 1);
					}
					transaction.Commit();
				}
				catch (Exception)
				{
					transaction.Rollback();
					throw;
				}
				finally
				{
					conn.Close();
				}
			}
		}

		/// <summary>
		/// Deletes the service history of a pipette.
		/// </summary>
		/// <param name="pipettor">the service history of which the pipette should be deleted.</param>
		public virtual void DeleteServiceHistory(Pipette pipettor)
		{
			// Runs without a transaction. CreateNewCommand leaves the connection empty, so
			// ExecuteNonQuery opens and closes one for this statement.
			var query = CreateNewCommand("DELETE FROM tblServiceHistory WHERE fldPipettorId = @fldPipettorId", false);
			query.Parameters.Add(CreateNewParameter("@fldPipettorId", pipettor.Id));

			ExecuteNonQuery(query);
		}

		/// <summary>
		/// Keeps at most one backup per machine name by deleting the rows for
		/// Environment.MachineName and inserting a new row with the next id. The delete, the
		/// maximum query and the insert each run on their own connection, with no transaction
		/// around them.
		/// </summary>
		public virtual void Persist(string backupXml)
		{
			// Delete all backups stored for this instance
			var delete = CreateNewCommand("DELETE FROM tblBackup WHERE fldMachineName = @fldMachineName");
			delete.Parameters.Add(CreateNewParameter("@fldMachineName", Environment.MachineName));
			ExecuteNonQuery(delete);

			var maxIdQuery = CreateNewCommand("SELECT MAX(fldId) FROM tblBackup");
			// MAX over an empty table is NULL, which GetDbValue turns into 0, so the first backup
			// gets id 1.
			int id = GetDbValue<int>(maxIdQuery) + 1;

			var insert =
				CreateNewCommand("INSERT INTO tblBackup(fldId, fldMachineName, fldBackupXml) VALUES(@fldId, @fldMachineName, @fldBackupXml)");
			insert.Parameters.Add(CreateNewParameter("@fldId", id));
			insert.Parameters.Add(CreateNewParameter("@fldMachineName", Environment.MachineName));
			insert.Parameters.Add(CreateNewParameter("@fldBackupXml", backupXml));
			ExecuteNonQuery(insert);
		}
		#endregion

		#region Support for IDatabaseManager Table Adapter
		/// <summary>
		/// Fills a DataTable from a SQLiteCommand; any other IDbCommand type throws
		/// ArgumentException. A command without a connection gets one opened just for this call and
		/// closed and disposed afterwards, even when the fill fails. A command that has a
		/// connection runs on it, inside its transaction, and that connection stays open.
		/// </summary>
		public DataTable ExecuteTable(IDbCommand command)
		{
			var sqlCmd = command as SQLiteCommand;
			if (sqlCmd == null)
				throw new ArgumentException("The command argument has to be of type SQLiteCommand!", "command");

			bool injected = false;
			if (sqlCmd.Connection == null)
			{
				injected = true;
				sqlCmd.Connection = GetNewOpenConnection();
			}

			var table = new DataTable();

			try
			{
				new SQLiteDataAdapter() {SelectCommand = sqlCmd}.Fill(table);
			}
			finally
			{
				if (injected)
				{
					sqlCmd.Connection.Close();
					sqlCmd.Connection.Dispose();
				}
			}

			return table;
		}

		/// <summary>
		/// Executes a given query to the database and returns the number of the affected rows.
		/// </summary>
		/// <param name="command">the sql statement to execute.</param>
		/// <returns>the number of affected rows. If not applicable (e.g. for a select), it returns -1.</returns>
		public int ExecuteNonQuery(IDbCommand command)
		{
			// Follows the same connection rule as ExecuteTable: a connection the command already
			// has stays open, and one opened here is closed and disposed in the finally block.
			var sqlCmd = command as SQLiteCommand;
			if (sqlCmd == null)
				throw new ArgumentException("The command argument has to be of type SQLiteCommand!", "command");

			int retVal;

			bool injected = false;
			if (sqlCmd.Connection == null)
			{
				injected = true;
				sqlCmd.Connection = GetNewOpenConnection();
			}

			try
			{
				retVal = sqlCmd.ExecuteNonQuery();
			}
			finally
			{
				if (injected)
				{
					sqlCmd.Connection.Close();
					sqlCmd.Connection.Dispose();
				}
			}

			return retVal;
		}

		/// <summary>
		/// Sends the table's changed rows through whichever of the three commands are given. Each
		/// command without a connection gets its own, so inserts, updates and deletes can run on up
		/// to three separate connections with no shared transaction. Returns the number of rows the
		/// adapter changed.
		/// </summary>
		public int UpdateTable(DataTable table, IDbCommand insertCmd, IDbCommand updateCmd, IDbCommand deleteCmd)
		{
			if (table == null)
				throw new ArgumentException("The parameter table could not be null!", "table");

			bool insertInjected = insertCmd != null && insertCmd.Connection == null;
			if (insertInjected)
			{
				insertCmd.Connection = GetNewOpenConnection();
			}

			bool updateInjected = updateCmd != null && updateCmd.Connection == null;
			if (updateInjected)
			{
				updateCmd.Connection = GetNewOpenConnection();
			}

			bool deleteInjected = deleteCmd != null && deleteCmd.Connection == null;
			if (deleteInjected)
			{
				deleteCmd.Connection = GetNewOpenConnection();
			}

			try
			{
				return new SQLiteDataAdapter()
					   {
							InsertCommand = insertCmd as SQLiteCommand,
							UpdateCommand = updateCmd as SQLiteCommand,
							DeleteCommand = deleteCmd as SQLiteCommand
					   }.Update(table);
			}
			finally
			{
				if (insertInjected)
				{
					insertCmd.Connection.Close();
					insertCmd.Connection.Dispose();
				}

				if (updateInjected)
				{
					updateCmd.Connection.Close();
					updateCmd.Connection.Dispose();
				}

				if (deleteInjected)
				{
					deleteCmd.Connection.Close();
					deleteCmd.Connection.Dispose();
				}
			}
		}

		/// <summary>
		/// Executes a query and return the first column of the first row of the result.
		/// </summary>
		/// <typeparam name="T">the type of the result value.</typeparam>
		/// <param name="command">the query to execute.</param>
		/// <returns>the result of the query.</returns>
		public T GetDbValue<T>(IDbCommand command)
		{
			// Always replaces the command's connection with a new one, so any connection or
			// transaction the caller set is not used, and closes it afterwards. The first column
			// of the first row is converted with Convert.ChangeType, and no row or a NULL gives
			// default(T). Example: MAX over an empty table is NULL, so GetDbValue<int> returns 0.
			// A 64-bit value outside the int range makes the conversion throw OverflowException.
			var sqlCmd = command as SQLiteCommand;
			if (sqlCmd == null)
				throw new ArgumentException("The command argument has to be of type SQLiteCommand!", "command");

			T returnValue = default(T);

			sqlCmd.Connection = GetNewOpenConnection();

			SQLiteDataReader myReader = null;
			try
			{
				myReader = sqlCmd.ExecuteReader();
				if (myReader.Read())
				{
					if (myReader.HasRows)
					{
						if (myReader[0].GetType() != typeof(DBNull))
							return (T)Convert.ChangeType(myReader[0], typeof(T));
					}
				}
			}
			finally
			{
				if (myReader != null)
					myReader.Close();

				sqlCmd.Connection.Close();
			}
			return returnValue;
		}
		#endregion

		#region Support for IDatabaseManager Factory
		/// <summary>
		/// With injectConnection true, the returned command holds an open connection that the
		/// caller must close. With false, the Execute helpers open and close a connection around
		/// each use.
		/// </summary>
		public DbCommand CreateNewCommand(string query, bool injectConnection = false)
		{
			if (injectConnection)
				return new SQLiteCommand(query, GetNewOpenConnection());

			return new SQLiteCommand(query);
		}

		public IDataParameter CreateNewParameter(string sourceColumn, object value)
		{
			return new SQLiteParameter(sourceColumn, value);
		}

		/// <summary>
		/// Binds the parameter to a DataTable column for use with UpdateTable, where the adapter
		/// fills in its value from each changed row.
		/// </summary>
		public IDataParameter CreateNewParameter(string parameterName, DbType dbType, string sourceColumn)
		{
			return new SQLiteParameter(parameterName, dbType, sourceColumn);
		}
		#endregion
		#endregion
	}
}
