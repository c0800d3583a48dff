// Stand-in for the outside recognition library RecognizeLib: rectangles of a drawing (documents,
// stamps, layouts), their XML-serialisable form and their comparison. Called members only.
using System;

namespace RecognizeLib
{
    /// <summary>Axis-aligned rectangle in drawing units.</summary>
    public class AreaInfo
    {
        public double boundLowerX;
        public double boundUpperX;
        public double boundLowerY;
        public double boundUpperY;

        public AreaInfo() { }

        public AreaInfo(double _lowerX, double _upperX, double _lowerY, double _upperY)
        {
            boundLowerX = _lowerX; boundUpperX = _upperX; boundLowerY = _lowerY; boundUpperY = _upperY;
        }

        public AreaInfo(AreaInfo _area)
            : this(_area.boundLowerX, _area.boundUpperX, _area.boundLowerY, _area.boundUpperY) { }

        public double width() { return boundUpperX - boundLowerX; }
        public double height() { return boundUpperY - boundLowerY; }

        /// <summary>True when the point lies inside or on the border.</summary>
        public bool contains(double _x, double _y)
        {
            return _x >= boundLowerX && _x <= boundUpperX && _y >= boundLowerY && _y <= boundUpperY;
        }
    }

    /// <summary>XML-serialisable rectangle (saved recognition settings).</summary>
    [Serializable]
    public class CommonRectInfo : AreaInfo
    {
        public void SetupParams(AreaInfo _area)
        {
            boundLowerX = _area.boundLowerX; boundUpperX = _area.boundUpperX;
            boundLowerY = _area.boundLowerY; boundUpperY = _area.boundUpperY;
        }
    }

    public static class RecognizeUtils
    {
        /// <summary>Two rectangles are equal when all four bounds are; two nulls are equal.</summary>
        public static bool EqualsAreas(AreaInfo _a, AreaInfo _b)
        {
            if (_a == null || _b == null) return _a == _b;
            return _a.boundLowerX == _b.boundLowerX && _a.boundUpperX == _b.boundUpperX &&
                   _a.boundLowerY == _b.boundLowerY && _a.boundUpperY == _b.boundUpperY;
        }
    }
}
