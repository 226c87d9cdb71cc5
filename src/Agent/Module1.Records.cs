// The destructors and the swap of the driver's records that Module1 calls.
internal partial class Module1
{
    /// <summary>
    /// Swaps by raw copy, so heap string pointers move with their records and nothing is allocated
    /// or freed.
    /// </summary>
    internal static unsafe void SwapChequeSales(Protocol.ChequeSale* a, Protocol.ChequeSale* b)
    {
        Protocol.ChequeSale _Tmp = *a;
        *a = *b;
        *b = _Tmp;
    }

    internal static unsafe void Destroy(Protocol.SupportedCommand* a)
    {
        ReleaseString((std.basic_string*)((byte*)a + 4));
        ReleaseString((std.basic_string*)((byte*)a + 28));
        // The parameter vector's first, last and end pointers sit at 52, 56 and 60; its storage is
        // freed by the span from first to end, and zeroing the pointers leaves an empty vector.
        DestroyElements(*(int*)((byte*)a + 52), *(int*)((byte*)a + 56), (uint)sizeof(Protocol.RequiredParameter));
        delete((void*)*(int*)((byte*)a + 52), (uint)(*(int*)((byte*)a + 60) - *(int*)((byte*)a + 52)));
        *(int*)((byte*)a + 52) = 0;
        *(int*)((byte*)a + 56) = 0;
        *(int*)((byte*)a + 60) = 0;
    }

    internal static unsafe void* DestroyAndDelete(Protocol.FiscalRegisterPaymentTypeInfo* a, uint A_0)
    {
        ReleaseString((std.basic_string*)((byte*)a + 4));
        // Only bit 0 of A_0 frees the block itself; the pointer comes back either way.
        if ((A_0 & 1u) != 0u)
        {
            delete(a, (uint)sizeof(Protocol.FiscalRegisterPaymentTypeInfo));
        }

        return a;
    }

    internal static unsafe void* DestroyAndDelete(std.ir* a, uint A_0)
    {
        if ((A_0 & 1u) != 0u)
        {
            delete(a, (uint)sizeof(std.ir));
        }

        return a;
    }

    internal static unsafe void Destroy(Wrappers.fy.fz* a)
    {
    }
}
