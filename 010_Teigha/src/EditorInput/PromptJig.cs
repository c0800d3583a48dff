/*
 * Option classes that configure jig prompts. A common base carries input-control flags and a
 * cursor, a geometry layer adds an optional base point, and point, angle, distance and string
 * variants add their own default values. When a JigPrompts options-taking Acquire overload runs,
 * it stores the options and sets their m_prompts back-link, so the two objects refer to each other
 * for that prompt. InitGetFlags turns the UserInputControls bits into an integer flag word.
 */
using Teigha.Geometry;
using Teigha.Runtime;
using Teigha.DatabaseServices;
using System.Runtime.InteropServices;
namespace Teigha.EditorInput
{
    using Teigha.EditorServices;

    public abstract class JigPromptOptions : PromptOptions
    {
        /// <summary>
        /// Holds the last value computed by InitGetFlags; each call recomputes it from scratch.
        /// </summary>
        internal int m_InitGetFlags;
        /// <summary>
        /// Set by JigPrompts when these options are passed to an Acquire overload, or through
        /// SetPrompts.
        /// </summary>
        internal JigPrompts m_prompts;
        internal UserInputControls m_UserInputControls;
        internal CursorType m_Cursor;

        protected JigPromptOptions(string messageAndKeywords, string globalKeywords)
            : base(messageAndKeywords, globalKeywords)
        {
        }

        protected JigPromptOptions(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Passes null for both the message and the keyword strings.
        /// </summary>
        protected JigPromptOptions()
            : base((string) null, (string) null)
        {
        }

        public UserInputControls UserInputControls
        {
            get
            {
                return m_UserInputControls;
            }
            set
            {
                m_UserInputControls = value;
            }
        }

        public CursorType Cursor
        {
            get
            {
                return m_Cursor;
            }
            set
            {
                m_Cursor = value;
            }
        }

        protected void CommonInit()
        {
        }

        protected void CalculateResult(DragStatus status, PromptResult result)
        {
        }

        /// <summary>
        /// Example: controls of 0 give 1, NoZeroResponseAccepted alone gives 1|2 = 3, and
        /// NullResponseAccepted with Accept3dCoordinates gives 16.
        /// </summary>
        internal int InitGetFlags()
        {
            // Resetting first keeps bits from an earlier call or an earlier UserInputControls
            // value from leaking into the result.
            m_InitGetFlags = 0;
            UserInputControls controls = m_UserInputControls;
            // This test is inverted: bit 1 is set when NullResponseAccepted is absent.
            if( (controls & UserInputControls.NullResponseAccepted) == 0 )
                m_InitGetFlags = 1;
            if( (controls & UserInputControls.NoNegativeResponseAccepted) != 0 )
                m_InitGetFlags |= 4;
            if( (controls & UserInputControls.Accept3dCoordinates) != 0 )
                m_InitGetFlags |= 16;
            if( (controls & UserInputControls.AcceptOtherInputString) != 0 )
                m_InitGetFlags |= 128;
            if( (controls & UserInputControls.GovernedByUCSDetect) != 0 )
                m_InitGetFlags |= 512;
            if( (controls & UserInputControls.NoDwgLimitsChecking) != 0 )
                m_InitGetFlags |= 8;
            if( (controls & UserInputControls.NoZDirectionOrtho) != 0 )
                m_InitGetFlags |= 1024;
            if( (controls & UserInputControls.NoZeroResponseAccepted) != 0 )
                m_InitGetFlags |= 2;
            return m_InitGetFlags;
        }

        internal void SetPrompts(JigPrompts prompts)
        {
            m_prompts = prompts;
        }
    }

    public abstract partial class JigPromptGeometryOptions : JigPromptOptions
    {
        /// <summary>
        /// JigPrompts reads BasePoint only when this flag is true.
        /// </summary>
        private bool m_bUseBasePoint;
        private Point3d m_BasePoint;

        public bool UseBasePoint
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_bUseBasePoint;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_bUseBasePoint = value;
            }
        }

        public Point3d BasePoint
        {
            get
            {
                return m_BasePoint;
            }
            set
            {
                m_BasePoint = value;
            }
        }
    }

    public sealed partial class JigPromptPointOptions : JigPromptGeometryOptions
    {
        /// <summary>
        /// Unlike the angle and distance options, the point DefaultValue has no flag recording that
        /// it was set.
        /// </summary>
        internal Point3d m_DefaultValue;

        public Point3d DefaultValue
        {
            get
            {
                return m_DefaultValue;
            }
            set
            {
                m_DefaultValue = value;
            }
        }
    }

    public sealed partial class JigPromptAngleOptions : JigPromptGeometryOptions
    {
        internal double m_defaultValue;
        /// <summary>
        /// Becomes true on the first DefaultValue set and is reset to false only by the
        /// constructors.
        /// </summary>
        internal bool m_bUseDefault;

        public JigPromptAngleOptions()
        {
            m_bUseDefault = false;
            m_defaultValue = 0;
        }

        public JigPromptAngleOptions(string message)
            : base(message)
        {
            m_bUseDefault = false;
            m_defaultValue = 0;
        }

        public JigPromptAngleOptions(string messageAndKeywords, string globalKeywords)
            : base(messageAndKeywords, globalKeywords)
        {
            m_bUseDefault = false;
            m_defaultValue = 0;
        }

        public double DefaultValue
        {
            get
            {
                return m_defaultValue;
            }
            set
            {
                // Assigning any value, including 0, marks the default as in use.
                m_bUseDefault = true;
                m_defaultValue = value;
            }
        }

        /// <summary>
        /// The text comes from m_defaultValue, which DefaultValue sets.
        /// </summary>
        protected internal sealed override string GetDefaultValueString()
        {
            // double.ToString() uses the current culture, so 1.5 becomes "1,5" under a
            // comma-decimal culture.
            return m_defaultValue.ToString();
        }
    }

    public sealed partial class JigPromptDistanceOptions : JigPromptGeometryOptions
    {
        internal double m_defaultValue;
        internal bool m_bUseDefault;

        public JigPromptDistanceOptions()
        {
            m_bUseDefault = false;
            m_defaultValue = 0;
        }

        public JigPromptDistanceOptions(string message)
            : base(message)
        {
            m_bUseDefault = false;
            m_defaultValue = 0;
        }

        public JigPromptDistanceOptions(string messageAndKeywords, string globalKeywords)
            : base(messageAndKeywords, globalKeywords)
        {
            m_bUseDefault = false;
            m_defaultValue = 0;
        }

        public double DefaultValue
        {
            get
            {
                return m_defaultValue;
            }
            set
            {
                // Assigning any value, including 0, marks the default as in use.
                m_bUseDefault = true;
                m_defaultValue = value;
            }
        }

        protected internal sealed override string GetDefaultValueString()
        {
            // The flag is not checked, so with no default set this returns "0"; the text follows
            // the current culture.
            return m_defaultValue.ToString();
        }
    }

    public sealed class JigPromptStringOptions : JigPromptOptions
    {
        internal string m_defaultValue;
        internal bool m_bUseDefault;

        public JigPromptStringOptions()
        {
            m_defaultValue = null;
            m_bUseDefault = false;
        }

        public JigPromptStringOptions(string message)
            : base(message)
        {
            m_defaultValue = null;
            m_bUseDefault = false;
        }

        public JigPromptStringOptions(string messageAndKeywords, string globalKeywords)
            : base(messageAndKeywords, globalKeywords)
        {
            m_defaultValue = null;
            m_bUseDefault = false;
        }

        public string DefaultValue
        {
            get
            {
                return m_defaultValue;
            }
            set
            {
                // Unlike the angle and distance options, setting this does not set m_bUseDefault.
                m_defaultValue = value;
            }
        }
    }
}
