/*
 * Handler signature for PaletteSetStateEventArgs events: sender plus arguments, returns nothing.
 */
using System;

namespace Teigha.Windows
{
    public delegate void PaletteSetStateEventHandler(Object sender, PaletteSetStateEventArgs e);
}
