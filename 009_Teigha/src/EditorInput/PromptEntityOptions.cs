using System;
using System.Collections;
using Teigha.Runtime;

namespace Teigha.EditorInput
{
  /// <summary>
  /// The class providing options for users input while entity selection
  /// </summary>
  public sealed class PromptEntityOptions : PromptEditorOptions
  {
    private ArrayList m_allowedClasses;
    private bool m_allowObjectOnLockedLayer;
    private string m_rejectMessage;

    /// <summary>
    /// Overloaded constructor
    /// </summary>
    /// <param name="messageAndKeywords"></param>
    /// <param name="globalKeywords"></param>
    public PromptEntityOptions(string messageAndKeywords, string globalKeywords)
      : base(messageAndKeywords, globalKeywords)
    {
      m_allowObjectOnLockedLayer = false;
    }
    /// <summary>
    /// Overloaded constructor
    /// </summary>
    /// <param name="message"></param>
    public PromptEntityOptions(string message)
      : base(message)
    {
      m_allowObjectOnLockedLayer = false;
    }

    unsafe internal PromptEntityOptions(
      char* promptString,
      int initGetFlags,
      char* pKeywords,
      bool allowObjectOnLockedLayer)
      : base(promptString, initGetFlags, pKeywords)
    {
      m_allowObjectOnLockedLayer = allowObjectOnLockedLayer;
    }

    /// <summary>
    /// Add allowed class to get entity from
    /// </summary>
    /// <param name="type"></param>
    /// <param name="exactMatch"></param>
    public void AddAllowedClass(Type type, bool exactMatch)
    {
      throwIfReadOnly();
      // A reject message has to be set before any class filter can be added.
      if (m_rejectMessage == null)
      {
        throw new InvalidOperationException("Use SetRejectMessage first.");
      }
      {
        RXClass rxClass = RXObject.GetClass(type);
        // A type with no matching class is ignored without any error.
        if (rxClass != null)
        {
          if (m_allowedClasses == null)
          {
            m_allowedClasses = new ArrayList();
          }
          // When an entry for the same class is already present, its ExactMatch is updated, and a
          // further entry for that class is still appended below.
          foreach (AllowedClass allowedClass in m_allowedClasses)
          {
            IntPtr unmanagedObject = rxClass.UnmanagedObject;
            // Classes are matched by the identity of their native object, not by managed
            // reference.
            if (allowedClass.ClassToMatch.UnmanagedObject == unmanagedObject)
            {
              allowedClass.ExactMatch = exactMatch;
            }
          }
          m_allowedClasses.Add(new AllowedClass(rxClass, exactMatch));
        }
      }
    }

    /// <summary>
    /// Remove allowed class to not get entity from
    /// </summary>
    /// <param name="type"></param>
    public void RemoveAllowedClass(Type type)
    {
      throwIfReadOnly();
      if (m_allowedClasses != null)
      {
        RXObject rxClass = RXObject.GetClass(type);
        if (rxClass != null)
        {
          for (int i = 0; i < m_allowedClasses.Count; i++)
          {
            IntPtr unmanagedObject = rxClass.UnmanagedObject;
            if (((AllowedClass)m_allowedClasses[i]).ClassToMatch.UnmanagedObject == unmanagedObject)
            {
              m_allowedClasses.RemoveAt(i);
              // Steps the index back after a removal, so the element moved into slot i is also
              // checked.
              i--;
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Set message about object rejected
    /// </summary>
    /// <param name="message"></param>
    public void SetRejectMessage(string message)
    {
      throwIfReadOnly();
      // Null is accepted here, but a null message makes a later AddAllowedClass throw.
      m_rejectMessage = message;
    }
    
    /// <summary>
    /// AllowNone header
    /// </summary>
    public bool AllowNone
    {
      get
      {
        return base.AllowNone;
      }
      set
      {
        base.AllowNone = value;
      }
    }
    
    /// <summary>
    /// AllowObjectOnLockedLayer header
    /// </summary>
    public bool AllowObjectOnLockedLayer
    {
      get
      {
        return m_allowObjectOnLockedLayer;
      }
      set
      {
        throwIfReadOnly();
        m_allowObjectOnLockedLayer = value;
      }
    }
  }
}
