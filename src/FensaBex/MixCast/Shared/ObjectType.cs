/*
 * Classifies device kinds such as HMDs, controllers, trackers and base stations; zero means
 * UNKNOWN.
 */
namespace FensaBex.MixCast.Shared
{
    public enum ObjectType
    {
        UNKNOWN = 0,
        HMD = 1,
        CONTROLLER = 2,
        TRACKER = 3,
        BASE_STATION = 4,
        VIRTUAL = 5
    }
}
