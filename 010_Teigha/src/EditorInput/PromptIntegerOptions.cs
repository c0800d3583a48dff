namespace Teigha.EditorInput
{
	/// <summary>
	/// Used with the GetVertex/Edge and GetFace methods on the Editor object to specify required input.
	/// </summary>
	public class PromptIntegerOptions : PromptNumericalOptions
	{
		/// <summary>
		/// Both limits start at zero and are not checked against each other, so a lower limit above
		/// the upper one is accepted here.
		/// </summary>
		private int m_lowerLimit;
		private int m_upperLimit;
		
		/// <summary>
		/// Sets the default value. 
		/// </summary>
		/// <remarks>The default value is the value that Teigha.NET uses if UseDefaultValue is true
		/// and DefaultValue is set.</remarks>
		public int DefaultValue
		{
			// Unlike the angle option, this setter does not call throwIfReadOnly.
			set { DefaultValueWorker = value; }
		}

		/// <summary>
		/// Gets or sets the lower bound of the range of acceptable user input.
		/// </summary>
		public int LowerLimit
		{
			get { return m_lowerLimit; }
			set { m_lowerLimit = value; }
		}

		/// <summary>
		/// Gets or sets the upper bound of the range of acceptable user input.
		/// </summary>
		public int UpperLimit
		{
			get { return m_upperLimit; }
			set { m_upperLimit = value; }
		}
	}
}
