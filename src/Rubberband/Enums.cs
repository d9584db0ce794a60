using System;

// math and geometry structs, classes and enums
namespace Rubberband
{
    [Serializable]
    public enum Degrees
    {
        /// <summary>
        /// Values equal the angle in degrees, so a cast to int gives the angle.
        /// </summary>
        D0 = 0,
        D90 = 90,
        D180 = 180,
        D270 = 270
    };    

    public enum LimitClampOpt
    {
        clampInside,
        clampOutside,
        neverClamp
    };
}
