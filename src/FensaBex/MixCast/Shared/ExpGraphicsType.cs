/*
 * Lists graphics kinds, DX11 or DX12; an unset value defaults to UNKNOWN (zero).
 */
namespace FensaBex.MixCast.Shared
{
    public enum ExpGraphicsType
    {
        UNKNOWN = 0,
        DX11 = 1,
        DX12 = 2
    }
}
