/*
 * Palette set style options as single bits from 0x2 to 0x10000, combined with OR, e.g.
 * ShowAutoHideButton | ShowCloseButton = 0xA; the type carries no [Flags] attribute.
 */
namespace Teigha.Windows
{
    public enum PaletteSetStyles
    {
        ShowAutoHideButton   = 0x2,
        ShowPropertiesMenu   = 0x4,
        ShowCloseButton      = 0x8,      
        NameEditable         = 0x10,
        Snappable            = 0x20,
        ShowTabForSingle     = 0x40,
        UsePaletteNameAsTitleForSingle = 0x80,
        SingleRowDock        = 0x200,
        Notify               = 0x400,
        SingleRowNoVertResize= 0x800,
        SingleColDock        = 0x1000,
        NoTitleBar           = 0x8000,
        PauseAutoRollupForChildModalDialog = 0x10000,
    }
}
