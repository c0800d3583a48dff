/*
 * Declares integer-coded enums for connection types, section types, welds, members, faces,
 * stiffeners, haunches, design codes and record status, plus the two stream interfaces for
 * records. The explicit integer values matter wherever an enum is stored as a number.
 * StruCntRibPlateRec, for example, stores its category and weld types this way, so renumbering a
 * member changes what saved files mean. SECTION_TYPE is declared outside the ObneLin namespace, so
 * it is in the global namespace.
 */
using System;

public enum SECTION_TYPE
{
    STANDARD = 0,
    WELDED = 1
}

namespace ObneLin
{
    internal enum HOOK_TYPE
    {
        HOOK = 0,
        WASHER = 1
    }

    internal enum HOOK_BOLT_TYPE
    {
        STANDARD = 0,
        NON_STANDARD = 1
    }

    /// <summary>
    /// The values are not consecutive, so this enum does not suit loops or array indexing by
    /// ordinal. Compare against the named members instead.
    /// </summary>
    public enum HOOKEC3_LAYOUT
    {
        NoLayout = 0,
        Layout4 = 22,
        Layout6a = 33,
        Layout6b = 222,
        Layout8a = 44,
        Layout8c = 323,
        Layout10c = 424,
    }

    public enum DESIGN_CODE
    {
        UNKNOWN = 0,
        AISC = 1,
        EC3 = 2,
        AU = 3,
    }

    /// <summary>
    /// SteelProfileAdapter gives every profile it builds the STANDARD_I type.
    /// </summary>
    public enum SECTION_PROFILE_TYPE
    {
        STANDARD_I = 0,
        WELDED_I = 1
    }

    internal enum STIFFENER_TYPE
    {
        Undefined = 0,
        Left = 1,
        Right = 2,
        Full = 3,
        LeftRight = 4,
        RightLeft = 5
    }

    internal enum STIFFENER_CATEGORY
    {
        Undefined = 0,
        Tension = 1,
        Compression = 2,
        Shear = 3,
    }

    /// <summary>
    /// Undefined is -1, so default(TRANSVERSE_CATEGORY) is LeftTop, not Undefined. A field left
    /// unset therefore reads as a real position.
    /// </summary>
    public enum TRANSVERSE_CATEGORY
    {
        Undefined = -1,
        LeftTop = 0,
        RightTop = 1,
        LeftBottom = 2,
        RightBottom = 3,
        BothTop = 4,
        BothBottom = 5,
        LTpToRBtm = 6,
        LBtmToRTp = 7,
        BothTopSlp = 8,
        BothBottomSlp = 9,
        LTpToRBtmSlp = 10,
        LBtmToRTpSlp = 11,
        NStiffener = 12, // N shape stiffener or dia bolt obstacle
        KStiffener = 13, // k Type stiffener
        CapPlate = 14, 
        Morris = 15
    }

    public enum TRANSVERSE_FLUSH
    {
        Default = 0,
        Left = 1,
        Right = 2
    }

    /// <summary>
    /// UNKNOWN is -1 and BOLTED is 0, so an unassigned value of this type means BOLTED.
    /// </summary>
    public enum CONDITION_FLAGS
    {
        UNKNOWN = -1,
        BOLTED = 0,
        WELDED = 1,
        BOTH_SIDES_BOLTED = 2,
        FRONT_SIDE_BOLTED = 3,
        BACK_SIDE_BOLTED = 4,
        BOTH_SIDES_WELDED = 5,
        FRONT_SIDE_WELDED = 6,
        BACK_SIDE_WELDED = 7,
        VIRTUAL = 8,
    }

    public enum WEB_SIDE_FLAG
    {
        UNDEFINED = -1,
        FRONT_SIDE = 0,
        BACK_SIDE = 1,
        BOTH_SIDES = 2,
    }

    public enum SHOP_FIELD_TYPE
    {
        UNDEFINED = 0,
        SHOP = 1,
        FIELD = 2,
        FIELD_FREE = 3,
    }

    /// <summary>
    /// Unknown is an alias of UNDEFINDED, and both are -1. Parsing either name gives -1, while
    /// ToString of -1 may give either name. A switch cannot have a case for both.
    /// </summary>
    public enum WELD_TYPE
    {
        UNDEFINDED = -1,
        GROOVE = 0,
        FILLET = 1,
        FILLET_TOP = 2,
        FILLET_BOT = 3,
        Unknown = UNDEFINDED,
    }

    public enum TRANSVERSE_DEPTH_TYPE
    {
        Full = 0,
        Partial = 1,
    }

    public enum END_TYPE
    {
        BOTTOM_END = -1,
        CONTINUOUS = 0,
        TOP_END = 1
    }

    public enum MEMBER_TYPE
    {
        UNDEFINDED = 0,
        COLUMN = 1,
        COLUMN_BELOW = 2,
        COLUMN_ABOVE = 3,
        BEAM_LEFT = 4,
        BEAM_RIGHT = 5,
        BEAM_PRIMARY = 6,
    }

    public enum RESULT_TYPE
    {
        UNDEFINED = -1,
        EMPTY = 0,
        RESULTSNG = 1,
        RESULTSOK = 2,
    }

    public enum STATUS_TYPE
    {
        UNDEFINED = -1,
        EMPTY = 0,
        GEOMETRY_ERRORS = 1,
        OK = 2,
    }

    /// <summary>
    /// No member has an explicit value, so they run from 0 to 7 in declaration order. Inserting a
    /// member shifts every later value.
    /// </summary>
    internal enum XTRA_INFO
    {
        FILE_VER,
        MACRO_DESCRIPTION,
        PROJECT_NAME,
        ENGINEER_NAME,
        PROJECT_DESCRIPTION,
        COMPANY,
        COMPANY_LOGO_PATH,
        IS_STRUCAD_FILE
    }

    /// <summary>
    /// The codes run from 0 to 15 without gaps across all the regions, so a new code has to take a
    /// number that is not already used.
    /// </summary>
    internal enum EXCEPTION_SOLRAVEL
    {
        UNKNOWN = 0,

        #region File
        FILE_NF = 1,
        FILE_VERSION = 2,
        RECORD_VERSION = 3,
        RECORD_VERSION_NS = 4,
        FILE_RD = 5,
        FILE_WR = 6,
        #endregion

        #region Section
        SECTION_NF = 7,
        #endregion

        #region Haunch
        HAUNCH_NF = 8,
        #endregion

        #region Format Int/Double
        FORMAT_RECORD = 9,
        FORMAT_DOUBLE = 10,
        FORMAT_INT = 11,
        FORMAT_LONG = 12,
        #endregion

        #region SaveAs
        EMPTY_FILE_PATH= 13,
        INVALID_FILE = 14,
        INVALID_MODEL = 15,
        #endregion
    }

    /// <summary>
    /// NOHAUNCH, the zero member, is the default value, while UNDEFINDED is -1.
    /// </summary>
    public enum HAUNCH_TYPE
    {
        UNDEFINDED = -1,
        NOHAUNCH = 0,
        FROMDB = 1,
        PLATE_T = 2,
        PLATE_GUSSET = 3,
    }

    /// <summary>
    /// UpTangent and LowTangent share the values 3 and 4 with UpToLo and LoToUp. A switch can
    /// therefore handle each value under only one of its names.
    /// </summary>
    public enum TRANS_REF_LINE
    {
        Upper = 0,
        Lower = 1,
        Middle = 2,
        UpToLo = 3,
        LoToUp = 4,
        // The two slope directions by the end the cut starts from.
        UpTangent = UpToLo,
        LowTangent = LoToUp
    }

    internal enum EXTEND_TYPE
    {
        UNDEFINDED = 0,
        EXACT = 1,
        EXACT_LEFT_BEAM = 2,
        EXACT_RIGHT_BEAM = 3,
        EXACT_LEFT_PLATES = 4,
        EXACT_RIGHT_PLATES = 5,
        EXACT_STIFFENERS = 6,
        USER_DEFINED = 7,
    }

    public enum STIFFENER_BASE_CATEGORY
    {
        Undefined = 0,
        Web = 1,
        Flange = 2,
        Transverse = 3,
    }

    public enum MEMBER_FLANGE_REDUCE_TYPES
    {
        UNKNOWN = -1,
        REDUCE_ARCH = 0,
    }

    public enum MEMBER_WEB_REDUCE_TYPES
    {
        UNKNOWN = -1,
        REDUCE_SQUARE = 0,
        REDUCE_HEMICYCLE = 1,
        REDUCE_ARCH = 2,
        REDUCE_SQUARE_WELDED = 3,
        REDUCE_HEMICYCLE_WELDED = 4,
        REDUCE_ARCH_WELDED = 5,
    }

    public enum MEMBER_END_CUT_TYPES
    {
        UNKNOWN = -1,
        CUT_PROFILE = 0,
        CUT_WEB = 1,
        CUT_PROFILE_WELDED = 2,
    }

    public enum HAUNCH_CONNECTION_TYPE
    {
        NO_HAUNCH = 0,
        FLANGE_BOLTED = 1,
        WEB_BOLTED = 2,
        FLANGE_WELDED = 3,
        WEB_WELDED = 4
    }

    public enum DOUBLER_TYPE
    {
        Undefined = 0,
        Extended = 1,
        NotExtended = 2
    }

    public enum DOUBLER_PLATE_CATEGORY
    {
        Undefined = -1,
        LeftRight = 0,
        Left = 1,
        Right = 2,
    }

    /// <summary>
    /// Undefined is -1, so default(RIB_BACKING_PLATE_CATEGORY) is Left. StruCntRibPlateRec writes
    /// these integers, so files hold -1, 0 or 1.
    /// </summary>
    public enum RIB_BACKING_PLATE_CATEGORY
    {
        Undefined = -1,
        Left = 0,
        Right = 1,
    }

    public enum CON_TYPES
    {
        UNKNOWN = 0,
        ColumnSplice = 1,
        BeamSplice = 2,
        BasePlate = 3,
        BeamToColumn = 4,
        BeamToBeam = 5,
    }

    /// <summary>
    /// Numbering starts at 1, so the default value 0 has no name in this enum.
    /// </summary>
    public enum HAUNCH_MEMB_TYPES
    {
        BEAM_PRIMARY_LEFT = 1,
        BEAM_PRIMARY_RIGHT = 2,
        BEAM_SECONDARY_LEFT = 3,
        BEAM_SECONDARY_RIGHT = 4,
        COLUMN_ABOVE = 5,
        COLUMN_BELOW = 6
    }

    public enum CON_TYPE_AU
    {
        Undefined = 0,
        EndPlateUpperColumn = 1,
        EndPlateTerminating = 2,
    }

    public enum MEMBER_FACE
    {
        UNDEFINDED = 0,
        WEB = 1,
        FLANGE_UP = 2,
        FLANGE_LO = 3,
        END = 4,
        FLANGE = 5,
        FLANGE_UP_IN = 6,
        FLANGE_LO_IN = 7,
        FLANGE_IN = 8,
    }

    /// <summary>
    /// Each design code has its own numbering of connection types. The same integer therefore means
    /// different connections in CON_TYPE_AISC, CON_TYPE_EC3 and CON_TYPE_AU.
    /// </summary>
    public enum CON_TYPE_AISC
    {
        UNKNOWN = 0,
        ColumnSplice = 1,
        FrmMoment = 2,
        FrmMomentDirect = 3,
        EndPlateMomentIntermediate = 4,
        EndPlateMomentTopEdge = 5,
        BeamSpliceBolted = 6,
        BeamSpliceWelded = 7,
        Beam2BeamEqual = 8,
        Beam2BeamEqualGroove = 9,
        Beam2BeamUnequal = 10,
        BasePlate = 11,
    }

    public enum CON_TYPE_EC3
    {
        UNKNOWN = 0,
        BeamSplice = 1,
        Beam2ColumnWeldedTopEdge = 2,
        Beam2ColumnWeldedIntermediate = 3,
        BasePlatePinned = 4,
        BasePlateFixed = 5,
        Apex = 6,
        Beam2ColumnBoltedTopEdge = 7,
        Beam2ColumnBoltedIntermediate = 8,
        ColumnSplice = 9,
    }

    public enum EC3_ANNEX_TYPE
    {
        UK = 0,
        IT = 1,
        GR = 2,
        ES = 3,
        FR = 4,
        GE = 5,
        PR = 6,
        DN = 7,
        ND = 8
    }

    internal enum GROUT_HOLES_TYPE
    {
        NOHOLES = 0,
        ONE = 1,
        TWO = 2
    }

    internal enum PLATE_CONNECTION_FLAG
    {
        UNDEFINED = -1,
        BOLTED = 0,
        WELDED = 1,
    }

    /// <summary>
    /// Both members take an already open stream, so a record reads or writes from the stream's
    /// current position.
    /// </summary>
    public interface IStruCntSerializable
    {
        void Read(System.IO.StreamReader sr);

        void Write(System.IO.StreamWriter sw);
    }

    /// <summary>
    /// KeyWord and Version are read-only strings. StruCntRibPlateRec supplies them from its
    /// category and as "1.0".
    /// </summary>
    public interface IStruCntRecord
    {
        string KeyWord { get; }
        string Version { get; }

        bool IsValid();

        void Import(System.IO.StreamReader sr);
        void Export(System.IO.StreamWriter sw);
    }
}
