using System.Runtime.InteropServices;

// The driver's native records, read at byte offsets by Module1; the word at 0 is the vtable pointer.
namespace Protocol
{
    [StructLayout(LayoutKind.Sequential, Size = 488)]
    internal struct ChequeSale
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 76)]
    internal struct Contractor
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 48)]
    internal struct Ffd12ChequeSaleData
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 72)]
    internal struct FiscalRegisterTaxItem
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 104)]
    internal struct CashRegisterVatData
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 64)]
    internal struct SupportedCommand
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 100)]
    internal struct RequiredParameter
    {
    }

    // No file gives its fields: the vtable word and its name, a std.basic_string at 4.
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct FiscalRegisterPaymentTypeInfo
    {
    }
}

// The sort predicates: both order cheque sales by the string at +56.
namespace o.__l40
{
    internal struct zn
    {
    }
}

namespace l.__l2
{
    internal struct zo
    {
    }
}

namespace Wrappers.fy
{
    [StructLayout(LayoutKind.Sequential, Size = 48)]
    internal struct fz
    {
    }
}

namespace Brarovo.CashServer.Devices.CashRegisters.PosnetThermal
{
    // The driver's managed class, held by Module1 through a GCHandle.
    internal class PosnetThermalImpl
    {
    }
}
