/*
 * Names possible tracking sources; UNKNOWN is zero, so an uninitialized field of this type reads
 * as UNKNOWN.
 */
namespace FensaBex.MixCast.Shared
{
    public enum TrackingSource
    {
        UNKNOWN = 0,
        MIXCAST = 1,
        EXPERIENCE = 2,
        OCULUS = 3,
        STEAMVR = 4,
        OPENXR = 5,
        OPTITRACK = 6,
        TILT_FIVE = 7
    }
}
