using System;

namespace NewZealandTidesLibrary
{
    /// <summary>
    /// Points on a sphere around the viewer, in the augmented-reality page's world: X east, Y up
    /// and -Z north.
    /// </summary>
    public static class ARHelper
    {
        public static ARVector3 AngleToVector(double azimuth, double elevation, double radius)
        {
            double a = azimuth * Math.PI / 180, e = elevation * Math.PI / 180;
            return new ARVector3(
                (float)(radius * Math.Cos(e) * Math.Sin(a)),
                (float)(radius * Math.Sin(e)),
                (float)(-radius * Math.Cos(e) * Math.Cos(a)));
        }
    }
}
