/*
 * Runs Module1's ordering and copy routines on five hand-built cheque sales, each with a key
 * string at +56 and a price at +80. The sales are pushed into a second array kept as a heap and
 * then popped back out in key order. Next the first array is partitioned around a pivot key and
 * its last sale is copied. Last, a driver object is stored in a handle and read back.
 */
using System;
using System.Text;
using Brarovo.CashServer.Devices.CashRegisters.PosnetThermal;

// Uses Module1 the way the driver does: orders a cheque's sales by key, copies one, rounds its
// price and holds the driver object through a handle. Every record comes from the native heap.
internal static unsafe class Program
{
    /// <summary>
    /// Writes the key straight into the 16-byte inline buffer, with the size at +16 and a capacity
    /// of 15 at +20, which StringData reads as inline, so keys must be under 16 bytes.
    /// </summary>
    private static void SetKey(Protocol.ChequeSale* sale, string key)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(key);
        for (int i = 0; i < bytes.Length; i++)
        {
            *((byte*)sale + 56 + i) = bytes[i];
        }
        *(int*)((byte*)sale + 56 + 16) = bytes.Length;
        *(int*)((byte*)sale + 56 + 20) = 15;
    }

    private static string Key(Protocol.ChequeSale* sale)
    {
        return new string((sbyte*)Module1.StringData((std.basic_string*)((byte*)sale + 56)), 0, *(int*)((byte*)sale + 56 + 16));
    }

    private static void Main()
    {
        string[] keys = { "milk", "bread", "tea", "apples", "coffee" };
        double[] prices = { 3.456, 2.1049, 7.995, 4.5, 12.3451 };
        int count = keys.Length;
        Protocol.ChequeSale* sales = (Protocol.ChequeSale*)Module1.@new((uint)(sizeof(Protocol.ChequeSale) * count));
        Protocol.ChequeSale* sorted = (Protocol.ChequeSale*)Module1.@new((uint)(sizeof(Protocol.ChequeSale) * count));
        Protocol.ChequeSale* top = (Protocol.ChequeSale*)Module1.@new((uint)sizeof(Protocol.ChequeSale));
        for (int i = 0; i < count; i++)
        {
            SetKey(sales + i, keys[i]);
            *(double*)((byte*)(sales + i) + 80) = prices[i];
            Module1.PushHeapByIndex(sorted, i, 0, sales + i, default(o.__l40.zn));
        }

        for (int bottom = count - 1; bottom > 0; bottom--)
        {
            // The bottom sale is saved before the root overwrites it; PopHeapHoleByIndex then
            // settles the saved sale into the hole at 0 among the first bottom slots.
            Module1.AssignChequeSale(top, sorted + bottom);
            Module1.AssignChequeSale(sorted + bottom, sorted);
            Module1.PopHeapHoleByIndex(sorted, 0, bottom, top, default(o.__l40.zn));
        }

        Console.WriteLine("Sales by key:");
        for (int i = 0; i < count; i++)
        {
            double price = *(double*)((byte*)(sorted + i) + 80);
            // At two digits 12.3451 prints as 12.35 and 2.1049 as 2.1.
            Console.WriteLine("  {0,-8} {1,8} -> {2}", Key(sorted + i), price, Module1.RoundTo(price, 2u));
        }

        std.pair* range = (std.pair*)Module1.@new((uint)sizeof(std.pair));
        Module1.PartitionByMedianGuess(range, sales, sales + count, default(l.__l2.zo));
        // range holds the first and one-past-last sale whose key equals the pivot, so the first of
        // them names the pivot.
        Console.Write("Partitioned around '{0}':", Key((Protocol.ChequeSale*)*(int*)range));
        for (int i = 0; i < count; i++)
        {
            Console.Write(" " + Key(sales + i));
        }
        Console.WriteLine();

        Module1.AssignChequeSale(top, sales + count - 1);
        Console.WriteLine("Copied sale: {0} at {1}", Key(top), *(double*)((byte*)top + 80));

        gcroot* handle = (gcroot*)Module1.@new((uint)sizeof(gcroot));
        PosnetThermalImpl driver = new PosnetThermalImpl();
        Module1.InitHandle(handle);
        Module1.SetTarget(handle, driver);
        Console.WriteLine("Driver held through handle {0}: {1}", *(int*)handle, ReferenceEquals(Module1.GetTarget(handle), driver));
        Module1.FreeHandle(handle);
    }
}
