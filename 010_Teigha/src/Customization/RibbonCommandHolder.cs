namespace Teigha.Customization
{
    /// <summary>
    /// Base class for ribbon dialog box launchers and single command controls.
    /// </summary>
    public abstract class RibbonCommandHolder : RibbonItem, IReference
    {
        /// <summary>
        /// Passes the parent straight to RibbonItem. Derived launchers supply a panel source as the
        /// parent.
        /// </summary>
        public RibbonCommandHolder(CustomizationElement parent) : base(parent)
        {
        }

        /// <summary>
        /// Accepted MenuMacro or returns a null
        /// </summary>
        public virtual MenuMacro MenuMacroReference
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Reference to a command macro id
        /// </summary>
        public virtual string MacroID
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Command Id to record and play
        /// </summary>
        public string CommandID
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        private void CopyProperties(RibbonItem source)
        {
        }

        /// <summary>
        /// Copy only a main properties
        /// </summary>
        /// <param name="macro">Macro to take a properties</param>
        public void CopyFrom(MenuMacro macro)
        {
        }

        public override void CopyFrom(RibbonItem source)
        {
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="element">
        /// </param>
        public override void Replace(CustomizationElement element)
        {
        }

        protected override void PostProcess(ElementBase parent)
        {
        }

        /// <summary>
        /// Fill element properties into property bag
        /// </summary>
        /// <param name="bag">Bag of properties of the element</param>
        public override void FillPropertyBag(IPropertyBag bag)
        {
        }

        public override void SetIsModified()
        {
        }
    }
}
