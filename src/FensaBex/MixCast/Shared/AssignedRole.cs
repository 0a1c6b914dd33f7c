/*
 * Enumerates the roles something can be assigned; UNKNOWN is zero, so default values read as
 * UNKNOWN.
 */
namespace FensaBex.MixCast.Shared
{
    public enum AssignedRole
    {
        UNKNOWN = 0,
        HEAD = 1,
        LEFT_HAND = 2,
        RIGHT_HAND = 3
    }
}
