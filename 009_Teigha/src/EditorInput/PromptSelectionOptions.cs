/*
 * Holds the settings for an entity-selection prompt as plain fields, outside the PromptOptions
 * hierarchy, so none of its setters has a read-only check. Keywords come from SetKeywords, which
 * runs the same PromptParser as other prompts but refuses any prompt text. Keyword and
 * unknown-input handlers are kept as multicast delegates behind explicit event accessors.
 * NormalizeMessage reuses the PromptOptions trimming so a message ends with exactly one colon and
 * space.
 */
using System;
using System.Collections.Generic;

namespace Teigha.EditorInput
{
  /// <summary>
  /// Options to pick entities
  /// </summary>
  public sealed class PromptSelectionOptions
  {
    /// <summary>
    /// All flags start false as field defaults; the constructor does not set them.
    /// </summary>
    private bool m_allowDuplicates;
    private bool m_allowSubSelections;
    private bool m_everythingInAperture;
    private bool m_forceSubSelections;
    private KeywordCollection m_keywords;
    /// <summary>
    /// Both messages start null and are stored exactly as assigned, because their setters do not
    /// apply NormalizeMessage.
    /// </summary>
    private string m_msgAdding;
    private string m_msgRemoval;
    private bool m_prepareOptionalDetails;
    private bool m_rejectObjectInNonCurrentSpace;
    private bool m_rejectObjectsOnLockedLayers;
    private bool m_rejectPaperspaceViewport;
    private bool m_singleOnly;
    private bool m_singlePickInSpace;
    /// <summary>
    /// Each field stays null until a handler is added, and Delegate.Remove returns null again once
    /// the last handler is removed.
    /// </summary>
    private SelectionTextInputEventHandler m_keywordInputEvent;
    private SelectionTextInputEventHandler m_unknownInputEvent;

    internal static string NormalizeMessage(string message)
    {
      // A null message passes through as null instead of reaching TrimEnd.
      if (message == null)
      {
        return null;
      }
      // For example, "Select objects:" and "Select objects :: " both become "Select objects: ".
      return string.Concat(PromptOptions.TrimTrailingCharacters(message), ": ");
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public PromptSelectionOptions()
    {
      // The collection starts empty, so Keywords returns a collection, not null, until SetKeywords
      // replaces it.
      m_keywords = new KeywordCollection();
    }

    /// <summary>
    /// Sets keywords
    /// </summary>
    /// <param name="keywords"></param>
    /// <param name="globalKeywords"></param>
    /// <exception cref="ArgumentException">thrown if a prompt is given</exception>
    public void SetKeywords(string keywords, string globalKeywords)
    {
      PromptParser promptParser = new PromptParser();
      promptParser.Parse(keywords, globalKeywords);
      // A non-empty parsed prompt makes the call throw before the assignment, so the current
      // keywords stay in place.
      if (promptParser.Prompt.Length > 0)
      {
        throw new ArgumentException("Cannot set a prompt in PromptSelectionOptions");
      }
      // This replaces the whole collection rather than merging, so keywords held before the call
      // are dropped.
      m_keywords = promptParser.Keywords;
    }

    /// <summary>
    /// AllowDuplicates header
    /// </summary>
    public bool AllowDuplicates
    {
      get
      {
        return m_allowDuplicates;
      }
      set
      {
        // Like every setter in this class, this stores the value as given, with no read-only check
        // and no check against the other flags.
        m_allowDuplicates = value;
      }
    }

    /// <summary>
    /// AllowSubSelections header
    /// </summary>
    public bool AllowSubSelections
    {
      get
      {
        return m_allowSubSelections;
      }
      set
      {
        m_allowSubSelections = value;
      }
    }

    /// <summary>
    /// ForceSubSelections header
    /// </summary>
    public bool ForceSubSelections
    {
      get
      {
        return m_forceSubSelections;
      }
      set
      {
        m_forceSubSelections = value;
      }
    }

    /// <summary>
    /// Keywords header
    /// </summary>
    public KeywordCollection Keywords
    {
      get
      {
        return m_keywords;
      }
    }

    /// <summary>
    /// MessageForAdding header
    /// </summary>
    public string MessageForAdding
    {
      get
      {
        return m_msgAdding;
      }
      set
      {
        m_msgAdding = value;
      }
    }

    /// <summary>
    /// MessageForRemoval header
    /// </summary>
    public string MessageForRemoval
    {
      get
      {
        return m_msgRemoval;
      }
      set
      {
        m_msgRemoval = value;
      }
    }

    /// <summary>
    /// PrepareOptionalDetails flag header
    /// </summary>
    public bool PrepareOptionalDetails
    {
      get
      {
        return m_prepareOptionalDetails;
      }
      set
      {
        m_prepareOptionalDetails = value;
      }
    }

    /// <summary>
    /// RejectObjectsFromNonCurrentSpace flag header
    /// </summary>
    public bool RejectObjectsFromNonCurrentSpace
    {
      get
      {
        return m_rejectObjectInNonCurrentSpace;
      }
      set
      {
        m_rejectObjectInNonCurrentSpace = value;
      }
    }

    /// <summary>
    /// RejectObjectsOnLockedLayers flag header
    /// </summary>
    public bool RejectObjectsOnLockedLayers
    {
      get
      {
        return m_rejectObjectsOnLockedLayers;
      }
      set
      {
        m_rejectObjectsOnLockedLayers = value;
      }
    }

    /// <summary>
    /// RejectPaperspaceViewport flag header
    /// </summary>
    public bool RejectPaperspaceViewport
    {
      get
      {
        return m_rejectPaperspaceViewport;
      }
      set
      {
        m_rejectPaperspaceViewport = value;
      }
    }

    /// <summary>
    /// SelectEverythingInAperture flag header
    /// </summary>
    public bool SelectEverythingInAperture
    {
      get
      {
        return m_everythingInAperture;
      }
      set
      {
        m_everythingInAperture = value;
      }
    }

    /// <summary>
    /// SingleOnly flag header
    /// </summary>
    public bool SingleOnly
    {
      get
      {
        return m_singleOnly;
      }
      set
      {
        m_singleOnly = value;
      }
    }

    /// <summary>
    /// SinglePickInSpace
    /// </summary>
    public bool SinglePickInSpace
    {
      get
      {
        return m_singlePickInSpace;
      }
      set
      {
        m_singlePickInSpace = value;
      }
    }

    /// <summary>
    /// KeywordInput event
    /// </summary>
    public event SelectionTextInputEventHandler KeywordInput
    {
      add
      {
        // Delegate.Combine on a null field returns the new handler alone, so the first add needs
        // no special case.
        m_keywordInputEvent = (SelectionTextInputEventHandler)Delegate.Combine(m_keywordInputEvent, value);
      }
      remove
      {
        // Removing a handler that was never added leaves the field unchanged.
        m_keywordInputEvent = (SelectionTextInputEventHandler)Delegate.Remove(m_keywordInputEvent, value);
      }
    }

    /// <summary>
    /// UnknownInput event
    /// </summary>
    public event SelectionTextInputEventHandler UnknownInput
    {
      add
      {
        // This follows the same pattern as KeywordInput but uses its own field, so the two handler
        // lists stay independent.
        m_unknownInputEvent = (SelectionTextInputEventHandler)Delegate.Combine(m_unknownInputEvent, value);
      }
      remove
      {
        m_unknownInputEvent = (SelectionTextInputEventHandler)Delegate.Remove(m_unknownInputEvent, value);
      }
    }
  }
}
