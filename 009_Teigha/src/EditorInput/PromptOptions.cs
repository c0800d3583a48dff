/*
 * Stores a prompt's message, keywords and optional default value, and builds the text shown to the
 * user from them. Options built from native strings are read-only from the start, while the
 * managed constructors leave them writable. The message, keyword and default-value setters check
 * that state and throw InvalidOperationException. FormatPrompt trims the message, adds the keyword
 * display and then the default in angle brackets, and ends with a colon and a space. Derived
 * classes share these rules through DefaultValueWorker, UseDefaultValue and throwIfReadOnly.
 */
using System;
using System.Text;

namespace Teigha.EditorInput
{
  /// <summary>
  /// Prompting options
  /// </summary>
  public abstract class PromptOptions
  {
    private bool m_appendKeywords;
    private object m_defaultValue;
    private KeywordCollection m_keywords;
    private string m_message;
    private bool m_readOnly;

    /// <summary>
    /// Overloaded constructor
    /// </summary>
    /// <param name="messageAndKeywords"></param>
    /// <param name="globalKeywords"></param>
    protected internal PromptOptions(string messageAndKeywords, string globalKeywords)
    {
      m_message = null;
      m_keywords = null;
      m_readOnly = false;
      m_appendKeywords = true;
      m_defaultValue = null;
      // This must run after m_readOnly is set to false, because SetMessageAndKeywords throws on a
      // read-only instance.
      SetMessageAndKeywords(messageAndKeywords, globalKeywords);
    }

    /// <summary>
    /// Overloaded constructor
    /// </summary>
    /// <param name="message"></param>
    /// <exception cref="ArgumentException">thrown if message is null</exception>
    protected internal PromptOptions(string message)
    {
      m_message = message;
      m_keywords = null;
      m_readOnly = false;
      m_appendKeywords = true;
      m_defaultValue = null;
      // The field is assigned before the null check, but the throw still stops construction.
      if (message == null)
      {
        throw new ArgumentException();
      }
    }

    unsafe internal PromptOptions(char* promptString, char* pKeywords, object defVal)
    {
      m_message = new string(promptString);
      // Native-built options start read-only, so any later setter that checks the flag throws.
      m_readOnly = true;
      m_appendKeywords = true;
      m_defaultValue = defVal;
      m_keywords = new KeywordCollection(pKeywords);
    }

    unsafe internal PromptOptions(char* promptString, char* pKeywords)
    {
      m_message = new string(promptString);
      m_readOnly = true;
      m_appendKeywords = true;
      m_defaultValue = null;
      m_keywords = new KeywordCollection(pKeywords);
    }

    internal static string TrimTrailingCharacters(string message)
    {
      // Strips any run of trailing spaces and colons; for example, "Select: :" becomes "Select".
      return message.TrimEnd(new char[] {' ', ':'});
    }

    protected internal virtual PromptResult DoIt()
    {
      return null;
    }

    protected internal string FormatPrompt()
    {
      string pString = this.m_message.TrimEnd(new char[] { ' ', ':' });
      // The flag tells the keyword display whether a default value exists.
      string keywordString = Keywords.GetDisplayString(m_defaultValue != null);
      StringBuilder stringBuilder = new StringBuilder();
      if (m_appendKeywords && !string.IsNullOrEmpty(keywordString))
      {
        // For example, message "Pick point: " with display string "[A/B]" and default 5 gives
        // "Pick point [A/B] <5>: ".
        stringBuilder.AppendFormat("{0} {1}", pString, keywordString);
      }
      else
      {
        stringBuilder.Append(pString);
      }
      if (m_defaultValue != null)
      {
        stringBuilder.AppendFormat(" <{0}>", GetDefaultValueString());
      }
      stringBuilder.Append(": ");
      return stringBuilder.ToString();
    }

    protected internal virtual string GetDefaultValueString()
    {
      return DefaultValueWorker.ToString();
    }

    public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
    {
      if (m_readOnly)
      {
        throw new InvalidOperationException();
      }
      PromptParser promptParser = new PromptParser();
      promptParser.Parse(messageAndKeywords, globalKeywords);
      m_message = promptParser.Prompt;
      m_keywords = promptParser.Keywords;
    }
    
    public bool AppendKeywordsToMessage
    {
      get
      {
        return m_appendKeywords;
      }
      set
      {
        if (m_readOnly)
        {
          throw new InvalidOperationException();
        }
        m_appendKeywords = value;
      }
    }
    
    public bool IsReadOnly
    {
      get
      {
        return m_readOnly;
      }
    }
    
    public KeywordCollection Keywords
    {
      get
      {
        if (m_keywords == null)
        {
          // The collection is created on first read whenever none is stored yet.
          m_keywords = new KeywordCollection();
        }
        return m_keywords;
      }
    }
    
    public string Message
    {
      get
      {
        return m_message;
      }
      set
      {
        if (m_readOnly)
        {
          throw new InvalidOperationException();
        }
        m_message = value;
      }
    }
    
    private protected bool UseDefaultValue
    {
      get
      {
        return m_defaultValue != null;
      }
      set
      {
        // This setter also creates an empty keyword collection when none exists. Setting true
        // leaves the default untouched, and unlike the other setters it makes no read-only check.
        if (m_keywords == null)
        {
          m_keywords = new KeywordCollection();
        }
        if (!value)
        {
          m_defaultValue = null;
        }
      }
    }

    private protected object DefaultValueWorker
    {
      get
      {
        if (m_defaultValue == null)
        {
          // Reading when no default is stored throws, so check UseDefaultValue first.
          throw new NullReferenceException("DefaultValue is not set.");
        }
        return m_defaultValue;
      }
      set
      {
        if (m_readOnly)
        {
          throw new InvalidOperationException();
        }
        m_defaultValue = value;
      }
    }

    private protected bool HasDefaultKeyword
    {
      get
      {
        // This goes through Keywords, so it may create an empty collection as a side effect.
        return this.Keywords.Default != null;
      }
    }

    private protected void throwIfReadOnly()
    {
      if (m_readOnly)
      {
        throw new InvalidOperationException();
      }
    }
  }
}
