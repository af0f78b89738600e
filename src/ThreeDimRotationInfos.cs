/*
 * Holds a 3D view rotation as X, Y and Z values plus an angle, with no logic.
 */
namespace Odf2Xaml
{
    /// <summary>
    /// Handles View3d information
    /// </summary>
    public class ThreeDimRotationInfos
    {
        public double XVal { get; set; }
        public double YVal { get; set; }
        public double ZVal { get; set; }        
        public double AngleVal { get; set; }
    }
}
