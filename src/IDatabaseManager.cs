/*
 * The data access surface that callers program against: the cached type lists and owners, the
 * lookups, the Persist, Delete and Reload operations, and the generic command helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using BusinessObject;

namespace DatabaseInterface
{
	/// <summary>
	/// SqLiteDatabaseManager is passed wherever this interface is expected, as in Program.Execute.
	/// </summary>
	public interface IDatabaseManager
	{
		/// <summary>
		/// Raised when a connection to the database cannot be opened.
		/// </summary>
		event EventHandler<DatabaseNotFoundEventArgs> DatabaseNotFound;

		#region Types
		List<PipetteType> PipettorTypes { get; }
		List<VolumeType> VolumeTypes { get; }
		/// <summary>
		/// This is the only type list with a setter.
		/// </summary>
		List<TipSpacingType> TipSpacingTypes { get; set; }
		TipSpacingType GetTipSpacingTypeById(int id);
		/// <summary>
		/// Returns null when no tip spacing type serves that many channels; the test asks for 96
		/// and gets null.
		/// </summary>
		TipSpacingType GetTipSpacingType(int channels);
		VolumeType GetVolumeType(decimal volume);
		List<PipetteType> GetPipetteTypeByFirmwareId(int firmwareId);
		/// <summary>
		/// The test shows that a type whose firmware id matches is returned even when the volume,
		/// channel count and multichannel flag do not match.
		/// </summary>
		PipetteType GetPipettorType(decimal volume, bool multiChannel, int channels, int firmwareId);
		PipetteType GetPipettorType(decimal volume, bool multiChannel, int channels, int firmwareId, bool voyager);
		#endregion

		#region Owners and pipettes
		List<Pipette> Pipettors { get; }
		List<CustomProgramOwner> CustomProgramOwners { get; }
		/// <summary>
		/// Returns the cached instance, or null for an unknown id.
		/// </summary>
		CustomProgramOwner GetCustomProgramOwner(int ownerId);
		#endregion

		#region Persistence
		void Persist(Pipette pipettor);
		void Delete(Pipette pipettor);
		void Reload(Pipette pipettor);
		void Persist(BusinessObject.CustomProgram.CustomProgram customProgram);
		void Delete(BusinessObject.CustomProgram.CustomProgram customProgram);
		/// <summary>
		/// Removes the program, its steps and every step detail row, and sets the program's Id back
		/// to 0.
		/// </summary>
		void Update4700Delete(BusinessObject.CustomProgram.CustomProgram customProgram);
		void Reload(BusinessObject.CustomProgram.CustomProgram customProgram);
		void Persist(ServiceHistoryEntry entry, Pipette pipettor);
		void PersistServiceHistory(Pipette pipettor);
		void DeleteServiceHistory(Pipette pipettor);
		/// <summary>
		/// Keeps a single row for this machine's name and leaves rows from other machines alone.
		/// </summary>
		void Persist(string backupXml);
		#endregion

		#region Table adapter and factory
		DataTable ExecuteTable(IDbCommand command);
		int ExecuteNonQuery(IDbCommand command);
		int UpdateTable(DataTable table, IDbCommand insertCmd, IDbCommand updateCmd, IDbCommand deleteCmd);
		/// <summary>
		/// A NULL or empty result gives default(T), so a MAX over an empty table returns 0 for int,
		/// and a query with no rows returns null for string.
		/// </summary>
		T GetDbValue<T>(IDbCommand command);
		/// <summary>
		/// With injectConnection true, the command comes back with an open connection that the
		/// caller must close.
		/// </summary>
		DbCommand CreateNewCommand(string query, bool injectConnection = false);
		IDataParameter CreateNewParameter(string sourceColumn, object value);
		IDataParameter CreateNewParameter(string parameterName, DbType dbType, string sourceColumn);
		#endregion
	}
}
