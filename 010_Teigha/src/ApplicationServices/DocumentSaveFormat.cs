/*
 * Save formats numbered 0 to 31 without gaps. R12 has only Dxf, and R13 and R14 have Dwg and Dxf.
 * From R2000 on, each release has Dwg, Dxf, Standard and Template in that order, and R2000 adds
 * Xml as 10.
 */
namespace Teigha.ApplicationServices
{
    public enum DocumentSaveFormat
    {
        Native           = 0,
        R12Dxf           = 1,
        R13Dwg           = 2,
        R13Dxf           = 3,
        R14Dwg           = 4,
        R14Dxf           = 5,
        R2000Dwg         = 6,
        R2000Dxf         = 7,
        R2000Standard    = 8,
        R2000Template    = 9,
        R2000Xml         = 10,
        R2004Dwg         = 11,
        R2004Dxf         = 12,
        R2004Standard    = 13,
        R2004Template    = 14,
        R2007Dwg         = 15,
        R2007Dxf         = 16,
        R2007Standard    = 17,
        R2007Template    = 18,
        R2010Dwg         = 19,
        R2010Dxf         = 20,
        R2010Standard    = 21,
        R2010Template    = 22,
        R2013Dwg         = 23,
        R2013Dxf         = 24,
        R2013Standard    = 25,
        R2013Template    = 26,
        R2018Dwg         = 27,
        R2018Dxf         = 28,
        R2018Standard    = 29,
        R2018Template    = 30,
        /// <summary>
        /// Unknown is 31, one past the last R2018 entry, so it sorts after every real format.
        /// </summary>
        Unknown          = 31
    }
}
