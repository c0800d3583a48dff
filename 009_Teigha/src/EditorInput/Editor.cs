/*
 * Serves as the prompt and selection front end for one document: each typed Get method wraps a
 * message in an options object, and DoPrompt runs it and casts the result to the expected type.
 * Around each prompt or selection run, the instance is stored in a per-thread static slot and
 * cleared again after the run returns, so code running inside the prompt can reach the active
 * editor. Events keep their handlers in private delegate fields through explicit add and remove
 * accessors, and internal raise_ methods invoke them only when at least one handler is attached.
 * Several state properties and utility methods return fixed values or do nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Teigha.Core;
using Teigha.Geometry;

namespace Teigha.EditorInput
{
  public sealed partial class Editor : MarshalByRefObject
  {
    /// <summary>
    /// Each event below keeps its handlers in one of these private fields through explicit add and
    /// remove accessors. A field is null until the first handler is added and becomes null again
    /// when the last one is removed, because Delegate.Remove returns null for an empty list; the
    /// matching raise_ method tests for exactly that null.
    /// </summary>
    private DraggingEventHandler m_pDragging;

    private DraggingEndedEventHandler m_pDraggingEnded;

    private EventHandler m_pEnteringQuiescentState;

    private EventHandler m_pLeavingQuiescentState;

    private PromptDoubleResultEventHandler m_pPromptedForAngle;

    private PromptPointResultEventHandler m_pPromptedForCorner;

    private PromptDoubleResultEventHandler m_pPromptedForDistance;

    private PromptDoubleResultEventHandler m_pPromptedForDouble;

    private PromptEntityResultEventHandler m_pPromptedForEntity;

    private PromptIntegerResultEventHandler m_pPromptedForInteger;

    private PromptStringResultEventHandler m_pPromptedForKeyword;

    private PromptNestedEntityResultEventHandler m_pPromptedForNestedEntity;

    private PromptPointResultEventHandler m_pPromptedForPoint;

    private PromptSelectionResultEventHandler m_pPromptedForSelection;

    private PromptStringResultEventHandler m_pPromptedForString;

    private PromptForEntityEndingEventHandler m_pPromptForEntityEnding;

    private PromptForSelectionEndingEventHandler m_pPromptForSelectionEnding;

    private PromptAngleOptionsEventHandler m_pPromptingForAngle;

    private PromptPointOptionsEventHandler m_pPromptingForCorner;

    private PromptDistanceOptionsEventHandler m_pPromptingForDistance;

    private PromptDoubleOptionsEventHandler m_pPromptingForDouble;

    private PromptEntityOptionsEventHandler m_pPromptingForEntity;

    private PromptIntegerOptionsEventHandler m_pPromptingForInteger;

    private PromptKeywordOptionsEventHandler m_pPromptingForKeyword;

    private PromptNestedEntityOptionsEventHandler m_pPromptingForNestedEntity;

    private PromptPointOptionsEventHandler m_pPromptingForPoint;

    private PromptSelectionOptionsEventHandler m_pPromptingForSelection;

    private PromptStringOptionsEventHandler m_pPromptingForString;

    private RolloverEventHandler m_pRollover;

    private SelectionAddedEventHandler m_pSelectionAdded;

    private SelectionRemovedEventHandler m_pSelectionRemoved;

    /// <summary>
    /// Set by the internal constructor and handed out unchanged by the Document property.
    /// </summary>
    internal Teigha.ApplicationServices.Document m_doc;

    /// <summary>
    /// ThreadStatic gives every thread its own copy of this slot, so a prompt running on one thread
    /// never sees the editor set by a prompt on another thread. The null initializer runs only on
    /// the thread that first initializes the class; every other thread starts from the default null
    /// anyway, so the starting value is the same everywhere.
    /// </summary>
    [ThreadStatic]
    internal static Editor g_CurrentEditor = null;

    public Teigha.ApplicationServices.Document Document
    {
      get
      {
        return m_doc;
      }
    }

    public bool IsDragging
    {
      // U1 marshals the bool as a single byte when the value crosses into unmanaged code. The
      // getter returns the constant false, so callers can never observe a drag in progress through
      // this property.
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        return false;
      }
    }

    public bool IsQuiescent
    {
      // Constant false: callers that wait for this to become true would wait forever, so do not
      // poll it.
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        return false;
      }
    }

    public bool IsQuiescentForTransparentCommand
    {
      // Also a constant false, independent of whether a transparent command is active.
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        return false;
      }
    }

    public bool MouseHasMoved
    {
      // Constant false; no mouse tracking feeds this value.
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        return false;
      }
    }

    public bool UseCommandLineInterface
    {
      // Constant false; code that branches on this always takes the non-command-line path.
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Internal, so editors can only be created inside this assembly; the document passed in is
    /// what the Document property later returns.
    /// </summary>
    internal Editor(Teigha.ApplicationServices.Document doc)
    {
      m_doc = doc;
    }

    /// <summary>
    /// Central runner for the typed Get methods. It publishes this editor in the thread-static
    /// slot, lets the options object perform the prompt, then clears the slot. The order matters:
    /// the slot must be set before DoIt so that code reached from inside the prompt can find the
    /// editor, and cleared after so a later prompt on the same thread does not see a stale editor.
    /// </summary>
    public PromptResult DoPrompt(PromptOptions opt)
    {
      Teigha.EditorInput.Editor.g_CurrentEditor = this;
      PromptResult promptResult = opt.DoIt();
      Teigha.EditorInput.Editor.g_CurrentEditor = null;
      return promptResult;
    }

    public PromptDoubleResult GetAngle(string message)
    {
      // The string overloads only build a default options object from the message and defer to the
      // options overload, so any extra configuration needs the options overload.
      return this.GetAngle(new PromptAngleOptions(message));
    }

    public PromptDoubleResult GetAngle(PromptAngleOptions options)
    {
      // The explicit cast throws InvalidCastException if the options object produces a result of a
      // different type; the same holds for every typed Get method that goes through DoPrompt.
      return (PromptDoubleResult) this.DoPrompt((PromptOptions) options);
    }

    public PromptPointResult GetCorner(string message, Teigha.Geometry.Point3d basePoint)
    {
      // The base point is fixed at construction of the corner options; the user's input is
      // returned as a PromptPointResult.
      return this.GetCorner(new PromptCornerOptions(message, basePoint));
    }

    public PromptPointResult GetCorner(PromptCornerOptions options)
    {
      return (PromptPointResult) this.DoPrompt((PromptOptions) options);
    }

    public PromptDoubleResult GetDistance(string message)
    {
      return this.GetDistance(new PromptDistanceOptions(message));
    }

    public PromptDoubleResult GetDistance(PromptDistanceOptions options)
    {
      return (PromptDoubleResult) this.DoPrompt((PromptOptions) options);
    }

    public PromptDoubleResult GetDouble(string message)
    {
      return this.GetDouble(new PromptDoubleOptions(message));
    }

    public PromptDoubleResult GetDouble(PromptDoubleOptions options)
    {
      return (PromptDoubleResult) this.DoPrompt((PromptOptions) options);
    }

    public PromptEntityResult GetEntity(string message)
    {
      return this.GetEntity(new PromptEntityOptions(message));
    }

    public PromptEntityResult GetEntity(PromptEntityOptions options)
    {
      return (PromptEntityResult) this.DoPrompt((PromptOptions) options);
    }

    public PromptFileNameResult GetFileNameForOpen(string message)
    {
      return this.GetFileNameForOpen(new PromptOpenFileOptions(message));
    }

    /// <summary>
    /// Calls DoIt directly instead of going through DoPrompt, so the thread-static current editor
    /// is not set while the open-file prompt runs, and no cast is needed because DoIt already
    /// returns the file-name result type.
    /// </summary>
    public PromptFileNameResult GetFileNameForOpen(PromptOpenFileOptions options)
    {
      return options.DoIt();
    }

    public PromptFileNameResult GetFileNameForSave(string message)
    {
      return this.GetFileNameForSave(new PromptSaveFileOptions(message));
    }

    /// <summary>
    /// Same direct path as the open-file variant: no current editor is published during the
    /// save-file prompt.
    /// </summary>
    public PromptFileNameResult GetFileNameForSave(PromptSaveFileOptions options)
    {
      return options.DoIt();
    }

    public PromptIntegerResult GetInteger(string message)
    {
      return this.GetInteger(new PromptIntegerOptions(message));
    }

    public PromptIntegerResult GetInteger(PromptIntegerOptions options)
    {
      return (PromptIntegerResult) this.DoPrompt((PromptOptions) options);
    }

    /// <summary>
    /// Builds keyword options from a plain list of words. For example, GetKeywords("Pick", "Yes",
    /// "No") adds two keywords whose three name arguments are all "Yes" and all "No" respectively,
    /// each with both flags set to true.
    /// </summary>
    public PromptResult GetKeywords(string message, params string[] globalKeywords)
    {
      PromptKeywordOptions promptKeywordOptions = new PromptKeywordOptions(message);
      // An empty params list adds no keywords; an explicitly passed null array makes the foreach
      // throw NullReferenceException before any prompt runs.
      foreach (string keyword in globalKeywords)
        promptKeywordOptions.Keywords.Add(keyword, keyword, keyword, true, true);
      return this.GetKeywords(promptKeywordOptions);
    }

    public PromptResult GetKeywords(PromptKeywordOptions options)
    {
      // Returns the base PromptResult without a cast, since keyword and string prompts have no
      // dedicated result type in these signatures.
      return this.DoPrompt((PromptOptions) options);
    }

    public PromptResult GetString(string message)
    {
      return this.GetString(new PromptStringOptions(message));
    }

    public PromptResult GetString(PromptStringOptions options)
    {
      return this.DoPrompt((PromptOptions) options);
    }

    public PromptPointResult GetPoint(string message)
    {
      return this.GetPoint(new PromptPointOptions(message));
    }

    public PromptPointResult GetPoint(PromptPointOptions options)
    {
      return (PromptPointResult) this.DoPrompt((PromptOptions) options);
    }

    /// <summary>
    /// Mirrors DoPrompt's bracket around the selection run: the editor is published in the
    /// thread-static slot before options.Select and cleared after it returns. The filter may be
    /// null, which the convenience overloads below rely on.
    /// </summary>
    public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
    {
      Teigha.EditorInput.Editor.g_CurrentEditor = this;
      // Selection goes through the options object's Select method rather than DoIt, which is why
      // this method does not reuse DoPrompt.
      PromptSelectionResult promptSelectionResult = options.Select(filter);
      Teigha.EditorInput.Editor.g_CurrentEditor = null;
      return promptSelectionResult;
    }

    public PromptSelectionResult GetSelection(PromptSelectionOptions options)
    {
      // Null filter means no filtering is requested.
      return this.GetSelection(options, (SelectionFilter) null);
    }

    public PromptSelectionResult GetSelection()
    {
      // Forwards to the filter-only overload with a null filter rather than to the options-taking
      // overload above.
      return this.GetSelection((SelectionFilter) null);
    }

    /// <summary>
    /// Each of these convenience selection methods forwards to its filter-taking overload with a
    /// null filter, so their behaviour is whatever that overload does without a filter.
    /// </summary>
    public PromptSelectionResult SelectAll()
    {
      return this.SelectAll((SelectionFilter) null);
    }

    public PromptSelectionResult SelectCrossingPolygon(Point3dCollection polygon)
    {
      // The polygon is passed through unchanged; its point count and order are not checked here.
      return this.SelectCrossingPolygon(polygon, (SelectionFilter) null);
    }

    public PromptSelectionResult SelectCrossingWindow(Teigha.Geometry.Point3d pt1, Teigha.Geometry.Point3d pt2)
    {
      // The two corners are passed on in the given order, with no normalization of which one is
      // the minimum.
      return this.SelectCrossingWindow(pt1, pt2, (SelectionFilter) null);
    }

    public PromptSelectionResult SelectFence(Point3dCollection fence)
    {
      return this.SelectFence(fence, (SelectionFilter) null);
    }

    public PromptSelectionResult SelectWindow(Teigha.Geometry.Point3d pt1, Teigha.Geometry.Point3d pt2)
    {
      return this.SelectWindow(pt1, pt2, (SelectionFilter) null);
    }

    public PromptSelectionResult SelectWindowPolygon(Point3dCollection polygon)
    {
      return this.SelectWindowPolygon(polygon, (SelectionFilter) null);
    }

    /// <summary>
    /// Unsupported: callers must catch NotSupportedException or avoid calling this.
    /// </summary>
    public PromptSelectionResult SelectLast()
    {
      throw new NotSupportedException();
    }

    public PromptSelectionResult SelectPrevious()
    {
      // Likewise unsupported and always throws NotSupportedException.
      throw new NotSupportedException();
    }

    public void SetImpliedSelection(SelectionSet selectionSet)
    {
      // Converts the set to its object ids and hands them to the id-based overload; a null
      // selectionSet throws NullReferenceException at the GetObjectIds call.
      this.SetImpliedSelection(selectionSet.GetObjectIds());
    }

    public Teigha.Geometry.Point3d Snap(string snapMode, Teigha.Geometry.Point3d input)
    {
      // Returns the input point unchanged whatever snapMode contains, so snapping has no effect on
      // coordinates.
      return input;
    }

    /// <summary>
    /// Empty body: calling it changes no viewport or database state.
    /// </summary>
    public void UpdateTiledViewportsFromDatabase()
    {
    }

    /// <summary>
    /// Empty body, like the method above.
    /// </summary>
    public void UpdateTiledViewportsInDatabase()
    {
    }

    public int GetCommandVersion()
    {
      // Constant zero, independent of any earlier InitCommandVersion call.
      return 0;
    }

    public int InitCommandVersion(int nVersion)
    {
      // Ignores nVersion and returns zero; no version is stored.
      return 0;
    }

    public void WriteMessage(string message, params object[] parameter)
    {
      // Formats with the current thread's culture before writing, so the output depends on that
      // culture: "{0:N1}" with 1234.5 gives "1,234.5" under en-US and "1.234,5" under de-DE.
      // Because string.Format always parses the message, a lone brace such as "{" throws
      // FormatException even when no parameters are passed; literal braces must be doubled.
      this.WriteMessage(string.Format((IFormatProvider) Thread.CurrentThread.CurrentCulture, message, parameter));
    }

    public event DraggingEventHandler Dragging
    {
      // Delegate.Combine appends value to the invocation list; adding the same handler twice makes
      // it run twice per raise, and adding null leaves the list unchanged.
      add { this.m_pDragging = (DraggingEventHandler) Delegate.Combine(this.m_pDragging, value); }
      // Delegate.Remove drops the last matching occurrence only; removing a handler that was never
      // added leaves the field as it was.
      remove { this.m_pDragging = (DraggingEventHandler) Delegate.Remove(this.m_pDragging, value); }
    }

    /// <summary>
    /// Handlers run synchronously on the raising thread, in the order they were added. An exception
    /// from one handler propagates to the caller and skips the handlers after it.
    /// </summary>
    internal void raise_Dragging(object sender, DraggingEventArgs e)
    {
      // The null check turns a raise with no subscribers into a silent no-op instead of a
      // NullReferenceException.
      if (this.m_pDragging == null)
        return;
      this.m_pDragging(sender, e);
    }

    public event DraggingEndedEventHandler DraggingEnded
    {
      add { this.m_pDraggingEnded = (DraggingEndedEventHandler) Delegate.Combine(this.m_pDraggingEnded, value); }
      remove { this.m_pDraggingEnded = (DraggingEndedEventHandler) Delegate.Remove(this.m_pDraggingEnded, value); }
    }

    internal void raise_DraggingEnded(object sender, DraggingEndedEventArgs e)
    {
      if (this.m_pDraggingEnded == null)
        return;
      this.m_pDraggingEnded(sender, e);
    }

    public event EventHandler EnteringQuiescentState
    {
      // EventHandler is the plain framework delegate, so subscribers receive an empty EventArgs
      // and get no extra data.
      add { this.m_pEnteringQuiescentState = (EventHandler) Delegate.Combine(this.m_pEnteringQuiescentState, value); }
      remove { this.m_pEnteringQuiescentState = (EventHandler) Delegate.Remove(this.m_pEnteringQuiescentState, value); }
    }

    internal void raise_EnteringQuiescentState(object sender, EventArgs e)
    {
      if (this.m_pEnteringQuiescentState == null)
        return;
      this.m_pEnteringQuiescentState(sender, e);
    }

    public event EventHandler LeavingQuiescentState
    {
      add { this.m_pLeavingQuiescentState = (EventHandler) Delegate.Combine(this.m_pLeavingQuiescentState, value); }
      remove { this.m_pLeavingQuiescentState = (EventHandler) Delegate.Remove(this.m_pLeavingQuiescentState, value); }
    }

    internal void raise_LeavingQuiescentState(object sender, EventArgs e)
    {
      if (this.m_pLeavingQuiescentState == null)
        return;
      this.m_pLeavingQuiescentState(sender, e);
    }

    public event PromptDoubleResultEventHandler PromptedForAngle
    {
      // Angle, distance and double results all share PromptDoubleResultEventHandler but are stored
      // in separate fields, so subscribing to one of these events does not deliver the others.
      add { this.m_pPromptedForAngle = (PromptDoubleResultEventHandler) Delegate.Combine(this.m_pPromptedForAngle, value); }
      remove { this.m_pPromptedForAngle = (PromptDoubleResultEventHandler) Delegate.Remove(this.m_pPromptedForAngle, value); }
    }

    internal void raise_PromptedForAngle(object sender, PromptDoubleResultEventArgs e)
    {
      if (this.m_pPromptedForAngle == null)
        return;
      this.m_pPromptedForAngle(sender, e);
    }

    public event PromptPointResultEventHandler PromptedForCorner
    {
      // Corner results use the same point-result handler type as PromptedForPoint, yet keep their
      // own field and raise method.
      add { this.m_pPromptedForCorner = (PromptPointResultEventHandler) Delegate.Combine(this.m_pPromptedForCorner, value); }
      remove { this.m_pPromptedForCorner = (PromptPointResultEventHandler) Delegate.Remove(this.m_pPromptedForCorner, value); }
    }

    internal void raise_PromptedForCorner(object sender, PromptPointResultEventArgs e)
    {
      if (this.m_pPromptedForCorner == null)
        return;
      this.m_pPromptedForCorner(sender, e);
    }

    public event PromptDoubleResultEventHandler PromptedForDistance
    {
      add { this.m_pPromptedForDistance = (PromptDoubleResultEventHandler) Delegate.Combine(this.m_pPromptedForDistance, value); }
      remove { this.m_pPromptedForDistance = (PromptDoubleResultEventHandler) Delegate.Remove(this.m_pPromptedForDistance, value); }
    }

    internal void raise_PromptedForDistance(object sender, PromptDoubleResultEventArgs e)
    {
      if (this.m_pPromptedForDistance == null)
        return;
      this.m_pPromptedForDistance(sender, e);
    }

    public event PromptDoubleResultEventHandler PromptedForDouble
    {
      add { this.m_pPromptedForDouble = (PromptDoubleResultEventHandler) Delegate.Combine(this.m_pPromptedForDouble, value); }
      remove { this.m_pPromptedForDouble = (PromptDoubleResultEventHandler) Delegate.Remove(this.m_pPromptedForDouble, value); }
    }

    internal void raise_PromptedForDouble(object sender, PromptDoubleResultEventArgs e)
    {
      if (this.m_pPromptedForDouble == null)
        return;
      this.m_pPromptedForDouble(sender, e);
    }

    public event PromptEntityResultEventHandler PromptedForEntity
    {
      add { this.m_pPromptedForEntity = (PromptEntityResultEventHandler) Delegate.Combine(this.m_pPromptedForEntity, value); }
      remove { this.m_pPromptedForEntity = (PromptEntityResultEventHandler) Delegate.Remove(this.m_pPromptedForEntity, value); }
    }

    internal void raise_PromptedForEntity(object sender, PromptEntityResultEventArgs e)
    {
      if (this.m_pPromptedForEntity == null)
        return;
      this.m_pPromptedForEntity(sender, e);
    }

    public event PromptIntegerResultEventHandler PromptedForInteger
    {
      add { this.m_pPromptedForInteger = (PromptIntegerResultEventHandler) Delegate.Combine(this.m_pPromptedForInteger, value); }
      remove { this.m_pPromptedForInteger = (PromptIntegerResultEventHandler) Delegate.Remove(this.m_pPromptedForInteger, value); }
    }

    internal void raise_PromptedForInteger(object sender, PromptIntegerResultEventArgs e)
    {
      if (this.m_pPromptedForInteger == null)
        return;
      this.m_pPromptedForInteger(sender, e);
    }

    public event PromptStringResultEventHandler PromptedForKeyword
    {
      // Keyword results are delivered with the string-result handler type, the same one
      // PromptedForString uses.
      add { this.m_pPromptedForKeyword = (PromptStringResultEventHandler) Delegate.Combine(this.m_pPromptedForKeyword, value); }
      remove { this.m_pPromptedForKeyword = (PromptStringResultEventHandler) Delegate.Remove(this.m_pPromptedForKeyword, value); }
    }

    internal void raise_PromptedForKeyword(object sender, PromptStringResultEventArgs e)
    {
      if (this.m_pPromptedForKeyword == null)
        return;
      this.m_pPromptedForKeyword(sender, e);
    }

    public event PromptNestedEntityResultEventHandler PromptedForNestedEntity
    {
      add { this.m_pPromptedForNestedEntity = (PromptNestedEntityResultEventHandler) Delegate.Combine(this.m_pPromptedForNestedEntity, value); }
      remove { this.m_pPromptedForNestedEntity = (PromptNestedEntityResultEventHandler) Delegate.Remove(this.m_pPromptedForNestedEntity, value); }
    }

    internal void raise_PromptedForNestedEntity(object sender, PromptNestedEntityResultEventArgs e)
    {
      if (this.m_pPromptedForNestedEntity == null)
        return;
      this.m_pPromptedForNestedEntity(sender, e);
    }

    public event PromptPointResultEventHandler PromptedForPoint
    {
      add { this.m_pPromptedForPoint = (PromptPointResultEventHandler) Delegate.Combine(this.m_pPromptedForPoint, value); }
      remove { this.m_pPromptedForPoint = (PromptPointResultEventHandler) Delegate.Remove(this.m_pPromptedForPoint, value); }
    }

    internal void raise_PromptedForPoint(object sender, PromptPointResultEventArgs e)
    {
      if (this.m_pPromptedForPoint == null)
        return;
      this.m_pPromptedForPoint(sender, e);
    }

    public event PromptSelectionResultEventHandler PromptedForSelection
    {
      add { this.m_pPromptedForSelection = (PromptSelectionResultEventHandler) Delegate.Combine(this.m_pPromptedForSelection, value); }
      remove { this.m_pPromptedForSelection = (PromptSelectionResultEventHandler) Delegate.Remove(this.m_pPromptedForSelection, value); }
    }

    internal void raise_PromptedForSelection(object sender, PromptSelectionResultEventArgs e)
    {
      if (this.m_pPromptedForSelection == null)
        return;
      this.m_pPromptedForSelection(sender, e);
    }

    public event PromptStringResultEventHandler PromptedForString
    {
      add { this.m_pPromptedForString = (PromptStringResultEventHandler) Delegate.Combine(this.m_pPromptedForString, value); }
      remove { this.m_pPromptedForString = (PromptStringResultEventHandler) Delegate.Remove(this.m_pPromptedForString, value); }
    }

    internal void raise_PromptedForString(object sender, PromptStringResultEventArgs e)
    {
      if (this.m_pPromptedForString == null)
        return;
      this.m_pPromptedForString(sender, e);
    }

    public event PromptForEntityEndingEventHandler PromptForEntityEnding
    {
      // Entity and selection ending events have their own handler and argument types, distinct
      // from the Prompted and Prompting families.
      add { this.m_pPromptForEntityEnding = (PromptForEntityEndingEventHandler) Delegate.Combine(this.m_pPromptForEntityEnding, value); }
      remove { this.m_pPromptForEntityEnding = (PromptForEntityEndingEventHandler) Delegate.Remove(this.m_pPromptForEntityEnding, value); }
    }

    internal void raise_PromptForEntityEnding(object sender, PromptForEntityEndingEventArgs e)
    {
      if (this.m_pPromptForEntityEnding == null)
        return;
      this.m_pPromptForEntityEnding(sender, e);
    }

    public event PromptForSelectionEndingEventHandler PromptForSelectionEnding
    {
      add { this.m_pPromptForSelectionEnding = (PromptForSelectionEndingEventHandler) Delegate.Combine(this.m_pPromptForSelectionEnding, value); }
      remove { this.m_pPromptForSelectionEnding = (PromptForSelectionEndingEventHandler) Delegate.Remove(this.m_pPromptForSelectionEnding, value); }
    }

    internal void raise_PromptForSelectionEnding(object sender, PromptForSelectionEndingEventArgs e)
    {
      if (this.m_pPromptForSelectionEnding == null)
        return;
      this.m_pPromptForSelectionEnding(sender, e);
    }

    public event PromptAngleOptionsEventHandler PromptingForAngle
    {
      // The Prompting events carry option arguments, whereas the Prompted events carry result
      // arguments; each kind of prompt has one field of each family.
      add { this.m_pPromptingForAngle = (PromptAngleOptionsEventHandler) Delegate.Combine(this.m_pPromptingForAngle, value); }
      remove { this.m_pPromptingForAngle = (PromptAngleOptionsEventHandler) Delegate.Remove(this.m_pPromptingForAngle, value); }
    }

    internal void raise_PromptingForAngle(object sender, PromptAngleOptionsEventArgs e)
    {
      if (this.m_pPromptingForAngle == null)
        return;
      this.m_pPromptingForAngle(sender, e);
    }

    public event PromptPointOptionsEventHandler PromptingForCorner
    {
      // Shares the point-options handler type with PromptingForPoint but has its own backing
      // field.
      add { this.m_pPromptingForCorner = (PromptPointOptionsEventHandler) Delegate.Combine(this.m_pPromptingForCorner, value); }
      remove { this.m_pPromptingForCorner = (PromptPointOptionsEventHandler) Delegate.Remove(this.m_pPromptingForCorner, value); }
    }

    internal void raise_PromptingForCorner(object sender, PromptPointOptionsEventArgs e)
    {
      if (this.m_pPromptingForCorner == null)
        return;
      this.m_pPromptingForCorner(sender, e);
    }

    public event PromptDistanceOptionsEventHandler PromptingForDistance
    {
      add { this.m_pPromptingForDistance = (PromptDistanceOptionsEventHandler) Delegate.Combine(this.m_pPromptingForDistance, value); }
      remove { this.m_pPromptingForDistance = (PromptDistanceOptionsEventHandler) Delegate.Remove(this.m_pPromptingForDistance, value); }
    }

    internal void raise_PromptingForDistance(object sender, PromptDistanceOptionsEventArgs e)
    {
      if (this.m_pPromptingForDistance == null)
        return;
      this.m_pPromptingForDistance(sender, e);
    }

    public event PromptDoubleOptionsEventHandler PromptingForDouble
    {
      add { this.m_pPromptingForDouble = (PromptDoubleOptionsEventHandler) Delegate.Combine(this.m_pPromptingForDouble, value); }
      remove { this.m_pPromptingForDouble = (PromptDoubleOptionsEventHandler) Delegate.Remove(this.m_pPromptingForDouble, value); }
    }

    internal void raise_PromptingForDouble(object sender, PromptDoubleOptionsEventArgs e)
    {
      if (this.m_pPromptingForDouble == null)
        return;
      this.m_pPromptingForDouble(sender, e);
    }

    public event PromptEntityOptionsEventHandler PromptingForEntity
    {
      add { this.m_pPromptingForEntity = (PromptEntityOptionsEventHandler) Delegate.Combine(this.m_pPromptingForEntity, value); }
      remove { this.m_pPromptingForEntity = (PromptEntityOptionsEventHandler) Delegate.Remove(this.m_pPromptingForEntity, value); }
    }

    internal void raise_PromptingForEntity(object sender, PromptEntityOptionsEventArgs e)
    {
      if (this.m_pPromptingForEntity == null)
        return;
      this.m_pPromptingForEntity(sender, e);
    }

    public event PromptIntegerOptionsEventHandler PromptingForInteger
    {
      add { this.m_pPromptingForInteger = (PromptIntegerOptionsEventHandler) Delegate.Combine(this.m_pPromptingForInteger, value); }
      remove { this.m_pPromptingForInteger = (PromptIntegerOptionsEventHandler) Delegate.Remove(this.m_pPromptingForInteger, value); }
    }

    internal void raise_PromptingForInteger(object sender, PromptIntegerOptionsEventArgs e)
    {
      if (this.m_pPromptingForInteger == null)
        return;
      this.m_pPromptingForInteger(sender, e);
    }

    public event PromptKeywordOptionsEventHandler PromptingForKeyword
    {
      add { this.m_pPromptingForKeyword = (PromptKeywordOptionsEventHandler) Delegate.Combine(this.m_pPromptingForKeyword, value); }
      remove { this.m_pPromptingForKeyword = (PromptKeywordOptionsEventHandler) Delegate.Remove(this.m_pPromptingForKeyword, value); }
    }

    internal void raise_PromptingForKeyword(object sender, PromptKeywordOptionsEventArgs e)
    {
      if (this.m_pPromptingForKeyword == null)
        return;
      this.m_pPromptingForKeyword(sender, e);
    }

    public event PromptNestedEntityOptionsEventHandler PromptingForNestedEntity
    {
      add { this.m_pPromptingForNestedEntity = (PromptNestedEntityOptionsEventHandler) Delegate.Combine(this.m_pPromptingForNestedEntity, value); }
      remove { this.m_pPromptingForNestedEntity = (PromptNestedEntityOptionsEventHandler) Delegate.Remove(this.m_pPromptingForNestedEntity, value); }
    }

    internal void raise_PromptingForNestedEntity(object sender, PromptNestedEntityOptionsEventArgs e)
    {
      if (this.m_pPromptingForNestedEntity == null)
        return;
      this.m_pPromptingForNestedEntity(sender, e);
    }

    public event PromptPointOptionsEventHandler PromptingForPoint
    {
      add { this.m_pPromptingForPoint = (PromptPointOptionsEventHandler) Delegate.Combine(this.m_pPromptingForPoint, value); }
      remove { this.m_pPromptingForPoint = (PromptPointOptionsEventHandler) Delegate.Remove(this.m_pPromptingForPoint, value); }
    }

    internal void raise_PromptingForPoint(object sender, PromptPointOptionsEventArgs e)
    {
      if (this.m_pPromptingForPoint == null)
        return;
      this.m_pPromptingForPoint(sender, e);
    }

    public event PromptSelectionOptionsEventHandler PromptingForSelection
    {
      add { this.m_pPromptingForSelection = (PromptSelectionOptionsEventHandler) Delegate.Combine(this.m_pPromptingForSelection, value); }
      remove { this.m_pPromptingForSelection = (PromptSelectionOptionsEventHandler) Delegate.Remove(this.m_pPromptingForSelection, value); }
    }

    internal void raise_PromptingForSelection(object sender, PromptSelectionOptionsEventArgs e)
    {
      if (this.m_pPromptingForSelection == null)
        return;
      this.m_pPromptingForSelection(sender, e);
    }

    public event PromptStringOptionsEventHandler PromptingForString
    {
      add { this.m_pPromptingForString = (PromptStringOptionsEventHandler) Delegate.Combine(this.m_pPromptingForString, value); }
      remove { this.m_pPromptingForString = (PromptStringOptionsEventHandler) Delegate.Remove(this.m_pPromptingForString, value); }
    }

    internal void raise_PromptingForString(object sender, PromptStringOptionsEventArgs e)
    {
      if (this.m_pPromptingForString == null)
        return;
      this.m_pPromptingForString(sender, e);
    }

    public event RolloverEventHandler Rollover
    {
      add { this.m_pRollover = (RolloverEventHandler) Delegate.Combine(this.m_pRollover, value); }
      remove { this.m_pRollover = (RolloverEventHandler) Delegate.Remove(this.m_pRollover, value); }
    }

    internal void raise_Rollover(object sender, RolloverEventArgs e)
    {
      // Same null guard as the other raise methods: with no Rollover subscribers nothing happens.
      if (this.m_pRollover == null)
        return;
      this.m_pRollover(sender, e);
    }

    public event SelectionAddedEventHandler SelectionAdded
    {
      // Added and removed handlers of the two selection-change events are tracked independently;
      // unsubscribing from one leaves the other intact.
      add { this.m_pSelectionAdded = (SelectionAddedEventHandler) Delegate.Combine(this.m_pSelectionAdded, value); }
      remove { this.m_pSelectionAdded = (SelectionAddedEventHandler) Delegate.Remove(this.m_pSelectionAdded, value); }
    }

    internal void raise_SelectionAdded(object sender, SelectionAddedEventArgs e)
    {
      if (this.m_pSelectionAdded == null)
        return;
      this.m_pSelectionAdded(sender, e);
    }

    public event SelectionRemovedEventHandler SelectionRemoved
    {
      add { this.m_pSelectionRemoved = (SelectionRemovedEventHandler) Delegate.Combine(this.m_pSelectionRemoved, value); }
      remove { this.m_pSelectionRemoved = (SelectionRemovedEventHandler) Delegate.Remove(this.m_pSelectionRemoved, value); }
    }

    internal void raise_SelectionRemoved(object sender, SelectionRemovedEventArgs e)
    {
      // Last of the raise methods; like the others, it passes sender and e to the handlers
      // unchanged.
      if (this.m_pSelectionRemoved == null)
        return;
      this.m_pSelectionRemoved(sender, e);
    }
  }
}
