/*
 * Internal colour scheme choice, from Bright (value 0, the default) to MutedWithGray.
 */
namespace Insight.Common
{
    enum ColorScheme { Bright, Muted, GrayScale, BlackToWhite, BrightWithGray, MutedWithGray}
}
