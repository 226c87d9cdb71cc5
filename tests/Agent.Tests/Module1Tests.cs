/*
 * Checks Module1's record, container and rounding routines by laying out native records by hand on
 * the shared heap and reading their fields back at raw offsets. Helpers build strings, vectors
 * (first, last, end) and tree nodes as the routines read them. Release is proved through
 * AssertFreed, which depends on the heap giving the most recently freed block to the next request
 * of that size. Any allocation between a free and its check therefore matters.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Brarovo.CashServer.Devices.CashRegisters.PosnetThermal;
using Xunit;

// The tests check that released blocks come back from the heap, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class Module1Tests
{
    private const string Long = "a string past the inline buffer";

    /// <summary>
    /// Fields a test never writes are read as zero, which relies on blocks coming zero-filled.
    /// </summary>
    private static T* New<T>(int count = 1) where T : unmanaged
    {
        return (T*)Module1.@new((uint)(sizeof(T) * count));
    }

    private static std.basic_string* Str(void* record, int offset)
    {
        return (std.basic_string*)((byte*)record + offset);
    }

    /// <summary>
    /// Strings under 16 characters go in the inline buffer, and longer ones get a heap block of
    /// length + 1 with its pointer at 0. For example, "short" stays inline with capacity 15, while
    /// Long (31 characters) gets a 32-byte block and capacity 31. No terminator is written; the
    /// block's zero serves as one.
    /// </summary>
    private static void Set(std.basic_string* s, string v)
    {
        byte* buffer = v.Length < 16 ? (byte*)s : (byte*)Module1.@new((uint)v.Length + 1u);
        Marshal.Copy(v.Select(c => (byte)c).ToArray(), 0, (IntPtr)buffer, v.Length);
        if (v.Length >= 16)
        {
            *(int*)s = (int)buffer;
        }
        *(int*)((byte*)s + 16) = v.Length;
        *(int*)((byte*)s + 20) = Math.Max(15, v.Length);
    }

    private static string Get(std.basic_string* s)
    {
        return new string((sbyte*)Module1.StringData(s), 0, *(int*)((byte*)s + 16));
    }

    private static Protocol.ChequeSale* Sales(params string[] keys)
    {
        Protocol.ChequeSale* first = New<Protocol.ChequeSale>(keys.Length);
        for (int i = 0; i < keys.Length; i++)
        {
            Set(Str(first + i, 56), keys[i]);
        }
        return first;
    }

    private static string[] Keys(Protocol.ChequeSale* first, int count)
    {
        return Enumerable.Range(0, count).Select(i => Get(Str(first + i, 56))).ToArray();
    }

    // A vector (first, last, end) of records of the given size with the strings at the given offsets.
    private static void Vector(void* vector, int size, int[] offsets, params string[] names)
    {
        byte* first = (byte*)Module1.@new((uint)(size * names.Length));
        for (int i = 0; i < names.Length; i++)
        {
            *(int*)(first + i * size) = 0x1234;
            foreach (int offset in offsets)
            {
                // Each string is its name plus its offset, so "vat0" gives "vat08" and "vat040",
                // and a string copied to the wrong offset fails.
                Set(Str(first + i * size, offset), names[i] + offset);
            }
        }
        *(int*)vector = (int)first;
        *(int*)((byte*)vector + 4) = *(int*)((byte*)vector + 8) = (int)(first + size * names.Length);
    }

    private static void AssertVector(void* vector, int size, int[] offsets, params string[] names)
    {
        byte* first = (byte*)*(int*)vector;
        Assert.Equal(names.Length * size, *(int*)((byte*)vector + 4) - (int)first);
        for (int i = 0; i < names.Length; i++)
        {
            Assert.Equal(0x1234, *(int*)(first + i * size));
            Assert.Equal(offsets.Select(o => names[i] + o), offsets.Select(o => Get(Str(first + i * size, o))));
        }
    }

    /// <summary>
    /// Passes only if the next allocation of that size returns this address; it also takes the
    /// block back, so the same block can be freed again afterwards.
    /// </summary>
    private static void AssertFreed(void* block, int size)
    {
        Assert.Equal((IntPtr)block, (IntPtr)Module1.@new((uint)size));
    }

    private static readonly int[] ParameterStrings = { 4, 28, 52, 76 };
    private static readonly int[] VatStrings = { 8, 40 };

    [Theory]
    [InlineData(50, true)]
    [InlineData(7, false)]
    public void PartitionByMedianGuessGathersThePivotKeyBetweenSmallerAndGreaterKeys(int count, bool zn)
    {
        // The seed makes the keys repeatable, and drawing from count / 3 values forces duplicates:
        // 50 sales draw from 16 keys, 7 sales from key0 and key1.
        Random random = new Random(count);
        string[] keys = Enumerable.Range(0, count).Select(i => "key" + random.Next(count / 3)).ToArray();
        Protocol.ChequeSale* first = Sales(keys);
        std.pair* range = New<std.pair>();
        if (zn)
        {
            Module1.PartitionByMedianGuess(range, first, first + count, default(o.__l40.zn));
        }
        else
        {
            Module1.PartitionByMedianGuess(range, first, first + count, default(l.__l2.zo));
        }

        Protocol.ChequeSale* pfirst = (Protocol.ChequeSale*)*(int*)range;
        Protocol.ChequeSale* plast = (Protocol.ChequeSale*)*(int*)((byte*)range + 4);
        string pivot = Get(Str(pfirst, 56));
        string[] after = Keys(first, count);
        Assert.True(pfirst < plast);
        for (int i = 0; i < count; i++)
        {
            // Keys before the returned range must be smaller than the pivot, keys inside it equal
            // and keys after it greater, by ordinal comparison; the last assert shows that no key
            // was lost or duplicated.
            int expected = first + i < pfirst ? -1 : first + i < plast ? 0 : 1;
            Assert.Equal(expected, Math.Sign(string.CompareOrdinal(after[i], pivot)));
        }
        Assert.Equal(keys.OrderBy(k => k, StringComparer.Ordinal), after.OrderBy(k => k, StringComparer.Ordinal));
    }

    [Theory]
    [InlineData(41, "b")]
    [InlineData(42, "z")]
    public void GuessMedianTakesTheNintherPastFortyOneSales(int count, string median)
    {
        string[] keys = Enumerable.Repeat("z", count).ToArray();
        keys[0] = "a";
        keys[count / 2] = "b";
        keys[count - 1] = "c";
        Protocol.ChequeSale* first = Sales(keys);

        // Every key is z except a, b and c at the first, middle and last sale, and the third
        // argument is that last sale itself. With 41 sales the expected b is the plain median of
        // a, b and c. With 42 the expected z shows that more positions were counted, most of them
        // holding z.
        Module1.GuessMedian(first, first + count / 2, first + count - 1, default(o.__l40.zn));

        Assert.Equal(median, Get(Str(first + count / 2, 56)));
    }

    [Theory]
    [InlineData("abc")]
    [InlineData("acb")]
    [InlineData("bac")]
    [InlineData("bca")]
    [InlineData("cab")]
    [InlineData("cba")]
    public void MedianOfThreeOrdersThreeSales(string order)
    {
        Protocol.ChequeSale* first = Sales(order.Select(c => c.ToString()).ToArray());

        // All six orders must end as a, b, c, so the three sales are sorted in place, not just the
        // median moved.
        Module1.MedianOfThree(first, first + 1, first + 2, default(l.__l2.zo));

        Assert.Equal(new[] { "a", "b", "c" }, Keys(first, 3));
    }

    [Fact]
    public void PushHeapByIndexAndPopHeapHoleByIndexSortSalesByKey()
    {
        // Duplicate c keys and Long, held in a heap buffer, make the sort copy both kinds of
        // string; Long sorts right after a because the shorter prefix compares smaller.
        string[] keys = { "m", "c", "x", "c", Long, "a", "q", "b" };
        Protocol.ChequeSale* sales = Sales(keys);
        Protocol.ChequeSale* first = New<Protocol.ChequeSale>(keys.Length);
        Protocol.ChequeSale* val = New<Protocol.ChequeSale>();
        for (int i = 0; i < keys.Length; i++)
        {
            Module1.PushHeapByIndex(first, i, 0, sales + i, default(o.__l40.zn));
        }
        for (int bottom = keys.Length - 1; bottom > 0; bottom--)
        {
            // The bottom sale is saved before the root is copied over it; the two predicate types
            // are mixed, so the test expects them to give one order.
            Module1.AssignChequeSale(val, first + bottom);
            Module1.AssignChequeSale(first + bottom, first);
            Module1.PopHeapHoleByIndex(first, 0, bottom, val, default(l.__l2.zo));
        }

        Assert.Equal(keys.OrderBy(k => k, StringComparer.Ordinal), Keys(first, keys.Length));
    }

    [Fact]
    public void AssignChequeSaleCopiesEveryFieldButTheVtable()
    {
        // Strings at multiples of 16 (32, 176, 304, 352, 464) get Long and live in heap buffers,
        // while the rest stay inline. The copy starts with Long everywhere, so assignment has to
        // go both ways.
        int[] strings = { 8, 32, 56, 104, 176, 200, 228, 252, 276, 304, 328, 352, 376, 404, 464 };
        int[] doubles = { 80, 88, 128, 136, 144, 152, 160, 168 };
        int[] ints = { 96, 428, 436, 440, 444 };
        int[] bytes = { 100, 224, 432 };
        Protocol.ChequeSale* source = New<Protocol.ChequeSale>();
        Protocol.ChequeSale* copy = New<Protocol.ChequeSale>();
        *(int*)source = 0x1234;
        foreach (int offset in strings)
        {
            Set(Str(source, offset), offset % 16 == 0 ? Long + offset : "s" + offset);
            Set(Str(copy, offset), Long);
        }
        foreach (int offset in doubles)
        {
            *(double*)((byte*)source + offset) = offset + 0.25;
        }
        foreach (int offset in ints)
        {
            *(int*)((byte*)source + offset) = -offset;
        }
        foreach (int offset in bytes)
        {
            *((byte*)source + offset) = (byte)offset;
        }
        Vector((byte*)source + 452, 104, VatStrings, "vat0", "vat1");
        Vector((byte*)copy + 452, 104, VatStrings, "old0", "old1", "old2");

        Assert.True(Module1.AssignChequeSale(copy, source) == copy);

        // The copy's first word stays 0 while the source's is 0x1234, so the vtable word is not
        // copied; the later self-assignment must change nothing.
        Assert.Equal(0, *(int*)copy);
        Assert.Equal(strings.Select(o => Get(Str(source, o))), strings.Select(o => Get(Str(copy, o))));
        Assert.Equal(doubles.Select(o => *(double*)((byte*)source + o)), doubles.Select(o => *(double*)((byte*)copy + o)));
        Assert.Equal(ints.Select(o => *(int*)((byte*)source + o)), ints.Select(o => *(int*)((byte*)copy + o)));
        Assert.Equal(bytes.Select(o => *((byte*)source + o)), bytes.Select(o => *((byte*)copy + o)));
        AssertVector((byte*)copy + 452, 104, VatStrings, "vat0", "vat1");

        Module1.AssignChequeSale(copy, copy);

        Assert.Equal(strings.Select(o => Get(Str(source, o))), strings.Select(o => Get(Str(copy, o))));
        AssertVector((byte*)copy + 452, 104, VatStrings, "vat0", "vat1");
    }

    [Fact]
    public void AssignCashRegisterVatDataCopiesTheTaxItemAndTheVatFields()
    {
        Protocol.CashRegisterVatData* source = New<Protocol.CashRegisterVatData>();
        Protocol.CashRegisterVatData* copy = New<Protocol.CashRegisterVatData>();
        Set(Str(source, 8), "VAT A");
        Set(Str(source, 40), Long);
        Set(Str(copy, 40), "short");
        *(double*)((byte*)source + 32) = 23.0;
        *(double*)((byte*)source + 80) = 1.5;
        *(double*)((byte*)source + 96) = -2.5;
        *((byte*)source + 64) = 1;
        *((byte*)source + 65) = 2;
        *((byte*)source + 72) = 3;
        *((byte*)source + 88) = 4;

        Module1.AssignCashRegisterVatData(copy, source);

        Assert.Equal("VAT A", Get(Str(copy, 8)));
        Assert.Equal(Long, Get(Str(copy, 40)));
        Assert.Equal(new[] { 23.0, 1.5, -2.5 }, new[] { 32, 80, 96 }.Select(o => *(double*)((byte*)copy + o)));
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, new[] { 64, 65, 72, 88 }.Select(o => *((byte*)copy + o)));
    }

    [Fact]
    public void AssignSupportedCommandCopiesItsParametersAsTheVectorGrowsAndShrinks()
    {
        Protocol.SupportedCommand* three = New<Protocol.SupportedCommand>();
        Protocol.SupportedCommand* one = New<Protocol.SupportedCommand>();
        Protocol.SupportedCommand* copy = New<Protocol.SupportedCommand>();
        Set(Str(three, 4), "PRINT");
        Set(Str(three, 28), Long);
        Vector((byte*)three + 52, 100, ParameterStrings, "first parameter", "p1", "p2");
        Vector((byte*)one + 52, 100, ParameterStrings, "only");

        // copy starts all zero, so this grows its parameter vector from nothing to three elements.
        Module1.AssignSupportedCommand(copy, three);

        Assert.Equal("PRINT", Get(Str(copy, 4)));
        Assert.Equal(Long, Get(Str(copy, 28)));
        AssertVector((byte*)copy + 52, 100, ParameterStrings, "first parameter", "p1", "p2");

        Module1.AssignSupportedCommand(copy, one);
        AssertVector((byte*)copy + 52, 100, ParameterStrings, "only");
        // The second element, 100 bytes past first, still lies in the storage of three, and
        // shrinking to one must have emptied its string at 4.
        Assert.Equal("", Get(Str((byte*)*(int*)((byte*)copy + 52) + 100, 4)));

        Module1.AssignSupportedCommand(copy, three);
        Module1.AssignVector((std.ut*)((byte*)copy + 52), (std.ut*)((byte*)copy + 52));
        AssertVector((byte*)copy + 52, 100, ParameterStrings, "first parameter", "p1", "p2");
    }

    [Fact]
    public void DestroyRangeReleasesPaymentTypeInfosAndSupportedCommands()
    {
        Protocol.FiscalRegisterPaymentTypeInfo* infos = New<Protocol.FiscalRegisterPaymentTypeInfo>(2);
        Set(Str(infos, 4), "cash");
        Set(Str(infos + 1, 4), Long);
        std.abp* infoRange = New<std.abp>();
        *(int*)infoRange = (int)infos;
        *(int*)((byte*)infoRange + 4) = (int)(infos + 2);
        Protocol.SupportedCommand* commands = New<Protocol.SupportedCommand>(2);
        // commands[0] stays all zero, so the range also holds a record with empty strings and a
        // null vector.
        Set(Str(commands + 1, 28), Long);
        Vector((byte*)(commands + 1) + 52, 100, ParameterStrings, "p0", "p1");
        std.abq* commandRange = New<std.abq>();
        *(int*)commandRange = (int)commands;
        *(int*)((byte*)commandRange + 4) = (int)(commands + 2);

        Module1.DestroyRange(infoRange);
        Module1.DestroyRange(commandRange);

        Assert.Equal(new[] { "", "" }, new[] { Get(Str(infos, 4)), Get(Str(infos + 1, 4)) });
        Assert.Equal("", Get(Str(commands + 1, 28)));
        Assert.Equal(0, *(int*)((byte*)(commands + 1) + 52));
    }

    [Fact]
    public void FreeNodeAndReleaseNewNodeGiveTheirNodesBack()
    {
        std.aao* aao = New<std.aao>();
        Module1.FreeNode((std.aaq*)null, aao);
        AssertFreed(aao, sizeof(std.aao));
        Module1.ReleaseNewNode((std.zz*)null, aao);
        AssertFreed(aao, sizeof(std.aao));
        std.aar* aar = New<std.aar>();
        Module1.FreeNode((std.aat*)null, aar);
        AssertFreed(aar, sizeof(std.aar));
        std.aau* aau = New<std.aau>();
        Module1.FreeNode((std.aaw*)null, aau);
        AssertFreed(aau, sizeof(std.aau));
        std.kg* kg = New<std.kg>();
        Module1.FreeNode((std.ki*)null, kg);
        AssertFreed(kg, sizeof(std.kg));
        Module1.ReleaseNewNode((std.iu*)null, kg);
        AssertFreed(kg, sizeof(std.kg));
    }

    [Fact]
    public void ReleaseNewNodeAndReleaseInnerDropOneReferenceToTheBstr()
    {
        // A 12-byte _bstr_t data block: the wide string at 0 in a 64-byte block, the narrow string
        // at 4 null, and a reference count of 2 at 8.
        byte* data = (byte*)Module1.@new(12u);
        *(int*)data = (int)Module1.@new(64u);
        *(int*)(data + 8) = 2;
        std.aar* shared = New<std.aar>();
        std.aar* empty = New<std.aar>();
        *(int*)((byte*)shared + 20) = (int)data;

        // The node's _bstr_t is at +20: releasing the node drops the count from 2 to 1 and frees
        // the node; a node with a null _bstr_t is freed as well.
        Module1.ReleaseNewNode((std.aaa*)null, shared);
        Assert.Equal(1, *(int*)(data + 8));
        AssertFreed(shared, sizeof(std.aar));
        Module1.ReleaseNewNode((std.aaa*)null, empty);
        AssertFreed(empty, sizeof(std.aar));

        std.ach* inner = New<std.ach>();
        *(int*)((byte*)inner + 4) = (int)data;
        // The _bstr_t at +4 of inner takes the count from 1 to 0, and the data block must be the
        // last block freed.
        Module1.ReleaseInner(inner);
        AssertFreed(data, 12);
    }

    [Fact]
    public void DestroyAndDeleteFreesTheRecordOnlyWithBitZero()
    {
        Wrappers.fy.fz* kept = New<Wrappers.fy.fz>();
        Wrappers.fy.fz* deleted = New<Wrappers.fy.fz>();

        // With bit 0 clear the record is returned and kept, so a fresh allocation of that size
        // gets another block.
        Assert.True(Module1.DestroyAndDelete(kept, 0u) == kept);
        Assert.NotEqual((IntPtr)kept, (IntPtr)New<Wrappers.fy.fz>());
        Module1.DestroyAndDelete(deleted, 1u);
        AssertFreed(deleted, sizeof(Wrappers.fy.fz));
    }

    [Fact]
    public void RoundToRoundsHalfAwayFromZero()
    {
        // 1.25 and 2.5 are exact in binary, so these are true ties: rounding away from zero gives
        // 1.3, -1.3 and 3, where rounding half to even would give 1.2, -1.2 and 2.
        Assert.Equal(1.3, Module1.RoundTo(1.25, 1u));
        Assert.Equal(-1.3, Module1.RoundTo(-1.25, 1u));
        Assert.Equal(3.0, Module1.RoundTo(2.5, 0u));
    }

    [Fact]
    public void HandleHoldsTheDriverObjectUntilFreed()
    {
        gcroot* handle = New<gcroot>();
        PosnetThermalImpl driver = new PosnetThermalImpl();

        Module1.InitHandle(handle);
        Module1.SetTarget(handle, driver);

        Assert.Same(driver, Module1.GetTarget(handle));
        Module1.FreeHandle(handle);
        Assert.Equal(0, *(int*)handle);
    }

    /// <summary>
    /// Left and right point at the head, which marks a missing child; the color byte keeps its 0
    /// from allocation.
    /// </summary>
    private static T* Node<T>(void* head, T* node, int parent) where T : unmanaged
    {
        *(int*)node = *(int*)((byte*)node + 8) = (int)head;
        *(int*)((byte*)node + 4) = parent;
        return node;
    }

    [Fact]
    public void TreeKeyedByNumberFindsLowerBoundsAndErasesItsNodes()
    {
        std.aci* tree = New<std.aci>();
        Module1.InitTree(tree);
        std.acv* head = (std.acv*)*(int*)tree;
        // InitTree's head links to itself on all three sides and has its color and isnil bytes
        // both set to 1.
        Assert.Equal(new[] { (int)head, (int)head, (int)head }, new[] { 0, 4, 8 }.Select(o => *(int*)((byte*)head + o)));
        Assert.Equal(new byte[] { 1, 1 }, new[] { *((byte*)head + 12), *((byte*)head + 13) });
        std.acv*[] nodes = new std.acv*[3];
        int[] blocks = new int[4];
        // nodes[1] (key 2) is the root, with nodes[0] (key 1) on its left and nodes[2] (key 3) on
        // its right; the keys are doubles at +16.
        for (int i = 0; i < 3; i++)
        {
            nodes[i] = Node(head, Module1.AllocateNodes((std.acy*)tree, 1u), i == 1 ? (int)head : 0);
            *(double*)((byte*)nodes[i] + 16) = i + 1;
            blocks[i] = (int)nodes[i];
        }
        blocks[3] = (int)head;
        *(int*)((byte*)head + 4) = (int)nodes[1];
        *(int*)nodes[1] = (int)nodes[0];
        *(int*)((byte*)nodes[1] + 8) = (int)nodes[2];
        double* key = New<double>();

        *key = 1.5;
        // LowerBound gives the first node whose key is not less than the given one: 1.5 finds the
        // node with 2, 1 finds the node with 1, and 3.5, past every key, gives the head.
        Assert.True(Module1.LowerBound((std.aco*)tree, key) == nodes[1]);
        *key = 1;
        Assert.True(Module1.LowerBound((std.aco*)tree, key) == nodes[0]);
        *key = 3.5;
        Assert.True(Module1.LowerBound((std.aco*)tree, key) == head);
        std.adb* iterator = New<std.adb>();
        Assert.True(Module1.InitIterator(iterator, nodes[2], null) == iterator);
        Assert.Equal((int)nodes[2], *(int*)iterator);

        Module1.EraseSubtree((std.aco*)tree, nodes[1]);
        Module1.FreeHead((std.acx*)tree);

        // Erasing from the root and freeing the head must return all four 32-byte blocks, so four
        // new allocations get exactly those blocks in some order.
        int[] back = Enumerable.Range(0, 4).Select(i => (int)Module1.@new(32u)).ToArray();
        Assert.Equal(blocks.OrderBy(n => n), back.OrderBy(n => n));
    }

    [Fact]
    public void TreeKeyedByTextFindsLowerBoundsAndFreesItsHead()
    {
        std.acs* head = Module1.AllocateNodes((std.ada*)null, 1u);
        Node(head, head, (int)head);
        *((byte*)head + 13) = 1;
        std.acs* b = Node(head, Module1.AllocateNodes((std.ada*)null, 1u), (int)head);
        std.acs* d = Node(head, Module1.AllocateNodes((std.ada*)null, 1u), (int)b);
        Set(Str(b, 16), "b");
        Set(Str(d, 16), "d");
        *(int*)((byte*)b + 8) = (int)d;
        *(int*)((byte*)head + 4) = (int)b;
        std.acl* tree = New<std.acl>();
        *(int*)tree = (int)head;
        std.basic_string* key = New<std.basic_string>();

        // c finds d, the first key not less than it; e is past every key, so the head comes back.
        Set(key, "c");
        Assert.True(Module1.LowerBound(tree, key) == d);
        Set(key, "e");
        Assert.True(Module1.LowerBound(tree, key) == head);
        std.acz* iterator = New<std.acz>();
        Module1.InitIterator(iterator, b, null);
        Assert.Equal((int)b, *(int*)iterator);

        Module1.FreeHead((std.acu*)tree);
        AssertFreed(head, 44);
    }

    [Fact]
    public void AllocateNodesTakesTheLargeBlockPathAndThrowsOnOverflow()
    {
        Assert.True(Module1.AllocateNodes((std.acy*)null, 0u) == null);
        Assert.True(Module1.AllocateNodes((std.acy*)null, 200u) != null);
        // 2^27 nodes of 32 bytes come to exactly 2^32 bytes, and 97612894 nodes of 44 bytes come
        // to 40 bytes more; these are the smallest counts whose size no longer fits in 32 bits,
        // and both must throw.
        Assert.Throws<OutOfMemoryException>(() => (IntPtr)Module1.AllocateNodes((std.acy*)null, 134217728u));
        Assert.Throws<OutOfMemoryException>(() => (IntPtr)Module1.AllocateNodes((std.ada*)null, 97612894u));
    }
}
