/*
 * Signature for image-updated handlers, taking an Object sender and ImageUpdatedEventArgs.
 */
namespace Teigha.Customization
{
    using System;

    public delegate void ImageUpdatedEventHandler(Object sender, ImageUpdatedEventArgs e);
}
