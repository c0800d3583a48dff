/*
 * Exposes the prompt, selection and event surface of one document's editor. Each Get* overload
 * either wraps a message in a fresh options object or takes one ready-made, then goes through
 * DoPrompt, which publishes this editor in the thread-static g_CurrentEditor while the options
 * object runs its own DoIt, and the caller casts the returned PromptResult to the subtype it
 * expects. GetSelection and Drag follow the same set, run and clear order. Most events store
 * nothing on the editor: each add, remove and raise goes through
 * EditorEventImpl.GetEventImpl(this) and the delegate fields on the object it returns.
 * PointMonitor differs, keeping its handlers in a field on this editor and calling the native ewp
 * on each removal, and a counter tracks nested requests for subentity window selection.
 */
using System;
using System.Collections;
using System.Linq;
using Teigha.Runtime;
using Teigha.Geometry;
using Teigha.DatabaseServices;
using Teigha.ApplicationServices;
using Teigha.Windows;
using Teigha.Internal;
using System.Windows.Forms;
using System.Threading;
using Teigha.BoundaryRepresentation;
using System.Runtime.InteropServices;

namespace Teigha.EditorInput
{
    public sealed partial class Editor : System.MarshalByRefObject
    {
        /// <summary>
        /// Document supplied at construction; the Document property returns it unchanged, and
        /// nothing in this class reassigns it.
        /// </summary>
        internal Document m_doc = null;
        /// <summary>
        /// One slot per thread. DoPrompt, GetSelection and Drag set it to this editor just before
        /// handing control to an options object and clear it right after, so code reached during
        /// that call on the same thread can find the active editor, while a prompt on another
        /// thread sees only its own slot. Because the field is thread-static, the null initializer
        /// only restates the default that every thread already starts with.
        /// </summary>
        [ThreadStatic]
        internal static Editor g_CurrentEditor = null;
        unsafe internal CFxUnmdgInputContextReactor* m_pInputContextReactor = null;   // reactor input context
        /// <summary>
        /// Native point-monitor pointer. The constructor sets it to null, and the PointMonitor
        /// remove accessor passes whatever it holds to ewp.
        /// </summary>
        unsafe internal CFxPointMonitor* m_pInputPointMonitor = null;
        /// <summary>
        /// Multicast delegate holding every PointMonitor handler. Unlike the other events, these
        /// handlers live on the editor itself rather than in the EditorEventImpl object.
        /// </summary>
        internal PointMonitorEventHandler m_pPointMonitor = null;
        internal System.Collections.ArrayList m_CmdQueue = null;

        /// <summary>
        /// Only code inside the assembly can create an editor, and each editor is bound to exactly
        /// one document through m_doc.
        /// </summary>
        unsafe internal Editor(Document doc )
        {
            m_doc = doc;     
            m_pInputPointMonitor = null; 
        }

        /// <summary>
        /// Core of the typed Get* calls. The options object decides how input is gathered through
        /// its DoIt, and this method only frames that call with g_CurrentEditor so the active
        /// editor is visible for its duration. The result comes back as the base PromptResult, and
        /// the typed wrappers cast it.
        /// </summary>
        public PromptResult DoPrompt(PromptOptions opt)
        {
            g_CurrentEditor = this;
            PromptResult PRes = opt.DoIt();
            g_CurrentEditor = null;

            return PRes;
        }

        /// <summary>
        /// Builds PromptAngleOptions from the message alone, leaving every other setting at its
        /// constructor default. The cast to PromptDoubleResult relies on the angle options
        /// producing that subtype; any other PromptResult subtype would raise InvalidCastException
        /// here.
        /// </summary>
        public PromptDoubleResult GetAngle(String message)
        {
            PromptAngleOptions PAO = new PromptAngleOptions(message);
            return (PromptDoubleResult)DoPrompt(PAO);
        }

        /// <summary>
        /// Lets callers configure the angle prompt fully before it runs; the options object goes
        /// straight to DoPrompt.
        /// </summary>
        public PromptDoubleResult GetAngle(PromptAngleOptions options)
        {
            return (PromptDoubleResult)DoPrompt(options);
        }

        /// <summary>
        /// Passes basePoint into the corner options alongside the message; the result is cast to
        /// PromptPointResult, the same type GetPoint returns.
        /// </summary>
        public PromptPointResult GetCorner(String message, Point3d basePoint)
        {
            PromptCornerOptions PCornerO = new PromptCornerOptions(message, basePoint);
            return (PromptPointResult)DoPrompt(PCornerO);
        }

        /// <summary>
        /// Whatever base point and settings the caller placed in the options are used exactly as
        /// given.
        /// </summary>
        public PromptPointResult GetCorner(PromptCornerOptions options)
        {
            return (PromptPointResult)DoPrompt(options);
        }

        /// <summary>
        /// Distance input also comes back as a PromptDoubleResult, the type shared with GetAngle
        /// and GetDouble, so callers read the value the same way for all three.
        /// </summary>
        public PromptDoubleResult GetDistance(String message)
        {
            PromptDistanceOptions DistO = new PromptDistanceOptions(message);
            return (PromptDoubleResult)DoPrompt(DistO);
        }

        public PromptDoubleResult GetDistance(PromptDistanceOptions options)
        {
            return (PromptDoubleResult)DoPrompt(options);
        }

        /// <summary>
        /// Any setting beyond the message needs the PromptDoubleOptions overload below, since this
        /// one leaves the constructor defaults in place.
        /// </summary>
        public PromptDoubleResult GetDouble(String message)
        {
            PromptDoubleOptions DblO = new PromptDoubleOptions(message);
            return (PromptDoubleResult)DoPrompt(DblO);
        }

        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            return (PromptDoubleResult)DoPrompt(options);
        }

        /// <summary>
        /// Entity pick built from the message alone; the result is cast to PromptEntityResult.
        /// </summary>
        public PromptEntityResult GetEntity(String message)
        {
            PromptEntityOptions EntO = new PromptEntityOptions(message);
            return (PromptEntityResult)DoPrompt(EntO);
        }

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            return (PromptEntityResult)DoPrompt(options);
        }

        /// <summary>
        /// File-open and file-save prompts share PromptFileNameResult and differ only in which
        /// options class runs DoIt.
        /// </summary>
        public PromptFileNameResult GetFileNameForOpen(String message)
        {
            PromptOpenFileOptions openFile = new PromptOpenFileOptions(message);
            return (PromptFileNameResult)DoPrompt(openFile);
        }

        /// <summary>
        /// The open and save options overloads both return PromptFileNameResult, so callers can
        /// handle either result the same way.
        /// </summary>
        public PromptFileNameResult GetFileNameForOpen(PromptOpenFileOptions options)
        {
            return (PromptFileNameResult)DoPrompt(options);
        }

        public PromptFileNameResult GetFileNameForSave(String message)
        {
            PromptSaveFileOptions saveFile = new PromptSaveFileOptions(message);
            return (PromptFileNameResult)DoPrompt(saveFile);
        }

        public PromptFileNameResult GetFileNameForSave(PromptSaveFileOptions options)
        {
            return (PromptFileNameResult)DoPrompt(options);
        }

        /// <summary>
        /// Integer prompt built from the message alone; the result is cast to PromptIntegerResult.
        /// </summary>
        public PromptIntegerResult GetInteger(String message)
        {
            PromptIntegerOptions intO = new PromptIntegerOptions(message);
            return (PromptIntegerResult)DoPrompt(intO);
        }

        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            return (PromptIntegerResult)DoPrompt(options);
        }

        /// <summary>
        /// Builds a keyword prompt in which each string serves as every name of its keyword. For
        /// example, GetKeywords("Mode", "Yes", "No") adds two keywords, the first registered as
        /// Yes, Yes, Yes with both flags true. An empty list adds no keywords and still prompts. An
        /// explicit null array throws NullReferenceException when its Length is read.
        /// </summary>
        public PromptResult GetKeywords(String message, params String[] globalKeywords)
        {
            PromptKeywordOptions keyOpts = new PromptKeywordOptions(message);
            for (int i = 0; i < globalKeywords.Length; i++)
            {
                String keyWord = globalKeywords[i];
                // The same string fills all three name slots, and the two trailing flags are
                // passed as true for every keyword added here.
                keyOpts.Keywords.Add(keyWord, keyWord, keyWord, true, true);
            }
            // Goes through the options overload so both keyword entry points end in the same
            // DoPrompt call.
            return this.GetKeywords(keyOpts);
        }

        /// <summary>
        /// Returns the untyped PromptResult, as GetString does, because no cast is applied.
        /// </summary>
        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            return DoPrompt(options);
        }
        /// <summary>
        /// Reuses the options overload rather than calling DoPrompt directly, so both string entry
        /// points behave identically once the options are built.
        /// </summary>
        public PromptResult GetString(String message)
        {
            PromptStringOptions strOpts = new PromptStringOptions(message);
            return GetString(strOpts);
        }

        public PromptResult GetString(PromptStringOptions options)
        {
            return DoPrompt(options);
        }

        /// <summary>
        /// Nested entity pick; the result is cast to PromptNestedEntityResult.
        /// </summary>
        public PromptNestedEntityResult GetNestedEntity(String message)
        {
            PromptNestedEntityOptions NestedEntityO = new PromptNestedEntityOptions(message);

            return (PromptNestedEntityResult)DoPrompt(NestedEntityO);
        }

        public PromptNestedEntityResult GetNestedEntity(PromptNestedEntityOptions options)
        {
            return (PromptNestedEntityResult)DoPrompt(options);
        }

        /// <summary>
        /// Point prompt from a message alone. It takes the same DoPrompt route and
        /// PromptPointResult cast as GetCorner.
        /// </summary>
        public PromptPointResult GetPoint(String message)
        {
            PromptPointOptions PO = new PromptPointOptions(message);
            return (PromptPointResult)DoPrompt(PO);
        }

        /// <summary>
        /// Any setting on the point options beyond the message takes effect only through this
        /// overload.
        /// </summary>
        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            return (PromptPointResult)DoPrompt(options);
        }

        /// <summary>
        /// Selection does not go through DoPrompt. The options object runs its own Select with the
        /// filter, framed by the same g_CurrentEditor set and clear. A null filter is passed to
        /// Select unchanged.
        /// </summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            g_CurrentEditor = this;
            PromptSelectionResult selResult = options.Select(filter);
            g_CurrentEditor = null;

            return selResult;
        }

        /// <summary>
        /// Shorthand that passes a null filter to the two-argument overload.
        /// </summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            return GetSelection(options, null);
        }

        public PromptSelectionResult GetSelection()
        {
            // The cast gives the null literal the type SelectionFilter. Overload resolution then
            // picks the overload that takes a filter instead of the one taking
            // PromptSelectionOptions, which a bare null would make ambiguous.
            return GetSelection((SelectionFilter)null);
        }

        /// <summary>
        /// Each Select* shorthand here forwards its geometry unchanged and adds null as the
        /// trailing filter argument of the matching overload.
        /// </summary>
        public PromptSelectionResult SelectAll()
        {
            return SelectAll(null);
        }

        public PromptSelectionResult SelectCrossingPolygon(Point3dCollection polygon)
        {
            return SelectCrossingPolygon(polygon, null);
        }

        /// <summary>
        /// The two corners are forwarded in the order given; this method does not reorder or
        /// normalise pt1 and pt2.
        /// </summary>
        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2)
        {
            return SelectCrossingWindow(pt1, pt2, null);
        }

        /// <summary>
        /// The fence collection is forwarded as is, with no check on its point count.
        /// </summary>
        public PromptSelectionResult SelectFence(Point3dCollection fence)
        {
            return SelectFence(fence, null);
        }

        /// <summary>
        /// SelectWindow and SelectCrossingWindow take the same two corners and differ only in the
        /// overload they reach.
        /// </summary>
        public PromptSelectionResult SelectWindow(Point3d pt1, Point3d pt2)
        {
            return SelectWindow(pt1, pt2, null);
        }

        /// <summary>
        /// SelectWindowPolygon and SelectCrossingPolygon likewise take the same Point3dCollection
        /// and differ only in the overload they reach.
        /// </summary>
        public PromptSelectionResult SelectWindowPolygon(Point3dCollection polygon)
        {
            return SelectWindowPolygon(polygon, null);
        }
        
        /// <summary>
        /// Converts a selection set to its object ids before delegating to the id-array overload. A
        /// null set is not an error: ids stays null, and null is forwarded, leaving its meaning to
        /// that overload.
        /// </summary>
        public void SetImpliedSelection(SelectionSet selectionSet)
        {
            ObjectId[] ids = null;
            if (selectionSet != null)
            {
                ids = selectionSet.GetObjectIds();
            }
            SetImpliedSelection(ids);
        }
        public Point3d Snap(String snapMode, Point3d input)
        {
            return input;
        }

        public EditorUserInteraction StartUserInteraction(Control modalForm)
        {
            return new EditorUserInteraction();
        }
        public int TurnForcedPickOff() 
        {
            return 0;
        }
        public int TurnForcedPickOn() 
        {
            return 0;
        }

        /// <summary>
        /// Nesting depth of TurnSubentityWindowSelectionOn calls not yet matched by an Off call. It
        /// never drops below zero, because Off refuses to decrement at zero.
        /// </summary>
        internal int m_turnSECounter = 0;

        /// <summary>
        /// Calls nest. On, On, Off leaves the counter at 1, so IsSubEntitySelectionOn still returns
        /// true until the second Off.
        /// </summary>
        public void TurnSubentityWindowSelectionOn()
        {
            ++m_turnSECounter;
        }

        /// <summary>
        /// True while at least one On call is outstanding, that is, whenever the counter is above
        /// zero.
        /// </summary>
        unsafe internal bool IsSubEntitySelectionOn() 
        { 
            return m_turnSECounter > 0; 
        }
        /// <summary>
        /// Must be paired with an earlier On. An unmatched call throws a plain System.Exception
        /// with the message eInvalidContext and leaves the counter at zero.
        /// </summary>
        public void TurnSubentityWindowSelectionOff()
        {
          if(m_turnSECounter == 0)
            throw new System.Exception("eInvalidContext");

          --m_turnSECounter;
        }

        public void UpdateTiledViewportsFromDatabase() { }
        public void UpdateTiledViewportsInDatabase() { }

        public int GetCommandVersion() { return 0; }
        public int InitCommandVersion(int nVersion) { return 0; }

        #region EvensImpl

        // subentity selection in Platform SDK not supported
        unsafe internal void OnEntitySelection(Teigha.Core.OdDbObjectId* id)
        {
           
        }
        unsafe internal void OnSubEntitySelection(Teigha.Core.OdDbFullSubentPath* entPicked,Teigha.Core.OdGePoint3d* pickPoint)
        {
            
        }

        #endregion

        /// <summary>
        /// Formats with String.Format under the calling thread's current culture, so numbers and
        /// dates follow that culture. For example, WriteMessage("{0} items", 3) passes "3 items"
        /// on. A lone, undoubled brace or a placeholder index beyond the arguments throws
        /// FormatException before anything is written, and a null message throws
        /// ArgumentNullException.
        /// </summary>
        public void WriteMessage(String message, params object[] parameter) 
        {
            WriteMessage((String.Format(System.Threading.Thread.CurrentThread.CurrentCulture, message, parameter)));
        }

        #region dragging

        /// <summary>
        /// Prompt for entity dragging.
        /// </summary>
        /// <param name="ss">SelectionSet to dragging</param>
        /// <param name="msg">message to prompt</param>
        /// <param name="cb">dragging callback</param>
        public PromptResult Drag(SelectionSet ss, String msg, DragCallback cb)
        {
            // Packs the selection set, message and callback into one PromptDragOptions and uses
            // the options overload, so both Drag entry points run the same sequence.
            PromptDragOptions dragOptions = new PromptDragOptions(ss, msg, cb);
            return Drag(dragOptions);
        }
        /// <summary>
        /// Prompt for entity dragging.
        /// </summary>
        /// <param name="dragOptions">Prompt options</param>
        public PromptResult Drag(PromptDragOptions dragOptions)
        {
            // Same frame as DoPrompt: this editor is published in g_CurrentEditor only while the
            // drag options run DoIt.
            g_CurrentEditor = this;
            PromptResult promptResult = dragOptions.DoIt();
            g_CurrentEditor = null;

            return promptResult;
        }
        #endregion

        #region Events

        public bool UseCommandLineInterface
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the document given to the constructor.
        /// </summary>
        public Document Document { get { return m_doc; } }

        public bool IsDragging
        {
            get 
            {
              return false; 
            }
        }

        public bool IsQuiescent
        {
            get
            {
                return false; 
            }
        }

        public bool IsQuiescentForTransparentCommand
        {
            get
            {
                return false; 
            }
        }

        public bool MouseHasMoved
        {
            get
            {
                return false;
            }
        }

        #region Event implementation patern
        /// <summary>
        /// Every event from here on except PointMonitor stores its handlers in the EditorEventImpl
        /// object that GetEventImpl returns for this editor. Add and remove are silently ignored
        /// when that lookup yields null, so subscribing then has no effect and throws nothing.
        /// </summary>
        public event DraggingEventHandler Dragging
        {
            add 
            {
                // The lookup is not cached. Each add and remove asks GetEventImpl afresh for this
                // editor's event object.
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_Dragging(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_Dragging(value);
            }
        }
        /// <summary>
        /// Each raise_ method fetches the same event object and invokes the stored delegate only if
        /// both the object and the delegate exist, so raising with no subscribers does nothing.
        /// Handlers run in subscription order on the raising thread, and an exception from one
        /// propagates to the caller and skips the handlers after it.
        /// </summary>
        internal void raise_Dragging(object sender,DraggingEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pDraggingEvent != null)
              impl.m_pDraggingEvent(sender, e);
        }
        /// <summary>
        /// Native entry point bound with the C calling convention. It takes a raw CFxPointMonitor
        /// pointer and is called from the PointMonitor remove accessor below.
        /// </summary>
        [DllImport("fxcoremgd_4_03_14.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern unsafe void ewp(CFxPointMonitor* p1);
        
        /// <summary>
        /// DraggingEnded follows the same forwarding pattern as Dragging, with its own add, remove
        /// and delegate field on the event object.
        /// </summary>
        public event DraggingEndedEventHandler DraggingEnded
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_DraggingEnded(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_DraggingEnded(value);
            }
        }
        internal void raise_DraggingEnded(object sender, DraggingEndedEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pDraggingEndedEvent != null)
              impl.m_pDraggingEndedEvent(sender, e);
        }
        /// <summary>
        /// EnteringQuiescentState and LeavingQuiescentState use the plain EventHandler type, so
        /// their raise methods take ordinary EventArgs.
        /// </summary>
        public event EventHandler EnteringQuiescentState
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_EnteringQuiescentState(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_EnteringQuiescentState(value);
            }
        }
        internal void raise_EnteringQuiescentState(object sender, EventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pEnteringQuiescentStateEvent != null)
              impl.m_pEnteringQuiescentStateEvent (sender, e);
        }
        public event EventHandler LeavingQuiescentState
        {
            add
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_LeavingQuiescentState(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_LeavingQuiescentState(value);
            }
        }
        internal void raise_LeavingQuiescentState(object sender, EventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pLeavingQuiescentStateEvent != null)
              impl.m_pLeavingQuiescentStateEvent (sender, e);
        }
        /// <summary>
        /// Handlers are combined into m_pPointMonitor on this editor rather than in the event
        /// object, so adding never depends on GetEventImpl succeeding.
        /// </summary>
        public unsafe event PointMonitorEventHandler PointMonitor
        {
            add 
            {
                // Delegate combination appends the handler. Adding the same handler twice makes it
                // run twice on each raise.
                m_pPointMonitor += (PointMonitorEventHandler)value;
            }
            remove
            {

                // Removes the last matching occurrence of the handler. Removing one that was never
                // added leaves the delegate unchanged.
                m_pPointMonitor -= (PointMonitorEventHandler)value;

                // Runs after every removal, whether or not the handler was present and even when
                // other handlers remain. It passes m_pInputPointMonitor as it stands, which the
                // constructor sets to null.
                EditorInput.Editor.ewp(m_pInputPointMonitor); 
    
            }
        }
        /// <summary>
        /// Invokes the combined delegate directly with no null check, so at least one PointMonitor
        /// handler must be registered before this is called.
        /// </summary>
        internal void raise_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            m_pPointMonitor(sender, e);
        }
        /// <summary>
        /// PromptedForAngle, PromptedForDistance and PromptedForDouble share
        /// PromptDoubleResultEventHandler, matching the PromptDoubleResult that GetAngle,
        /// GetDistance and GetDouble return.
        /// </summary>
        public event PromptDoubleResultEventHandler PromptedForAngle
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptedForAngle(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptedForAngle(value);
            }
        }
        internal void raise_PromptedForAngle(object sender, PromptDoubleResultEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptedForAngleEvent != null)
              impl.m_pPromptedForAngleEvent (sender, e);
        }
        /// <summary>
        /// PromptedForCorner and PromptedForPoint both carry PromptPointResultEventArgs, matching
        /// the PromptPointResult shared by GetCorner and GetPoint.
        /// </summary>
        public event PromptPointResultEventHandler PromptedForCorner
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptedForCorner(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptedForCorner(value);
            }
        }
        internal void raise_PromptedForCorner(object sender, PromptPointResultEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptedForCornerEvent != null)
              impl.m_pPromptedForCornerEvent (sender, e);
        }
        public event PromptDoubleResultEventHandler PromptedForDistance
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptedForDistance(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptedForDistance(value);
            }
        }
        internal void raise_PromptedForDistance(object sender, PromptDoubleResultEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptedForDistanceEvent != null)
              impl.m_pPromptedForDistanceEvent (sender, e);
        }
        public event PromptDoubleResultEventHandler PromptedForDouble
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptedForDouble(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptedForDouble(value);
            }
        }
        internal void raise_PromptedForDouble(object sender, PromptDoubleResultEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptedForDoubleEvent != null)
              impl.m_pPromptedForDoubleEvent (sender, e);
        }
        public event PromptEntityResultEventHandler PromptedForEntity
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptedForEntity(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptedForEntity(value);
            }
        }
        internal void raise_PromptedForEntity(object sender, PromptEntityResultEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptedForEntityEvent != null)
              impl.m_pPromptedForEntityEvent (sender, e);
        }
        public event PromptIntegerResultEventHandler PromptedForInteger
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptedForInteger(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptedForInteger(value);
            }
        }
        internal void raise_PromptedForInteger(object sender, PromptIntegerResultEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptedForIntegerEvent != null)
              impl.m_pPromptedForIntegerEvent (sender, e);
        }
        /// <summary>
        /// Keyword results reuse the string-result handler type that PromptedForString also uses,
        /// while the options-side PromptingForKeyword has its own keyword options type.
        /// </summary>
        public event PromptStringResultEventHandler PromptedForKeyword
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptedForKeyword(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptedForKeyword(value);
            }
        }
        internal void raise_PromptedForKeyword(object sender, PromptStringResultEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptedForKeywordEvent != null)
              impl.m_pPromptedForKeywordEvent (sender, e);
        }
        public event PromptNestedEntityResultEventHandler PromptedForNestedEntity
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptedForNestedEntity(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptedForNestedEntity(value);
            }
        }
        internal void raise_PromptedForNestedEntity(object sender, PromptNestedEntityResultEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptedForNestedEntityEvent != null)
              impl.m_pPromptedForNestedEntityEvent (sender, e);
        }
        public event PromptPointResultEventHandler PromptedForPoint
        {
            add 
            { 
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptedForPoint(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptedForPoint(value);
            }
        }
        internal void raise_PromptedForPoint(object sender, PromptPointResultEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptedForPointEvent != null)
              impl.m_pPromptedForPointEvent(sender, e);
        }
        /// <summary>
        /// Selection result events use PromptSelectionResultEventHandler, matching the
        /// PromptSelectionResult that the GetSelection and Select* methods in this class return.
        /// </summary>
        public event PromptSelectionResultEventHandler PromptedForSelection
        {
            add {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptedForSelection(value);
            }
            remove 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptedForSelection(value);
            }
        }
        internal void raise_PromptedForSelection(object sender, PromptSelectionResultEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptedForSelectionEvent != null)
              impl.m_pPromptedForSelectionEvent (sender, e);
        }
        public event PromptStringResultEventHandler PromptedForString
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptedForString(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptedForString(value);
            }
        }
        internal void raise_PromptedForString(object sender, PromptStringResultEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptedForStringEvent != null)
              impl.m_pPromptedForStringEvent (sender, e);
        }
        /// <summary>
        /// PromptForEntityEnding and PromptForSelectionEnding have their own argument types,
        /// separate from both the options events and the result events.
        /// </summary>
        public event PromptForEntityEndingEventHandler PromptForEntityEnding
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptForEntityEnding(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptForEntityEnding(value);
            }
        }
        internal void raise_PromptForEntityEnding(object sender, PromptForEntityEndingEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptForEntityEndingEvent != null)
              impl.m_pPromptForEntityEndingEvent (sender, e);
        }
        public event PromptForSelectionEndingEventHandler PromptForSelectionEnding
        {
            add
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptForSelectionEnding(value);
            }
            remove 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptForSelectionEnding(value);
            }
        }
        internal void raise_PromptForSelectionEnding(object sender, PromptForSelectionEndingEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptForSelectionEndingEvent != null)
              impl.m_pPromptForSelectionEndingEvent (sender, e);
        }
        /// <summary>
        /// The PromptingFor events carry options event args, whereas the PromptedFor events above
        /// carry result event args.
        /// </summary>
        public event PromptAngleOptionsEventHandler PromptingForAngle
        {
            add
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptingForAngle(value);
            }
            remove 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptingForAngle(value);
            }
        }
        internal void raise_PromptingForAngle(object sender, PromptAngleOptionsEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptingForAngleEvent != null)
              impl.m_pPromptingForAngleEvent (sender, e);
        }
        /// <summary>
        /// PromptingForCorner uses PromptPointOptionsEventHandler, the same handler type as
        /// PromptingForPoint, even though GetCorner builds PromptCornerOptions.
        /// </summary>
        public event PromptPointOptionsEventHandler PromptingForCorner
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptingForCorner(value);
            }
            remove 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptingForCorner(value);
            }
        }
        internal void raise_PromptingForCorner(object sender, PromptPointOptionsEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptingForCornerEvent != null)
              impl.m_pPromptingForCornerEvent (sender, e);
        }
        public event PromptDistanceOptionsEventHandler PromptingForDistance
        {
            add
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptingForDistance(value);
            }
            remove 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptingForDistance(value);
            }
        }
        internal void raise_PromptingForDistance(object sender, PromptDistanceOptionsEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptingForDistanceEvent != null)
              impl.m_pPromptingForDistanceEvent (sender, e);
        }
        public event PromptDoubleOptionsEventHandler PromptingForDouble
        {
            add
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptingForDouble (value);
            }
            remove 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptingForDouble(value);
            }
        }
        internal void raise_PromptingForDouble(object sender, PromptDoubleOptionsEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptingForDoubleEvent != null)
              impl.m_pPromptingForDoubleEvent (sender, e);
        }
        public event PromptEntityOptionsEventHandler PromptingForEntity
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptingForEntity(value);
            }
            remove 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptingForEntity(value);
            }
        }
        internal void raise_PromptingForEntity(object sender, PromptEntityOptionsEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptingForEntityEvent != null)
              impl.m_pPromptingForEntityEvent (sender, e);
        }
        public event PromptIntegerOptionsEventHandler PromptingForInteger
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptingForInteger(value);
            }
            remove 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptingForInteger(value);
            }
        }
        internal void raise_PromptingForInteger(object sender, PromptIntegerOptionsEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptingForIntegerEvent != null)
              impl.m_pPromptingForIntegerEvent (sender, e);
        }
        public event PromptKeywordOptionsEventHandler PromptingForKeyword
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptingForKeyword(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptingForKeyword(value);
            }
        }
        internal void raise_PromptingForKeyword(object sender, PromptKeywordOptionsEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptingForKeywordEvent != null)
              impl.m_pPromptingForKeywordEvent (sender, e);
        }
        public event PromptNestedEntityOptionsEventHandler PromptingForNestedEntity
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptingForNestedEntity(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptingForNestedEntity(value);
            }
        }
        internal void raise_PromptingForNestedEntity(object sender, PromptNestedEntityOptionsEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptingForNestedEntityEvent != null)
              impl.m_pPromptingForNestedEntityEvent (sender, e);
        }
        public event PromptPointOptionsEventHandler PromptingForPoint
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptingForPoint(value);
            }
            remove 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptingForPoint(value);
            }
        }
        internal void raise_PromptingForPoint(object sender, PromptPointOptionsEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptingForPointEvent != null)
              impl.m_pPromptingForPointEvent (sender, e);
        }
        /// <summary>
        /// PromptingForSelection carries selection options args, although GetSelection itself
        /// reaches options.Select rather than DoPrompt.
        /// </summary>
        public event PromptSelectionOptionsEventHandler PromptingForSelection
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptingForSelection(value);
            }
            remove 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptingForSelection(value);
            }
        }
        internal void raise_PromptingForSelection(object sender, PromptSelectionOptionsEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptingForSelectionEvent != null)
              impl.m_pPromptingForSelectionEvent (sender, e);
        }
        public event PromptStringOptionsEventHandler PromptingForString
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_PromptingForString(value);
            }
            remove 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_PromptingForString(value);
            }
        }
        internal void raise_PromptingForString(object sender, PromptStringOptionsEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pPromptingForStringEvent != null)
              impl.m_pPromptingForStringEvent (sender, e);
        }
        /// <summary>
        /// Rollover, SelectionAdded and SelectionRemoved are not tied to any Get* method in this
        /// class, but they follow the same forwarding pattern.
        /// </summary>
        public event RolloverEventHandler Rollover
        {
            add
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_Rollover(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_Rollover(value);
            }
        }
        internal void raise_Rollover(object sender, RolloverEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pRolloverEvent != null)
              impl.m_pRolloverEvent (sender, e);
        }
        /// <summary>
        /// SelectionAdded and SelectionRemoved each have their own handler and argument types and
        /// separate delegate fields in the event object.
        /// </summary>
        public event SelectionAddedEventHandler SelectionAdded
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_SelectionAdded(value);
            }
            remove
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_SelectionAdded(value);
            }
        }
        internal void raise_SelectionAdded(object sender, SelectionAddedEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pSelectionAddedEvent != null)
              impl.m_pSelectionAddedEvent (sender, e);
        }
        public event SelectionRemovedEventHandler SelectionRemoved
        {
            add 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.add_SelectionRemoved(value);
            }
            remove 
            {
                EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
                if (impl!=null)
                    impl.remove_SelectionRemoved(value);
            }
        }
        /// <summary>
        /// As with every raise_ method here except raise_PointMonitor, a missing event object or an
        /// empty delegate makes this call do nothing.
        /// </summary>
        internal void raise_SelectionRemoved(object sender, SelectionRemovedEventArgs e)
        {
            EditorEventImpl impl = EditorEventImpl.GetEventImpl(this as object);
            if (impl != null && impl.m_pSelectionRemovedEvent != null)
              impl.m_pSelectionRemovedEvent (sender, e);
        }
        #endregion
        #endregion
    }
}
