/*
 * Keeps a prompt's get-flags in one int and reads or writes single bits of it through boolean
 * properties. The managed constructors start the flags at 1, while the native-pointer constructors
 * take them as passed. Bit 28 set means negatives are refused, bit 29 set means zero is allowed,
 * and bit 31 set means empty input is allowed. Every setter first calls throwIfReadOnly, so no
 * setter can change a read-only instance.
 */
namespace Teigha.EditorInput
{
  /// <summary>
  /// Input options with editor
  /// </summary>
  public abstract class PromptEditorOptions : PromptOptions
  {
    private int m_iFlags;

    protected internal PromptEditorOptions(string messageAndKeywords, string globalKeywords)
      : base(messageAndKeywords, globalKeywords)
    {
      m_iFlags = 1;
    }

    protected internal PromptEditorOptions(string message)
      : base(message)
    {
      m_iFlags = 1;
    }

    unsafe internal PromptEditorOptions(char* promptString, int initGetFlags, char* pKeywords, object defVal)
      : base(promptString, pKeywords, defVal)
    {
      m_iFlags = initGetFlags;
    }

    unsafe internal PromptEditorOptions(char* promptString, int initGetFlags, char* pKeywords)
      : base(promptString, pKeywords)
    {
      m_iFlags = initGetFlags;
    }
    
    /// <summary>
    /// Like LimitsChecked, Only2d and UseDashedLine, this reads true whatever value is set, and its
    /// setter only enforces the read-only rule.
    /// </summary>
    public bool AllowArbitraryInput
    {
      get
      {
        return true;
      }
      set
      {
        throwIfReadOnly();
      }
    }
    
    public bool AllowNegative
    {
      get
      {
        return ((m_iFlags >> 28) & 1)==0;
      }
      set
      {
        throwIfReadOnly();
        // The local copy has bit 28 cleared. For example, flags 1 set with value false become 1 |
        // 268435456 = 268435457, and the getter then reads bit 28 as 1 and returns false.
        int m_iFlags = this.m_iFlags & -268435457;
        this.m_iFlags = m_iFlags;
        if (!value)
        {
          this.m_iFlags = (m_iFlags | 268435456);
        }
      }
    }
    
    public bool AllowNone
    {
      get
      {
        return (int.MinValue == (m_iFlags & int.MinValue));
      }
      set
      {
        throwIfReadOnly();
        // Masking with int.MaxValue clears only the sign bit, which holds this flag.
        int m_iFlags = this.m_iFlags & 2147483647;
        this.m_iFlags = m_iFlags;
        if (value)
        {
          this.m_iFlags = (m_iFlags | int.MinValue);
        }
      }
    }
    
    public bool AllowZero
    {
      get
      {
        return (m_iFlags >> 29 & 1)!=0;
      }
      set
      {
        throwIfReadOnly();
        // This mask clears bit 29 alone, so setting false on flags 536870913 leaves 1.
        int m_iFlags = this.m_iFlags & -536870913;
        this.m_iFlags = m_iFlags;
        if (value)
        {
          this.m_iFlags = (m_iFlags | 536870912);
        }
      }
    }
    
    public bool LimitsChecked
    {
      get
      {
        return true;
      }
      set
      {
        throwIfReadOnly();
      }
    }
    
    public bool Only2d
    {
      get
      {
        return true;
      }
      set
      {
        throwIfReadOnly();
      }
    }
    
    public bool UseDashedLine
    {
      get
      {
        return true;
      }
      set
      {
        throwIfReadOnly();
      }
    }
    
    public int InitGetFlags
    {
      get
      {
        return this.m_iFlags;
      }
      set
      {
        throwIfReadOnly();
        // This replaces all bits at once, including the negative, zero and none bits read by the
        // properties above.
        this.m_iFlags = value;
      }
    }
  }
}
