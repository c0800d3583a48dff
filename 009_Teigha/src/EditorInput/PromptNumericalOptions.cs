/*
 * Base class for numeric prompts. It re-exposes the flag properties of PromptEditorOptions and
 * makes UseDefaultValue public. Its constructors are private protected, so only derived classes in
 * the same assembly can create it.
 */
namespace Teigha.EditorInput
{
  /// <summary>
  /// Numerical options base class
  /// </summary>
  public class PromptNumericalOptions : PromptEditorOptions
  {
    private protected unsafe PromptNumericalOptions(char* promptString, int initGetFlags, char* pKeywords, object defVal)
      : base(promptString, initGetFlags, pKeywords, defVal)
    {
    }

    private protected unsafe PromptNumericalOptions(char* promptString, int initGetFlags, char* pKeywords)
      : base(promptString, initGetFlags, pKeywords)
    {
    }

    private protected PromptNumericalOptions(string messageAndKeywords, string globalKeywords)
      : base(messageAndKeywords, globalKeywords)
    {
    }

    private protected PromptNumericalOptions(string message)
      : base(message)
    {
    }

    /// <summary>
    /// These properties forward straight to the base class, so the bit layout and the read-only
    /// checks defined there apply unchanged.
    /// </summary>
    public bool AllowArbitraryInput
    {
      get
      {
        return base.AllowArbitraryInput;
      }
      set
      {
        base.AllowArbitraryInput = value;
      }
    }
    
    public bool AllowNegative
    {
      get
      {
        return base.AllowNegative;
      }
      set
      {
        base.AllowNegative = value;
      }
    }
    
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
    
    public bool AllowZero
    {
      get
      {
        return base.AllowZero;
      }
      set
      {
        base.AllowZero = value;
      }
    }
    
    /// <summary>
    /// Reads true only while a default value is stored. Setting false discards that value; setting
    /// true stores nothing and only makes sure a keyword collection exists.
    /// </summary>
    public bool UseDefaultValue
    {
      get
      {
        return base.UseDefaultValue;
      }
      set
      {
        base.UseDefaultValue = value;
      }
    }
  }
}
