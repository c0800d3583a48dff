/*
 * Holds the records of a connection file in one table keyed by each record's keyword, reads them
 * from a text file and writes them back. Import reads a header record from the start of the file,
 * then scans the remaining lines. Each line whose start matches a known keyword becomes a record
 * object, which reads its own data from the same reader and is stored under the keyword it
 * reports. The typed properties and category lookups all go through GetRecord, which yields null
 * for a missing key, and the as-casts yield null for a record of another type. The Add methods
 * build records in memory and replace any record already stored under the same keyword, and Export
 * needs a header record, which it writes before all the others.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using EvmeNia.Section;
using ObneLin.Entities;
using ObneLin.Records;

namespace ObneLin
{
    /// <summary>
    /// A connection file held as a keyword-to-record table; an instance is filled by Import or by
    /// the Add methods and then written out with Export.
    /// </summary>
    public class StruCntFile
    {
        #region Private attributes

        /// <summary>
        /// Import sets this true only when every recognised record after the header is a connection
        /// type, column or beam record, and false when the header itself fails to read; the public
        /// setter can change it between imports.
        /// </summary>
        private bool m_IsStruCadSetupFile;
        /// <summary>
        /// Maps each record's keyword string to its record object; the indexer used by the Add
        /// methods replaces an existing entry, while the Add call in Import throws on a duplicate
        /// key.
        /// </summary>
        private Hashtable m_FileRecords;

        #endregion

        #region Constructor

        /// <summary>
        /// Starts with an empty table, so Header is null and Export fails until a header is added
        /// or imported.
        /// </summary>
        public StruCntFile()
        {
            m_FileRecords = new Hashtable();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Import overwrites this value, so a value set here lasts only until the next Import.
        /// </summary>
        public bool IsStruCadSetup
        {
            get { return m_IsStruCadSetupFile; }
            set { m_IsStruCadSetupFile = value; }
        }

        /// <summary>
        /// Returns null when the key is absent instead of throwing; together with the as-casts in
        /// the callers, every accessor below yields null for a part the file does not contain.
        /// </summary>
        protected IStruCntRecord GetRecord(string keyword)
        {
            if (!m_FileRecords.ContainsKey(keyword))
                return null;
            return m_FileRecords[keyword] as IStruCntRecord;
        }

        #region General data

        /// <summary>
        /// Returns the live table, not a copy, so entries a caller adds or removes change what
        /// Export writes.
        /// </summary>
        public Hashtable FileRecords
        {
            get { return m_FileRecords; }
        }

        /// <summary>
        /// Export looks up the header through this property and refuses to write without it.
        /// </summary>
        public StruCntHeaderRec Header
        {
            get { return GetRecord("VERSION") as StruCntHeaderRec; }
        }

        public StruCntConnectionTypeRec ConnectionType
        {
            get { return GetRecord("CONNECTION_TYPE") as StruCntConnectionTypeRec; }
        }

        /// <summary>
        /// Import stores both CONNECTION_DATA_AISC lines and bare CONNECTION_DATA lines as this
        /// record type.
        /// </summary>
        public StruCntConnectionDataAISCRec ConnectionDataAISC
        {
            get { return GetRecord("CONNECTION_DATA_AISC") as StruCntConnectionDataAISCRec; }
        }

        public StruCntConnectionDataAURec ConnectionDataAU
        {
            get { return GetRecord("CONNECTION_DATA_AU") as StruCntConnectionDataAURec; }
        }

        public StruCntConnectionDataEC3Rec ConnectionDataEC3
        {
            get { return GetRecord("CONNECTION_DATA_EC3") as StruCntConnectionDataEC3Rec; }
        }

        public StruCntExtraDataRec ExtraData
        {
            get { return GetRecord("EXTRA_DATA") as StruCntExtraDataRec; }
        }
        #endregion
        #region Members

        public StruCntColumnRec Column
        {
            get { return Member(MEMBER_TYPE.COLUMN) as StruCntColumnRec; }
        }
        public StruCntColumnRec ColumnBelow
        {
            get { return Member(MEMBER_TYPE.COLUMN_BELOW) as StruCntColumnRec; }
        }
        public StruCntColumnRec ColumnAbove
        {
            get { return Member(MEMBER_TYPE.COLUMN_ABOVE) as StruCntColumnRec; }
        }
        public StruCntBeamRec BeamPrimary
        {
            get { return Member(MEMBER_TYPE.BEAM_PRIMARY) as StruCntBeamRec; }
        }
        public StruCntBeamRec BeamLeft
        {
            get { return Member(MEMBER_TYPE.BEAM_LEFT) as StruCntBeamRec; }
        }
        public StruCntBeamRec BeamRight
        {
            get { return Member(MEMBER_TYPE.BEAM_RIGHT) as StruCntBeamRec; }
        }

        /// <summary>
        /// Builds the member's keyword with StruCntRecordBuilder.GetMemberKey and returns the
        /// stored record as the common StruCntRecord type; the Column and Beam properties above
        /// narrow it further and give null if the stored record is not of their type.
        /// </summary>
        public StruCntRecord Member(MEMBER_TYPE type)
        {
            string key = StruCntRecordBuilder.GetMemberKey(type);
            return GetRecord(key) as StruCntRecord;
        }

        #endregion
        #region Members - Cut

        public StruCntCutBeamLeftRec CutBeamLeft
        {
            get { return GetRecord("CUT_BEAM_LEFT") as StruCntCutBeamLeftRec; }
        }
        public StruCntCutBeamRightRec CutBeamRight
        {
            get { return GetRecord("CUT_BEAM_RIGHT") as StruCntCutBeamRightRec; }
        }

        #endregion
        #region Members - Plates

        public StruCntPlateColumnWebRec PlateColumnWeb
        {
            get { return GetRecord("PLATE_COLUMN_WEB") as StruCntPlateColumnWebRec; }
        }
        public StruCntPlateColumnFlangeRec PlateColumnFlange
        {
            get { return GetRecord("PLATE_COLUMN_FLANGE") as StruCntPlateColumnFlangeRec; }
        }
        public StruCntPlateBeamLeftWebRec PlateBmLeftWeb
        {
            get { return GetRecord("PLATE_BEAM_LEFT_WEB") as StruCntPlateBeamLeftWebRec; }
        }
        public StruCntPlateBeamRightWebRec PlateBmRightWeb
        {
            get { return GetRecord("PLATE_BEAM_RIGHT_WEB") as StruCntPlateBeamRightWebRec; }
        }
        public StruCntPlateBeamLeftFlangeUpRec PlateBmLeftFlangeUp
        {
            get { return GetRecord("PLATE_BEAM_LEFT_FLANGE_UP") as StruCntPlateBeamLeftFlangeUpRec; }
        }
        public StruCntPlateBeamLeftFlangeLoRec PlateBmLeftFlangeLo
        {
            get { return GetRecord("PLATE_BEAM_LEFT_FLANGE_LO") as StruCntPlateBeamLeftFlangeLoRec; }
        }
        public StruCntPlateBeamRightFlangeUpRec PlateBmRightFlangeUp
        {
            get { return GetRecord("PLATE_BEAM_RIGHT_FLANGE_UP") as StruCntPlateBeamRightFlangeUpRec; }
        }
        public StruCntPlateBeamRightFlangeLoRec PlateBmRightFlangeLo
        {
            get { return GetRecord("PLATE_BEAM_RIGHT_FLANGE_LO") as StruCntPlateBeamRightFlangeLoRec; }
        }
        public StruCntPlateBeamPrimaryFlangeUpRec PlateBmPrimaryFlangeUp
        {
            get { return GetRecord("PLATE_BEAM_PRIMARY_FLANGE_UP") as StruCntPlateBeamPrimaryFlangeUpRec; }
        }
        public StruCntPlateBeamPrimaryFlangeLoRec PlateBmPrimaryFlangeLo
        {
            get { return GetRecord("PLATE_BEAM_PRIMARY_FLANGE_LO") as StruCntPlateBeamPrimaryFlangeLoRec; }
        }
        public StruCntEndPlateBeamLeftRec EndPlateBmLeft
        {
            get { return GetRecord("END_PLATE_BEAM_LEFT") as StruCntEndPlateBeamLeftRec; }
        }
        public StruCntEndPlateBeamRightRec EndPlateBmRight
        {
            get { return GetRecord("END_PLATE_BEAM_RIGHT") as StruCntEndPlateBeamRightRec; }
        }
        public StruCntBasePlateRec BasePlate
        {
            get { return GetRecord("BASE_PLATE") as StruCntBasePlateRec; }
        }

        #endregion
        #region Members - Bolts

        public StruCntHDBoltgridRec HDBoltGrid
        {
            get { return GetRecord("HDBOLTGRID") as StruCntHDBoltgridRec; }
        }
        public StruCntHDBoltsRec HDBoltsData
        {
            get { return GetRecord("HDBOLTSDATA") as StruCntHDBoltsRec; }
        }
        public StruCntGroutHoleRec GroutHoles
        {
            get { return GetRecord("GROUTHOLES") as StruCntGroutHoleRec; }
        }

        #endregion
        #region Members - Columns

        public StruCntShearLugRec ShearLug
        {
            get { return GetRecord("SHEAR_LUG") as StruCntShearLugRec; }
        }
        public StruCntConcreteRec Concrete
        {
            get { return GetRecord("CONCRETE") as StruCntConcreteRec; }
        }
        public StruCntTopWasherRec TopWasher
        {
            get { return GetRecord("WASHER") as StruCntTopWasherRec; }
        }
        public StruCntHookgridRec Hookgrid
        {
            get { return GetRecord("HOOKGRID") as StruCntHookgridRec; }
        }

        #endregion
        #region Members - Shear Studs

        public StruCntShearStudsRec ShearStuds
        {
            get { return GetRecord("SHEAR_STUDS") as StruCntShearStudsRec; }
        }

        #endregion
        #region Members - EC3

        /// <summary>
        /// ConcreteEC3 and Concrete use the separate keys EC3_CONCRETE and CONCRETE; Import tests
        /// both by prefix, and neither key starts with the other, so they cannot be confused.
        /// </summary>
        public StruCntEC3ConcreteRec ConcreteEC3
        {
            get { return GetRecord("EC3_CONCRETE") as StruCntEC3ConcreteRec; }
        }
        public StruCntGroutRec Grout
        {
            get { return GetRecord("GROUT") as StruCntGroutRec; }
        }

        #endregion
        #region Members - Bolt Grids

        public StruCntBoltgridColWebUpRec BoltgridColWebUp
        {
            get { return GetRecord("BOLTGRID_COLUMN_WEB_UP") as StruCntBoltgridColWebUpRec; }
        }
        public StruCntBoltgridColWebLoRec BoltgridColWebLo
        {
            get { return GetRecord("BOLTGRID_COLUMN_WEB_LO") as StruCntBoltgridColWebLoRec; }
        }
        public StruCntBoltgridColFlangeUpRec BoltgridColFlangeUp
        {
            get { return GetRecord("BOLTGRID_COLUMN_FLANGE_UP") as StruCntBoltgridColFlangeUpRec; }
        }
        public StruCntBoltgridColFlangeLoRec BoltgridColFlangeLo
        {
            get { return GetRecord("BOLTGRID_COLUMN_FLANGE_LO") as StruCntBoltgridColFlangeLoRec; }
        }
        public StruCntBoltgridBmLeftWebRec BoltgridBmLeftWeb
        {
            get { return GetRecord("BOLTGRID_BEAM_LEFT_WEB") as StruCntBoltgridBmLeftWebRec; }
        }
        public StruCntBoltgridBmRightWebRec BoltgridBmRightWeb
        {
            get { return GetRecord("BOLTGRID_BEAM_RIGHT_WEB") as StruCntBoltgridBmRightWebRec; }
        }
        public StruCntBoltgridBmLeftFlangeUpRec BoltgridBmLeftFlangeUp
        {
            get { return GetRecord("BOLTGRID_BEAM_LEFT_FLANGE_UP") as StruCntBoltgridBmLeftFlangeUpRec; }
        }
        public StruCntBoltgridBmLeftFlangeLoRec BoltgridBmLeftFlangeLo
        {
            get { return GetRecord("BOLTGRID_BEAM_LEFT_FLANGE_LO") as StruCntBoltgridBmLeftFlangeLoRec; }
        }
        public StruCntBoltgridBmRightFlangeUpRec BoltgridBmRightFlangeUp
        {
            get { return GetRecord("BOLTGRID_BEAM_RIGHT_FLANGE_UP") as StruCntBoltgridBmRightFlangeUpRec; }
        }
        public StruCntBoltgridBmRightFlangeLoRec BoltgridBmRightFlangeLo
        {
            get { return GetRecord("BOLTGRID_BEAM_RIGHT_FLANGE_LO") as StruCntBoltgridBmRightFlangeLoRec; }
        }
        public StruCntBoltgridBmpPrimaryFlangeUpRec BoltgridBmPrimaryFlangeUp
        {
            get { return GetRecord("BOLTGRID_BEAM_PRIMARY_FLANGE_UP") as StruCntBoltgridBmpPrimaryFlangeUpRec; }
        }
        public StruCntBoltgridBmpPrimaryFlangeLoRec BoltgridBmPrimaryFlangeLo
        {
            get { return GetRecord("BOLTGRID_BEAM_PRIMARY_FLANGE_LO") as StruCntBoltgridBmpPrimaryFlangeLoRec; }
        }
        public StruCntBoltgridEndPlateLeftRec BoltgridEndPlateLeft
        {
            get { return GetRecord("BOLTGRID_END_PLATE_LEFT") as StruCntBoltgridEndPlateLeftRec; }
        }
        public StruCntBoltgridEndPlateRightRec BoltgridEndPlateRight
        {
            get { return GetRecord("BOLTGRID_END_PLATE_RIGHT") as StruCntBoltgridEndPlateRightRec; }
        }
        public StruCntBoltgridTableEndPlateLeftRec BoltgridTableEndPlateLeft
        {
            get { return GetRecord("BOLTGRIDTABLE_END_PLATE_LEFT") as StruCntBoltgridTableEndPlateLeftRec; }
        }
        public StruCntBoltgridTableEndPlateRightRec BoltgridTableEndPlateRight
        {
            get { return GetRecord("BOLTGRIDTABLE_END_PLATE_RIGHT") as StruCntBoltgridTableEndPlateRightRec; }
        }
        public StruCntEndBoltgridBmLeftRec EndBoltgridBmLeft
        {
            get { return GetRecord("END_BOLTGRID_BEAM_LEFT") as StruCntEndBoltgridBmLeftRec; }
        }
        public StruCntEndBoltgridBmRightRec EndBoltgridBmRight
        {
            get { return GetRecord("END_BOLTGRID_BEAM_RIGHT") as StruCntEndBoltgridBmRightRec; }
        }

        #endregion
        #region Members - Weld Data

        public StruCntWeldColumnAboveWebRec WeldColumnAboveWeb
        {
            get { return GetRecord("WELD_COLUMN_ABOVE_WEB") as StruCntWeldColumnAboveWebRec; }
        }
        public StruCntWeldColumnAboveFlangeRec WeldColumnAboveFlange
        {
            get { return GetRecord("WELD_COLUMN_ABOVE_FLANGE") as StruCntWeldColumnAboveFlangeRec; }
        }
        public StruCntWeldBeamLeftWebRec WeldBeamLeftWeb
        {
            get { return GetRecord("WELD_BEAM_LEFT_WEB") as StruCntWeldBeamLeftWebRec; }
        }
        public StruCntWeldBeamLeftFlangeRec WeldBeamLeftFlange
        {
            get { return GetRecord("WELD_BEAM_LEFT_FLANGE") as StruCntWeldBeamLeftFlangeRec; }
        }
        public StruCntWeldBeamLeftTopFlangeRec WeldBeamLeftTopFlange
        {
            get { return GetRecord("WELD_BEAM_LEFT_TOP_FLANGE") as StruCntWeldBeamLeftTopFlangeRec; }
        }
        public StruCntWeldBeamLeftBottomFlangeRec WeldBeamLeftBottomFlange
        {
            get { return GetRecord("WELD_BEAM_LEFT_BOTTOM_FLANGE") as StruCntWeldBeamLeftBottomFlangeRec; }
        }
        public StruCntWeldBeamRightWebRec WeldBeamRightWeb
        {
            get { return GetRecord("WELD_BEAM_RIGHT_WEB") as StruCntWeldBeamRightWebRec; }
        }
        public StruCntWeldBeamRightFlangeRec WeldBeamRightFlange
        {
            get { return GetRecord("WELD_BEAM_RIGHT_FLANGE") as StruCntWeldBeamRightFlangeRec; }
        }
        public StruCntWeldBeamRightTopFlangeRec WeldBeamRightTopFlange
        {
            get { return GetRecord("WELD_BEAM_RIGHT_TOP_FLANGE") as StruCntWeldBeamRightTopFlangeRec; }
        }
        public StruCntWeldBeamRightBottomFlangeRec WeldBeamRightBottomFlange
        {
            get { return GetRecord("WELD_BEAM_RIGHT_BOTTOM_FLANGE") as StruCntWeldBeamRightBottomFlangeRec; }
        }

        #endregion
        #region Members - Plate Clearence

        /// <summary>
        /// Each clearance property fixes a beam side and a face and leaves key building to
        /// PlateClr.
        /// </summary>
        public StruCntPlateClearenceRec PlateClrBeamLeftWeb
        {
            get { return PlateClr(MEMBER_TYPE.BEAM_LEFT, MEMBER_FACE.WEB); }
        }
        public StruCntPlateClearenceRec PlateClrBeamRightWeb
        {
            get { return PlateClr(MEMBER_TYPE.BEAM_RIGHT, MEMBER_FACE.WEB); }
        }
        public StruCntPlateClearenceRec PlateClrBeamLeftFlangeUp
        {
            get { return PlateClr(MEMBER_TYPE.BEAM_LEFT, MEMBER_FACE.FLANGE_UP); }
        }
        public StruCntPlateClearenceRec PlateClrBeamRightFlangeUp
        {
            get { return PlateClr(MEMBER_TYPE.BEAM_RIGHT, MEMBER_FACE.FLANGE_UP); }
        }
        public StruCntPlateClearenceRec PlateClrBeamLeftFlangeLo
        {
            get { return PlateClr(MEMBER_TYPE.BEAM_LEFT, MEMBER_FACE.FLANGE_LO); }
        }
        public StruCntPlateClearenceRec PlateClrBeamRightFlangeLo
        {
            get { return PlateClr(MEMBER_TYPE.BEAM_RIGHT, MEMBER_FACE.FLANGE_LO); }
        }
        public StruCntPlateClearenceRec PlateClrBeamLeftFlangeUpIn
        {
            get { return PlateClr(MEMBER_TYPE.BEAM_LEFT, MEMBER_FACE.FLANGE_UP_IN); }
        }
        public StruCntPlateClearenceRec PlateClrBeamRightFlangeUpIn
        {
            get { return PlateClr(MEMBER_TYPE.BEAM_RIGHT, MEMBER_FACE.FLANGE_UP_IN); }
        }
        public StruCntPlateClearenceRec PlateClrBeamLeftFlangeLoIn
        {
            get { return PlateClr(MEMBER_TYPE.BEAM_LEFT, MEMBER_FACE.FLANGE_LO_IN); }
        }
        public StruCntPlateClearenceRec PlateClrBeamRightFlangeLoIn
        {
            get { return PlateClr(MEMBER_TYPE.BEAM_RIGHT, MEMBER_FACE.FLANGE_LO_IN); }
        }

        /// <summary>
        /// The key joins the fixed prefix "PLATECLR_" with the builder's member-type key and then
        /// its face key; Import stores every line with that prefix as a clearance record, so a
        /// lookup finds one only when the record's own keyword was built in the same form.
        /// </summary>
        public StruCntPlateClearenceRec PlateClr(MEMBER_TYPE type, MEMBER_FACE face)
        {
            string key = "PLATECLR_" + StruCntRecordBuilder.GetMemberTypeKey(type) + StruCntRecordBuilder.GetMemberFaceKey(face);
            return GetRecord(key) as StruCntPlateClearenceRec;
        }

        #endregion
        #region Members - Haunch

        /// <summary>
        /// Import creates side-specific haunch record types for these two keywords; both properties
        /// read them through StruCntHaunchRec, and the as-cast gives null for any stored record not
        /// of that type.
        /// </summary>
        public StruCntHaunchRec HaunchLeft
        {
            get { return GetRecord("HAUNCH_LEFT") as StruCntHaunchRec; }
        }
        public StruCntHaunchRec HaunchRight
        {
            get { return GetRecord("HAUNCH_RIGHT") as StruCntHaunchRec; }
        }

        #endregion
        #region Members - Base Stiff

        /// <summary>
        /// Maps each of the three categories to its own fixed keyword; any other value, such as an
        /// enum cast from an out-of-range integer, returns null without a lookup.
        /// </summary>
        public StruCntBaseStiffenerRec BaseStiffener(STIFFENER_BASE_CATEGORY category)
        {
            switch (category)
            {
                case STIFFENER_BASE_CATEGORY.Web:
                    return GetRecord("BASESTIFFENER_WEB") as StruCntBaseStiffenerRec;
                case STIFFENER_BASE_CATEGORY.Flange:
                    return GetRecord("BASESTIFFENER_FLANGE") as StruCntBaseStiffenerRec;
                case STIFFENER_BASE_CATEGORY.Transverse:
                    return GetRecord("BASESTIFFENER_TRANSVERSE") as StruCntBaseStiffenerRec;
                default:
                    return null;
            }
        }

        #endregion
        #region Members - Stiffeners

        public StruCntStiffEndPlateLeftRec StiffEndPlateLeft
        {
            get { return GetRecord("STIFF_END_PLATE_LEFT") as StruCntStiffEndPlateLeftRec; }
        }
        public StruCntStiffEndPlateRightRec StiffEndPlateRight
        {
            get { return GetRecord("STIFF_END_PLATE_RIGHT") as StruCntStiffEndPlateRightRec; }
        }
        public StruCntStiffenersRec StiffenersGeneralData
        {
            get { return GetRecord("STIFFENERS_GENERAL_DATA") as StruCntStiffenersRec; }
        }

        #endregion
        #region Members - Stiff AISC

        /// <summary>
        /// LeftRight reads the DOUBLER_PLATE_WEB record, while Left and Right read their own keys,
        /// and any other value gives null; the EC3 variant below uses the same three keys, so both
        /// return the same stored records.
        /// </summary>
        public StruCntDoublerPlateRec DoublerPlateStiffenerAISC(DOUBLER_PLATE_CATEGORY category)
        {
            switch (category)
            {
                case DOUBLER_PLATE_CATEGORY.LeftRight:
                    return GetRecord("DOUBLER_PLATE_WEB") as StruCntDoublerPlateRec;
                case DOUBLER_PLATE_CATEGORY.Left:
                    return GetRecord("DOUBLER_PLATE_LEFT") as StruCntDoublerPlateRec;
                case DOUBLER_PLATE_CATEGORY.Right:
                    return GetRecord("DOUBLER_PLATE_RIGHT") as StruCntDoublerPlateRec;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Takes the keyword from StruCntTransverseRec.GetKeyWord, the same function Import uses to
        /// tell Morris and K-stiffener lines apart.
        /// </summary>
        public StruCntTransverseRec TransverseStiffenerAISC(TRANSVERSE_CATEGORY category)
        {
            return GetRecord(StruCntTransverseRec.GetKeyWord(category)) as StruCntTransverseRec;
        }

        #endregion
        #region Members - Stiff EC3

        /// <summary>
        /// Gives the same keys and results as DoublerPlateStiffenerAISC, because the table holds at
        /// most one record per keyword whatever the design code.
        /// </summary>
        public StruCntDoublerPlateRec DoublerPlateStiffenerEC3(DOUBLER_PLATE_CATEGORY category)
        {
            switch (category)
            {
                case DOUBLER_PLATE_CATEGORY.LeftRight:
                    return GetRecord("DOUBLER_PLATE_WEB") as StruCntDoublerPlateRec;
                case DOUBLER_PLATE_CATEGORY.Left:
                    return GetRecord("DOUBLER_PLATE_LEFT") as StruCntDoublerPlateRec;
                case DOUBLER_PLATE_CATEGORY.Right:
                    return GetRecord("DOUBLER_PLATE_RIGHT") as StruCntDoublerPlateRec;
                default:
                    return null;
            }
        }

        public StruCntTransverseRec TransverseStiffenerEC3(TRANSVERSE_CATEGORY category)
        {
            return GetRecord(StruCntTransverseRec.GetKeyWord(category)) as StruCntTransverseRec;
        }
        /// <summary>
        /// Backing and rib plates each get their keyword from their own class's GetKeyWord for the
        /// given category.
        /// </summary>
        public StruCntBackingPlateRec BackingPlateEC3(RIB_BACKING_PLATE_CATEGORY category)
        {
            return GetRecord(StruCntBackingPlateRec.GetKeyWord(category)) as StruCntBackingPlateRec;
        }
        public StruCntRibPlateRec RibPlateEC3(RIB_BACKING_PLATE_CATEGORY category)
        {
            return GetRecord(StruCntRibPlateRec.GetKeyWord(category)) as StruCntRibPlateRec;
        }

        #endregion
        #endregion
        #region Public functions

        #region Adding members
        /// <summary>
        /// Builds a fresh header from the arguments and stores it under its own keyword, replacing
        /// any record already there, so a second call discards every field of the first.
        /// </summary>
        public void AddHeader(DESIGN_CODE datType, string MacroDescription, string Company, string Engineer, 
            string Project, string Description, string compLogoPth, bool isValid)
        {
            StruCntHeaderRec aRec = new StruCntHeaderRec();

            aRec.MacroDescription = MacroDescription;
            aRec.DatType = datType;
            aRec.Project = Project;
            aRec.Engineer = Engineer;
            aRec.Description = Description;
            aRec.Company = Company;
            aRec.CompanyLogoPath = compLogoPth;
            aRec.Valid = isValid;
            m_FileRecords[aRec.KeyWord] = aRec;
        }
        /// <summary>
        /// Replaces any existing connection type record; the shorter overloads below pass 0 for
        /// whatever they omit, so AddConnectionTypeAnnex(2, 1) stores type 2, position 0, annex 1.
        /// </summary>
        public void AddConnectionType(int type, int position, int annex)
        {
            StruCntConnectionTypeRec aRec = new StruCntConnectionTypeRec();

            aRec.ConnectionType = type;
            aRec.Position = position;
            aRec.Annex = annex;
            m_FileRecords[aRec.KeyWord] = aRec;
        }
        public void AddConnectionType(int type)
        {
            AddConnectionType(type, 0, 0);
        }
        public void AddConnectionTypeAnnex(int type, int annex)
        {
            AddConnectionType(type, 0, annex);
        }
        public void AddConnectionTypePosition(int type, int position)
        {
            AddConnectionType(type, position, 0);
        }
        /// <summary>
        /// A null record is ignored; any other record is stored under its own keyword, replacing
        /// one with the same keyword, so this serves for every record type, not only connection
        /// data.
        /// </summary>
        public void AddConnectionData(StruCntRecord record)
        {
            if(record != null)
                m_FileRecords[record.KeyWord] = record;
        }
        /// <summary>
        /// Stores the value under its key in the extra data record, creating the record if needed.
        /// </summary>
        public void AddExtraData(string key, double value)
        {
            // Reuses the record found by ExtraData so that values added earlier are kept; a new
            // record is created only when none is stored yet.
            StruCntExtraDataRec aRec = ExtraData;
            if (aRec == null)
                aRec = new StruCntExtraDataRec();
            aRec.AddExtraValue(key, value);
            m_FileRecords[aRec.KeyWord] = aRec;
        }

        /// <summary>
        /// Builds a profile with no real dimensions: the two I-shaped types get five values, all
        /// 0.0, and every other type gets an empty list.
        /// </summary>
        ObneLin.Entities.SteelProfile
        GenerateProfile(SECTION_PROFILE_TYPE type, string name)
        {
            ObneLin.Entities.SteelProfile profile = new ObneLin.Entities.SteelProfile();
            profile.Name = name;
            profile.Type = type;
            List<double> values = new List<double>();
            // The only caller in this class passes STANDARD_I, so every section built here carries
            // the five zero values.
            switch (profile.Type)
            {
                case SECTION_PROFILE_TYPE.STANDARD_I:
                case SECTION_PROFILE_TYPE.WELDED_I:
                    values.Add(0.0);
                    values.Add(0.0);
                    values.Add(0.0);
                    values.Add(0.0);
                    values.Add(0.0);
                    break;
            }
            profile.Values = values;
            return profile;
        }

        /// <summary>
        /// Turns a section name into a section entity for a design code. The name is normalised
        /// first, '*' becoming 'X' and letters upper-cased, so "w12*26" becomes "W12X26". The
        /// catalog is set from the profile adapter's out value when the adapter knows that profile,
        /// and to the literal string "null" otherwise.
        /// </summary>
        StruCntSection GenerateSectionEntity(DESIGN_CODE adapter, string name)
        {
            StruCntSection result = new StruCntSection();
            //Replacing models '*' symbol with X
            string newname = name;
            // The literal string "null", not a null reference, marks a section with no catalog
            // match.
            string existingName = "null";
            newname = newname.Replace("*", "X");
            newname = newname.ToUpper();
            // ProfileExists receives the design code's enum name as its catalog name; when it
            // returns false, its out value is replaced with the marker string.
            if (!SteelProfileAdapter.Instance.ProfileExists(adapter.ToString(), newname, out existingName))
                existingName = "null";
            
            // The profile keeps the normalised name even when no catalog match was found.
            result.Profile = GenerateProfile(SECTION_PROFILE_TYPE.STANDARD_I, newname);
            result.SectionAdapter = adapter;
            result.Catalog = existingName;
            return result;
        }

        /// <summary>
        /// Shared by the three column Add methods: creates the record for the member type and
        /// attaches a new member that carries the normalised section and the grade.
        /// </summary>
        StruCntColumnRec GenerateColumn(MEMBER_TYPE type, string section, string grade, DESIGN_CODE adapter)
        {
            StruCntColumnRec result = new StruCntColumnRec(type);
            result.Column = new StruCntMember();
            result.Column.Section = GenerateSectionEntity(adapter,section);
            result.Column.Grade = grade;
            return result;
        }

        /// <summary>
        /// Stores the main column as CONTINUOUS through the joint, with extension and end values
        /// zeroed, replacing any earlier COLUMN record; AddColumnBelow and AddColumnAbove differ
        /// only in their member type and in using TOP_END and BOTTOM_END.
        /// </summary>
        public void AddColumn(string section, string grade, DESIGN_CODE adapter)
        {
            StruCntColumnRec aRec = GenerateColumn(MEMBER_TYPE.COLUMN, section, grade, adapter);
            aRec.EndInJnt = END_TYPE.CONTINUOUS;
            aRec.ExtendType = 0;
            aRec.ExtendLen = 0.0;
            aRec.TopEnd = 0.0;
            aRec.BotEnd = 0.0;
            aRec.EndR = 0.0;
            aRec.HCol = 0.0;
            m_FileRecords[aRec.KeyWord] = aRec;
        }
        public void AddColumnBelow(string section, string grade, DESIGN_CODE adapter)
        {
            StruCntColumnRec aRec = GenerateColumn(MEMBER_TYPE.COLUMN_BELOW, section, grade, adapter);
            aRec.EndInJnt = END_TYPE.TOP_END;
            aRec.ExtendType = 0;
            aRec.ExtendLen = 0.0;
            aRec.TopEnd = 0.0;
            aRec.BotEnd = 0.0;
            aRec.EndR = 0.0;
            aRec.HCol = 0.0;
            m_FileRecords[aRec.KeyWord] = aRec;
        }
        public void AddColumnAbove(string section, string grade, DESIGN_CODE adapter)
        {
            StruCntColumnRec aRec = GenerateColumn(MEMBER_TYPE.COLUMN_ABOVE, section, grade, adapter);
            aRec.EndInJnt = END_TYPE.BOTTOM_END;
            aRec.ExtendType = 0;
            aRec.ExtendLen = 0.0;
            aRec.TopEnd = 0.0;
            aRec.BotEnd = 0.0;
            aRec.EndR = 0.0;
            aRec.HCol = 0.0;
            m_FileRecords[aRec.KeyWord] = aRec;
        }
        /// <summary>
        /// Builds a beam record for the given member type; a second call with the same type
        /// replaces the first. Unlike the column methods, it sets no end or extension values, so
        /// those keep whatever StruCntBeamRec starts with.
        /// </summary>
        public void AddBeam(MEMBER_TYPE type,
                            string section,
                            string grade,
                            DESIGN_CODE adapter,
                            double angle,
                            double yoffset)
        {
            StruCntBeamRec aRec = new StruCntBeamRec(type);
            aRec.Beam = new StruCntMember();
            aRec.Beam.Section = GenerateSectionEntity(adapter, section);
            aRec.Beam.Grade = grade;
            aRec.Angle = angle;
            aRec.Yoffset = yoffset;
            m_FileRecords[aRec.KeyWord] = aRec;
        }
        /// <summary>
        /// The primary beam always gets a y-offset of 0.0; only the left and right beams take one
        /// from the caller.
        /// </summary>
        public void AddBeamPrimary(string section,string grade,DESIGN_CODE adapter,double angle)
        {
            AddBeam(MEMBER_TYPE.BEAM_PRIMARY, section, grade, adapter, angle, 0.0);
        }
        public void AddBeamLeft(string section, string grade, DESIGN_CODE adapter, double angle, double yoffset)
        {
            AddBeam(MEMBER_TYPE.BEAM_LEFT, section, grade, adapter, angle, yoffset);
        }
        public void AddBeamRight(string section, string grade, DESIGN_CODE adapter, double angle, double yoffset)
        {
            AddBeam(MEMBER_TYPE.BEAM_RIGHT, section, grade, adapter, angle, yoffset);
        }

        #endregion

        /// <summary>
        /// Replaces the content with what the file holds. A missing file raises the not-found
        /// exception before anything is cleared, so the current records survive; once reading
        /// starts, a failure part way leaves only the records read before it.
        /// </summary>
        public void Import(string filename)
        {
            if (File.Exists(filename) == false)
                throw ExceptionSolraVel.ExceptionObneLinNotFound(filename);

            // Clearing first keeps records from an earlier import or Add call from mixing with
            // this file's records.
            m_FileRecords.Clear();
            m_IsStruCadSetupFile = false;

            IStruCntRecord currRecord = null;
            StreamReader strmRdr = null;
            try
            {
                strmRdr = new StreamReader(filename);
                string line;

                // Import header
                IStruCntRecord rec = new StruCntHeaderRec();
                // The header is read from the very start of the file, before any keyword test, so
                // the file must begin with header data; if this throws, currRecord is still null
                // and the error carries no record keyword.
                rec.Import(strmRdr);
                // Starts true and is ANDed below with each recognised record's flag, so a file
                // holding only a header stays true.
                m_IsStruCadSetupFile = true;
                bool isSetupRec = false;
                // Add throws on an existing key, but the table was cleared just above, so the
                // header always goes in.
                m_FileRecords.Add(rec.KeyWord, rec);

                // Each record's Import consumes its own lines from the same reader, so this loop
                // sees only the lines the records leave unread, such as comments, keyword lines
                // and the EOF line Export writes, which matches no keyword.
                while ((line = strmRdr.ReadLine()) != null)
                {
                    // Lines starting with '*' are comment lines and are skipped.
                    if (line.StartsWith("*"))
                        continue;
                    isSetupRec = false;
                    currRecord = null;
                    // Keywords are matched by prefix in this order, so a longer keyword must be
                    // tested before any shorter one it begins with: COLUMN_BELOW and COLUMN_ABOVE
                    // before COLUMN, GROUTHOLES before GROUT, and AU and EC3 connection data
                    // before the test that also takes bare CONNECTION_DATA as AISC. Only the
                    // connection type, column and beam tests assign isSetupRec, so, for example, a
                    // BASE_PLATE line leaves it false.
                    if (isSetupRec = line.StartsWith("CONNECTION_TYPE"))
                        currRecord = new StruCntConnectionTypeRec();
                    else if (line.StartsWith("CONNECTION_DATA_AU"))
                        currRecord = new StruCntConnectionDataAURec();
                    else if (line.StartsWith("CONNECTION_DATA_EC3"))
                        currRecord = new StruCntConnectionDataEC3Rec();
                    else if (line.StartsWith("CONNECTION_DATA_AISC") || line.StartsWith("CONNECTION_DATA"))
                        currRecord = new StruCntConnectionDataAISCRec();

                    //In members the column should be excluded from another columns, the same applies to the beams
                    else if (isSetupRec = line.StartsWith("COLUMN_BELOW"))
                        currRecord = new StruCntColumnRec(MEMBER_TYPE.COLUMN_BELOW);
                    else if (isSetupRec = line.StartsWith("COLUMN_ABOVE"))
                        currRecord = new StruCntColumnRec(MEMBER_TYPE.COLUMN_ABOVE);
                    else if (isSetupRec = line.StartsWith("COLUMN"))
                        currRecord = new StruCntColumnRec(MEMBER_TYPE.COLUMN);
                    else if (isSetupRec = line.StartsWith("BEAM_PRIMARY"))
                        currRecord = new StruCntBeamRec(MEMBER_TYPE.BEAM_PRIMARY);
                    else if (isSetupRec = line.StartsWith("BEAM_LEFT"))
                        currRecord = new StruCntBeamRec(MEMBER_TYPE.BEAM_LEFT);
                    else if (isSetupRec = line.StartsWith("BEAM_RIGHT"))
                        currRecord = new StruCntBeamRec(MEMBER_TYPE.BEAM_RIGHT);

                    else if (line.StartsWith("PLATE_COLUMN_WEB"))
                        currRecord = new StruCntPlateColumnWebRec();
                    else if (line.StartsWith("PLATE_COLUMN_FLANGE"))
                        currRecord = new StruCntPlateColumnFlangeRec();
                    else if (line.StartsWith("PLATE_BEAM_LEFT_WEB"))
                        currRecord = new StruCntPlateBeamLeftWebRec();
                    else if (line.StartsWith("PLATE_BEAM_RIGHT_WEB"))
                        currRecord = new StruCntPlateBeamRightWebRec();
                    else if (line.StartsWith("PLATE_BEAM_PRIMARY_FLANGE_UP"))
                        currRecord = new StruCntPlateBeamPrimaryFlangeUpRec();
                    else if (line.StartsWith("PLATE_BEAM_PRIMARY_FLANGE_LO"))
                        currRecord = new StruCntPlateBeamPrimaryFlangeLoRec();
                    else if (line.StartsWith("PLATE_BEAM_LEFT_FLANGE_UP"))
                        currRecord = new StruCntPlateBeamLeftFlangeUpRec();
                    else if (line.StartsWith("PLATE_BEAM_LEFT_FLANGE_LO"))
                        currRecord = new StruCntPlateBeamLeftFlangeLoRec();
                    else if (line.StartsWith("PLATE_BEAM_RIGHT_FLANGE_UP"))
                        currRecord = new StruCntPlateBeamRightFlangeUpRec();
                    else if (line.StartsWith("PLATE_BEAM_RIGHT_FLANGE_LO"))
                        currRecord = new StruCntPlateBeamRightFlangeLoRec();
                    else if (line.StartsWith("END_PLATE_BEAM_LEFT"))
                        currRecord = new StruCntEndPlateBeamLeftRec();
                    else if (line.StartsWith("END_PLATE_BEAM_RIGHT"))
                        currRecord = new StruCntEndPlateBeamRightRec();

                    else if (line.StartsWith("BOLTGRID_COLUMN_WEB_UP"))
                        currRecord = new StruCntBoltgridColWebUpRec();
                    else if (line.StartsWith("BOLTGRID_COLUMN_WEB_LO"))
                        currRecord = new StruCntBoltgridColWebLoRec();
                    else if (line.StartsWith("BOLTGRID_COLUMN_FLANGE_UP"))
                        currRecord = new StruCntBoltgridColFlangeUpRec();
                    else if (line.StartsWith("BOLTGRID_COLUMN_FLANGE_LO"))
                        currRecord = new StruCntBoltgridColFlangeLoRec();
                    else if (line.StartsWith("BOLTGRID_BEAM_LEFT_WEB"))
                        currRecord = new StruCntBoltgridBmLeftWebRec();
                    else if (line.StartsWith("BOLTGRID_BEAM_RIGHT_WEB"))
                        currRecord = new StruCntBoltgridBmRightWebRec();
                    else if (line.StartsWith("BOLTGRID_BEAM_LEFT_FLANGE_UP"))
                        currRecord = new StruCntBoltgridBmLeftFlangeUpRec();
                    else if (line.StartsWith("BOLTGRID_BEAM_LEFT_FLANGE_LO"))
                        currRecord = new StruCntBoltgridBmLeftFlangeLoRec();
                    else if (line.StartsWith("BOLTGRID_BEAM_RIGHT_FLANGE_UP"))
                        currRecord = new StruCntBoltgridBmRightFlangeUpRec();
                    else if (line.StartsWith("BOLTGRID_BEAM_RIGHT_FLANGE_LO"))
                        currRecord = new StruCntBoltgridBmRightFlangeLoRec();
                    else if (line.StartsWith("BOLTGRID_BEAM_PRIMARY_FLANGE_UP"))
                        currRecord = new StruCntBoltgridBmpPrimaryFlangeUpRec();
                    else if (line.StartsWith("BOLTGRID_BEAM_PRIMARY_FLANGE_LO"))
                        currRecord = new StruCntBoltgridBmpPrimaryFlangeLoRec();
                    else if (line.StartsWith("END_BOLTGRID_BEAM_LEFT"))
                        currRecord = new StruCntEndBoltgridBmLeftRec();
                    else if (line.StartsWith("END_BOLTGRID_BEAM_RIGHT"))
                        currRecord = new StruCntEndBoltgridBmRightRec();
                    else if (line.StartsWith("BOLTGRID_END_PLATE_LEFT"))
                        currRecord = new StruCntBoltgridEndPlateLeftRec();
                    else if (line.StartsWith("BOLTGRID_END_PLATE_RIGHT"))
                        currRecord = new StruCntBoltgridEndPlateRightRec();
                    else if (line.StartsWith("BOLTGRIDTABLE_END_PLATE_LEFT"))
                        currRecord = new StruCntBoltgridTableEndPlateLeftRec();
                    else if (line.StartsWith("BOLTGRIDTABLE_END_PLATE_RIGHT"))
                        currRecord = new StruCntBoltgridTableEndPlateRightRec();

                    else if (line.StartsWith("WELD_BEAM_LEFT_WEB"))
                        currRecord = new StruCntWeldBeamLeftWebRec();
                    else if (line.StartsWith("WELD_BEAM_LEFT_FLANGE"))
                        currRecord = new StruCntWeldBeamLeftFlangeRec();
                    else if (line.StartsWith("WELD_BEAM_LEFT_TOP_FLANGE"))
                        currRecord = new StruCntWeldBeamLeftTopFlangeRec();
                    else if (line.StartsWith("WELD_BEAM_LEFT_BOTTOM_FLANGE"))
                        currRecord = new StruCntWeldBeamLeftBottomFlangeRec();
                    else if (line.StartsWith("WELD_BEAM_RIGHT_WEB"))
                        currRecord = new StruCntWeldBeamRightWebRec();
                    else if (line.StartsWith("WELD_BEAM_RIGHT_FLANGE"))
                        currRecord = new StruCntWeldBeamRightFlangeRec();
                    else if (line.StartsWith("WELD_BEAM_RIGHT_TOP_FLANGE"))
                        currRecord = new StruCntWeldBeamRightTopFlangeRec();
                    else if (line.StartsWith("WELD_BEAM_RIGHT_BOTTOM_FLANGE"))
                        currRecord = new StruCntWeldBeamRightBottomFlangeRec();
                    else if (line.StartsWith("WELD_COLUMN_ABOVE_WEB"))
                        currRecord = new StruCntWeldColumnAboveWebRec();
                    else if (line.StartsWith("WELD_COLUMN_ABOVE_FLANGE"))
                        currRecord = new StruCntWeldColumnAboveFlangeRec();

                    else if (line.StartsWith("CUT_BEAM_LEFT"))
                        currRecord = new StruCntCutBeamLeftRec();
                    else if (line.StartsWith("CUT_BEAM_RIGHT"))
                        currRecord = new StruCntCutBeamRightRec();
                    else if (line.StartsWith("HAUNCH_LEFT"))
                        currRecord = new StruCntHaunchLeftRec();
                    else if (line.StartsWith("HAUNCH_RIGHT"))
                        currRecord = new StruCntHaunchRightRec();

                    else if (line.StartsWith("STIFF_END_PLATE_LEFT"))
                        currRecord = new StruCntStiffEndPlateLeftRec();
                    else if (line.StartsWith("STIFF_END_PLATE_RIGHT"))
                        currRecord = new StruCntStiffEndPlateRightRec();
                    else if (line.StartsWith("BASESTIFFENER_"))
                    {
                        // Base stiffener, doubler, backing, rib and generic transverse records are
                        // created with no fixed category and are stored under whatever KeyWord
                        // each reports once its Import call has run.
                        currRecord = new StruCntBaseStiffenerRec();
                    }
                    else if (line.StartsWith("STIFFENERS_GENERAL_DATA"))
                        currRecord = new StruCntStiffenersRec();
                    else if (line.StartsWith("DOUBLER_PLATE_"))
                        currRecord = new StruCntDoublerPlateRec(DOUBLER_PLATE_CATEGORY.Undefined);
                    else if (line.StartsWith("BACKING_PLATE_"))
                        currRecord = new StruCntBackingPlateRec(RIB_BACKING_PLATE_CATEGORY.Undefined);
                    else if (line.StartsWith("RIB_PLATE_"))
                        currRecord = new StruCntRibPlateRec(RIB_BACKING_PLATE_CATEGORY.Undefined);
                    else if (line.StartsWith("TRANSVERSE_STIFFENER_"))
                    {
                        // Morris and K-stiffener lines get their own record types by comparing the
                        // line with the keywords GetKeyWord gives for those categories; any other
                        // TRANSVERSE_STIFFENER_ line becomes a generic transverse record.
                        if (line.StartsWith(StruCntTransverseRec.GetKeyWord(TRANSVERSE_CATEGORY.Morris)))
                            currRecord = new StruCntMorrisRec();
                        else if (line.StartsWith(StruCntTransverseRec.GetKeyWord(TRANSVERSE_CATEGORY.KStiffener)))
                            currRecord = new StruCntTransKRec();
                        else
                            currRecord = new StruCntTransverseRec(TRANSVERSE_CATEGORY.Undefined);
                    }

                    else if (line.StartsWith("BASE_PLATE"))
                        currRecord = new StruCntBasePlateRec();
                    else if (line.StartsWith("HDBOLTGRID"))
                        currRecord = new StruCntHDBoltgridRec();
                    else if (line.StartsWith("HOOKGRID"))
                        currRecord = new StruCntHookgridRec();
                    else if (line.StartsWith("EC3_CONCRETE"))
                        currRecord = new StruCntEC3ConcreteRec();
                    else if (line.StartsWith("GROUTHOLES"))
                        currRecord = new StruCntGroutHoleRec();
                    else if (line.StartsWith("GROUT"))
                        currRecord = new StruCntGroutRec();
                    else if (line.StartsWith("HDBOLTSDATA"))
                        currRecord = new StruCntHDBoltsRec();
                    else if (line.StartsWith("CONCRETE"))
                        currRecord = new StruCntConcreteRec();
                    else if (line.StartsWith("SHEAR_STUDS"))
                        currRecord = new StruCntShearStudsRec();
                    else if (line.StartsWith("SHEAR_LUG"))
                        currRecord = new StruCntShearLugRec();
                    else if (line.StartsWith("WASHER"))
                        currRecord = new StruCntTopWasherRec();
                    else if(line.StartsWith("PLATECLR_"))
                        currRecord = new StruCntPlateClearenceRec();
                    else if (line.StartsWith("EXTRA_DATA"))
                        currRecord = new StruCntExtraDataRec();

                    // An unrecognised line is skipped without error and its flag is never applied,
                    // so it does not clear IsStruCadSetup.
                    if (currRecord == null)
                    {
                        continue;
                    }

                    // The record reads its body from the current reader position, and its KeyWord
                    // is read only afterwards, so the stored key reflects the record's state after
                    // reading.
                    currRecord.Import(strmRdr);
                    // Add throws on a second record with the same keyword, such as two COLUMN
                    // blocks; the general catch below then reports it as FILE_RD, tagged with that
                    // keyword.
                    m_FileRecords.Add(currRecord.KeyWord, currRecord);
                    // Once any non-setup record is read, the flag stays false for the rest of the
                    // file.
                    m_IsStruCadSetupFile &= isSetupRec;
                }
                strmRdr.Close();
            }
            catch (ExceptionSolraVel exce)
            {
                // Errors already raised as ExceptionSolraVel are tagged with the keyword of the
                // record being read and rethrown. Any other exception is wrapped as FILE_RD below.
                if (strmRdr != null)
                    strmRdr.Close();
                // currRecord is reset to null for each line, so a failure while a record reads its
                // body names that record, while a failure in the header names none.
                if (currRecord != null)
                    ExceptionSolraVel.SetExceptionSolraVelRecord(exce, currRecord.KeyWord);
                throw exce;
            }
            catch (System.Exception exce)
            {
                if (strmRdr != null)
                    strmRdr.Close();
                // Non-domain failures, such as I/O errors or duplicate keys, are wrapped so
                // callers only see ExceptionSolraVel, with the original exception kept as the inner
                // one.
                ExceptionSolraVel stangleExce = new ExceptionSolraVel(EXCEPTION_SOLRAVEL.FILE_RD, exce);
                if (currRecord != null)
                    ExceptionSolraVel.SetExceptionSolraVelRecord(stangleExce, currRecord.KeyWord);
                throw stangleExce;
            }
        }

        /* Save all internal data to a file */

        public void Export(string filename)
        {
            // A header record must be present: it is written first, then every other record, then
            // a closing EOF line, and any failure is tagged with the keyword of the record being
            // written.
            StreamWriter strmWrt = null;
            IStruCntRecord currRecord = null;
            try
            {
                // currRecord starts as the header so that a failure before the loop is tagged with
                // the header keyword.
                IStruCntRecord headerRecord = Header;
                currRecord = headerRecord;
                // Without a header, nothing is opened or written; the exception raised here
                // reaches the first catch with currRecord null, so no keyword is set.
                if (headerRecord == null)
                    throw new ExceptionSolraVel(EXCEPTION_SOLRAVEL.INVALID_MODEL);

                ICollection recordsKeys = m_FileRecords.Keys;

                // The writer is opened only after the header check, so a missing header leaves the
                // target file untouched by this method.
                strmWrt = StruCntReaderWriter.GetStruCntStreamWriter(filename);

                headerRecord.Export(strmWrt);

                // The other records follow in Hashtable enumeration order, which does not follow
                // insertion order, so the record order in the output can differ from the file that
                // was imported; Import finds records by keyword, not by position.
                foreach (string key in recordsKeys)
                {
                    // The header was already written above and is skipped here so that it appears
                    // only once.
                    if (key == headerRecord.KeyWord)
                        continue;
                    currRecord = m_FileRecords[key] as IStruCntRecord;
                    currRecord.Export(strmWrt);
                }
                // This closing line matches no keyword in Import, so reading a written file skips
                // it.
                strmWrt.WriteLine("EOF<--------------------");
                strmWrt.Close();
            }
            catch (ExceptionSolraVel exce)
            {
                if (strmWrt != null)
                    strmWrt.Close();
                // Tags the error with the record being written, or with the header when the
                // failure came before the loop.
                if (currRecord != null)
                    ExceptionSolraVel.SetExceptionSolraVelRecord(exce, currRecord.KeyWord);
                throw exce;
            }
            catch (System.Exception exce)
            {
                if (strmWrt != null)
                    strmWrt.Close();
                // Write failures other than ExceptionSolraVel become FILE_WR, tagged with the
                // record being written at the time.
                ExceptionSolraVel stangleExce = new ExceptionSolraVel(EXCEPTION_SOLRAVEL.FILE_WR, exce);
                if (currRecord != null)
                    ExceptionSolraVel.SetExceptionSolraVelRecord(stangleExce, currRecord.KeyWord);
                throw stangleExce;
            }
        }

        #endregion
    }
}
