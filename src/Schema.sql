-- Creates the tables that SqLiteDatabaseManager reads and writes. Each column is declared with the
-- type whose .NET value the manager casts to: SMALLINT as Int16, INT as Int32, DECIMAL as decimal,
-- BIT as bool, DATETIME as DateTime, TEXT as string and BLOB as byte[].

CREATE TABLE tblTipSpacingType (fldId SMALLINT, fldSpacingMin DECIMAL, fldSpacingMax DECIMAL, fldSpacingStep DECIMAL,
	fldChannels SMALLINT, fldDefaultFirst DECIMAL, fldDefaultMiddle DECIMAL, fldDefaultLast DECIMAL);

CREATE TABLE tblColor (fldId SMALLINT, fldRed SMALLINT, fldGreen SMALLINT, fldBlue SMALLINT);

CREATE TABLE tblVolumeType (fldId SMALLINT, fldVolume DECIMAL, fldColorId SMALLINT, fldAccuracy TEXT, fldMin DECIMAL,
	fldExtendedMin DECIMAL, fldMax DECIMAL, fldExtendedMax DECIMAL, fldStepFine DECIMAL, fldStepCoarse DECIMAL,
	fldMultiplicator DECIMAL, fldMultiplicatorGen2 DECIMAL);

CREATE TABLE tblPipettorImages (fldPipettorId SMALLINT, fldImage BLOB);

-- fldMultiChannel holds the number of channels; fldImage holds the image data.
CREATE TABLE tblPipetteType (fldId SMALLINT, fldTipSpacingId SMALLINT, fldMultiChannel SMALLINT, fldModelCode SMALLINT,
	fldFirmwareId SMALLINT, fldImage BLOB);

CREATE TABLE tblPipetteTypeVolumeTypeMap (fldPipetteTypeId SMALLINT, fldVolumeTypeId SMALLINT);

CREATE TABLE tblPipette (fldId SMALLINT, fldPipetteTypeId SMALLINT, fldOwner TEXT, fldSerialNumber TEXT);

-- Written by a positional INSERT: keep the column order.
CREATE TABLE tblPipetteVersion (fldId SMALLINT, fldPipetteId SMALLINT, fldFirmware TEXT, fldBootloader TEXT, fldBaseUnit TEXT);

CREATE TABLE tblCustomProgramOwner (fldId SMALLINT);

CREATE TABLE tblCustomProgram (fldId SMALLINT, fldVolumeTypeId SMALLINT, fldTipSpacingTypeId SMALLINT, fldOwnerId SMALLINT,
	fldSortId SMALLINT, fldName TEXT, fldDescription TEXT, fldExtendedVolume BIT, fldModeId SMALLINT,
	fldFirmwareTypeId SMALLINT, fldCreatedDate TEXT, fldLastChangedDate TEXT, fldGeneration SMALLINT,
	fldIsAssistCstProg BIT, fldAssistVersion SMALLINT);

CREATE TABLE tblCustomProgramStep (fldId SMALLINT, fldCustomProgramId SMALLINT, fldActionId SMALLINT, fldSortId SMALLINT);
CREATE TABLE tblCustomProgramStepAspirate (fldId SMALLINT, fldVolume DECIMAL, fldSpeed SMALLINT, fldTracking DECIMAL);
CREATE TABLE tblCustomProgramStepDispense (fldId SMALLINT, fldVolume DECIMAL, fldSpeed SMALLINT, fldTracking DECIMAL);
CREATE TABLE tblCustomProgramStepDispenseNBO (fldId SMALLINT, fldVolume DECIMAL, fldSpeed SMALLINT, fldTracking DECIMAL);
CREATE TABLE tblCustomProgramStepMix (fldId SMALLINT, fldVolume DECIMAL, fldSpeed SMALLINT, fldCycles SMALLINT, fldTracking DECIMAL);
CREATE TABLE tblCustomProgramStepMixNBO (fldId SMALLINT, fldVolume DECIMAL, fldSpeed SMALLINT, fldCycles SMALLINT, fldTracking DECIMAL);
CREATE TABLE tblCustomProgramStepPurge (fldId SMALLINT, fldSpeed SMALLINT);
CREATE TABLE tblCustomProgramStepPrompt (fldId SMALLINT, fldLine1 TEXT, fldLine2 TEXT, fldLine3 TEXT);
CREATE TABLE tblCustomProgramStepSpacing (fldId SMALLINT, fldSpacing DECIMAL);
CREATE TABLE tblCustomProgramStepSetZHeight (fldId SMALLINT, fldZHeight DECIMAL, fldZHeightPos INT);
-- Shared by the TipAlign and TipAlign2Strenghts steps.
CREATE TABLE tblCustomProgramStepTipAlign (fldId SMALLINT, fldPositionA INT, fldPositionB INT, fldColumnDetent INT,
	fldAlignmentStrengthA INT, fldAlignmentStrengthB INT);
CREATE TABLE tblCustomProgramStepMoveAbsolute (fldId SMALLINT, fldPositionX DECIMAL, fldPositionZ DECIMAL);
CREATE TABLE tblCustomProgramStepMoveX (fldId SMALLINT, fldPositionX DECIMAL);
CREATE TABLE tblCustomProgramStepMoveY (fldId SMALLINT, fldPositionY INT);
CREATE TABLE tblCustomProgramStepMoveZ (fldId SMALLINT, fldPositionZ DECIMAL);
CREATE TABLE tblCustomProgramStepDelay (fldId SMALLINT, fldDelay DECIMAL);
CREATE TABLE tblCustomProgramStepTimer (fldId SMALLINT, fldDelay INT);
CREATE TABLE tblCustomProgramStepLoop (fldId SMALLINT, fldLoopToStep INT, fldLoopCount INT);
CREATE TABLE tblCustomProgramStepCall (fldId SMALLINT, fldStringSize SMALLINT, fldNameSubProgram TEXT);

CREATE TABLE tblServiceHistory (fldId SMALLINT, fldPipettorId SMALLINT, fldDateTime DATETIME, fldText TEXT);

CREATE TABLE tblBackup (fldId SMALLINT, fldMachineName TEXT, fldBackupXml TEXT);
