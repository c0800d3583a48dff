using System;

namespace Teigha.EditorInput
{
  /// <summary>
  /// Double options class
  /// </summary>
  public sealed class PromptDoubleOptions : PromptNumericalOptions
  {
    /// <summary>
    /// DefaultValue header
    /// </summary>
    public double DefaultValue
    {
      get
      {
        // The unboxing cast throws when no default is set, or when the stored value is not a
        // double.
        return (double) DefaultValueWorker;
      }
      set
      {
        this.DefaultValueWorker = value;
      }
    }

    /// <summary>
    /// Preparing default value string
    /// </summary>
    /// <returns></returns>
    protected internal sealed override string GetDefaultValueString()
    {
      // Formatted with the current culture's number format.
      return this.DefaultValueWorker.ToString();
    }
  }
}
