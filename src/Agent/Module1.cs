/*
 * Provides helpers that work on native structures reached by raw byte offsets, so every offset
 * must match the layout of the type it reads. It contains a three-way partition and heap routines
 * that order Protocol.ChequeSale records by the string at byte offset 56, member-wise copy
 * routines for several protocol record types, node and range cleanup, and red-black-style tree
 * lookups. It also holds wrappers that keep a managed object reachable through a GCHandle stored
 * in native memory. The sort helpers call each other in a fixed chain: PartitionByMedianGuess
 * calls GuessMedian, which calls MedianOfThree, and PopHeapHoleByIndex ends by calling
 * PushHeapByIndex. Each sort routine comes in two overloads that differ only in the _Pred type and
 * run the same steps.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using Wrappers;

internal partial class Module1
{
    /// <summary>
    /// Three-way partitions the non-empty range [_First, _Last) around a pivot placed at _Mid by
    /// GuessMedian, and writes the bounds of the run of pivot-equal keys into a. During the main
    /// loop the range splits into five zones: unscanned [_First, _Glast), less [_Glast, _Pfirst),
    /// equal [_Pfirst, _Plast), greater [_Plast, _Gfirst) and unscanned [_Gfirst, _Last). Two keys
    /// count as equal when CompareStrings returns at most zero in both orders. Example: keys B A B
    /// C B end as A B B B C with the equal run [1, 4).
    /// </summary>
    internal static unsafe std.pair* PartitionByMedianGuess(std.pair* a, Protocol.ChequeSale* _First, Protocol.ChequeSale* _Last, o.__l40.zn _Pred)
    {
        Protocol.ChequeSale* _Pfirst;
        Protocol.ChequeSale* _Plast;
        Protocol.ChequeSale* _Gfirst;
        Protocol.ChequeSale* _Glast;
        Protocol.ChequeSale* _Prev;
        Protocol.ChequeSale* _Next;
        Protocol.ChequeSale* _Mid;
        // The middle index is half the length rounded down, e.g. 3 for both 6 and 7 elements.
        _Mid = _First + ((_Last - _First) >> 1);
        // GuessMedian takes the last element itself, not one past it, so the range must hold at
        // least one element or _First - 1 would be read.
        GuessMedian(_First, _Mid, _Last - 1, _Pred);
        // The equal run starts as the single pivot element at _Mid.
        _Pfirst = _Mid;
        _Plast = _Mid + 1;
        if (_First < _Mid)
        {
            _Prev = _Mid - 1;
            // Grows the equal run leftwards while the element just before it has the same key;
            // _Prev + 1 always equals _Pfirst here, and the loop stops once _Pfirst reaches
            // _First.
            while (CompareStrings((std.basic_string*)((byte*)(_Prev + 1) + 56), (std.basic_string*)((byte*)_Prev + 56)) <= 0 && CompareStrings((std.basic_string*)((byte*)_Prev + 56), (std.basic_string*)((byte*)(_Prev + 1) + 56)) <= 0)
            {
                _Pfirst -= 1;
                _Prev -= 1;
                if (_First >= _Pfirst)
                {
                    break;
                }
            }
        }

        if (_Plast < _Last)
        {
            _Next = _Plast;
            // Grows the run rightwards while the next element's key matches the pivot key at
            // _Pfirst, stopping at _Last.
            while (CompareStrings((std.basic_string*)((byte*)_Pfirst + 56), (std.basic_string*)((byte*)_Next + 56)) <= 0 && CompareStrings((std.basic_string*)((byte*)_Next + 56), (std.basic_string*)((byte*)_Pfirst + 56)) <= 0)
            {
                _Plast += 1;
                _Next += 1;
                if (_Plast >= _Last)
                {
                    break;
                }
            }
        }

        // Both scan cursors start at the edges of the equal run, so the less and greater zones
        // begin empty.
        _Gfirst = _Plast;
        _Glast = _Pfirst;
        while (true)
        {
            // Right scan: greater keys stay where they are, equal keys are swapped to _Plast to
            // extend the run, and the scan stops at the first key less than the pivot, which
            // belongs on the left.
            if (_Gfirst < _Last)
            {
                do
                {
                    if (CompareStrings((std.basic_string*)((byte*)_Gfirst + 56), (std.basic_string*)((byte*)_Pfirst + 56)) <= 0)
                    {
                        if (CompareStrings((std.basic_string*)((byte*)_Pfirst + 56), (std.basic_string*)((byte*)_Gfirst + 56)) > 0)
                        {
                            break;
                        }

                        // When _Plast already equals _Gfirst the equal element is already in
                        // place, so only the bound moves.
                        if (_Plast != _Gfirst)
                        {
                            SwapChequeSales(_Plast, _Gfirst);
                            _Plast += 1;
                        }
                        else
                        {
                            _Plast += 1;
                        }
                    }
                    _Gfirst += 1;
                }
                while (_Gfirst < _Last);
            }

            // Left scan, the mirror image: walks down from _Glast - 1, moves equal keys into the
            // run by lowering _Pfirst and swapping, skips less keys, and stops at the first key
            // greater than the pivot.
            if (_First < _Glast)
            {
                _Prev = _Glast - 1;
                do
                {
                    if (CompareStrings((std.basic_string*)((byte*)_Pfirst + 56), (std.basic_string*)((byte*)_Prev + 56)) <= 0)
                    {
                        if (CompareStrings((std.basic_string*)((byte*)_Prev + 56), (std.basic_string*)((byte*)_Pfirst + 56)) > 0)
                        {
                            break;
                        }

                        _Pfirst -= 1;
                        if (_Pfirst != _Prev)
                        {
                            SwapChequeSales(_Pfirst, _Prev);
                        }
                    }
                    _Glast -= 1;
                    _Prev -= 1;
                }
                while (_First < _Glast);
            }

            // The left side is fully scanned, so the less element found at _Gfirst has no partner
            // to swap with and must instead be moved left of the equal run, which shifts the run
            // one place right.
            if (_Glast == _First)
            {
                if (_Gfirst == _Last)
                {
                    break;
                }

                // If a greater zone exists, its first element is swapped out of _Plast so the
                // equal element at _Pfirst takes that slot; the next swap then puts the less
                // element at the old _Pfirst and the greater one at _Gfirst. With no greater zone
                // the first swap is skipped.
                if (_Plast != _Gfirst)
                {
                    SwapChequeSales(_Pfirst, _Plast);
                }
                _Plast += 1;
                SwapChequeSales(_Pfirst, _Gfirst);
                _Pfirst += 1;
                _Gfirst += 1;
            }
            else if (_Gfirst == _Last)
            {
                // Mirror case: the right side is fully scanned, so the greater element at _Glast -
                // 1 is rotated past the equal run, which shifts one place left.
                _Glast -= 1;
                _Pfirst -= 1;
                if (_Glast != _Pfirst)
                {
                    SwapChequeSales(_Glast, _Pfirst);
                }
                _Plast -= 1;
                SwapChequeSales(_Pfirst, _Plast);
            }
            else
            {
                // Both scans stopped on misplaced keys, a less one at _Gfirst and a greater one at
                // _Glast - 1, so one swap puts both into their zones.
                _Glast -= 1;
                SwapChequeSales(_Gfirst, _Glast);
                _Gfirst += 1;
            }
        }

        *(int*)a = (int)_Pfirst;
        *(int*)((byte*)a + 4) = (int)_Plast;
        // a now holds the start of the equal run in its first four bytes and its end in the next
        // four; everything before the start has a smaller key and everything from the end on a
        // greater one.
        return a;
    }

    /// <summary>
    /// Same partition as the overload above for the other _Pred type; its comparisons likewise read
    /// only the key string at offset 56, so a change to one overload has to be made to both.
    /// </summary>
    internal static unsafe std.pair* PartitionByMedianGuess(std.pair* a, Protocol.ChequeSale* _First, Protocol.ChequeSale* _Last, l.__l2.zo _Pred)
    {
        Protocol.ChequeSale* _Pfirst;
        Protocol.ChequeSale* _Plast;
        Protocol.ChequeSale* _Gfirst;
        Protocol.ChequeSale* _Glast;
        Protocol.ChequeSale* _Prev;
        Protocol.ChequeSale* _Next;
        Protocol.ChequeSale* _Mid;
        _Mid = _First + ((_Last - _First) >> 1);
        // The pivot choice and the run growth below follow the same steps and bounds as in the
        // first overload.
        GuessMedian(_First, _Mid, _Last - 1, _Pred);
        _Pfirst = _Mid;
        _Plast = _Mid + 1;
        if (_First < _Mid)
        {
            _Prev = _Mid - 1;
            while (CompareStrings((std.basic_string*)((byte*)(_Prev + 1) + 56), (std.basic_string*)((byte*)_Prev + 56)) <= 0 && CompareStrings((std.basic_string*)((byte*)_Prev + 56), (std.basic_string*)((byte*)(_Prev + 1) + 56)) <= 0)
            {
                _Pfirst -= 1;
                _Prev -= 1;
                if (_First >= _Pfirst)
                {
                    break;
                }
            }
        }

        if (_Plast < _Last)
        {
            _Next = _Plast;
            while (CompareStrings((std.basic_string*)((byte*)_Pfirst + 56), (std.basic_string*)((byte*)_Next + 56)) <= 0 && CompareStrings((std.basic_string*)((byte*)_Next + 56), (std.basic_string*)((byte*)_Pfirst + 56)) <= 0)
            {
                _Plast += 1;
                _Next += 1;
                if (_Plast >= _Last)
                {
                    break;
                }
            }
        }

        _Gfirst = _Plast;
        _Glast = _Pfirst;
        while (true)
        {
            // The scan, rotation and swap cases keep the same five-zone layout described for the
            // first overload.
            if (_Gfirst < _Last)
            {
                do
                {
                    if (CompareStrings((std.basic_string*)((byte*)_Gfirst + 56), (std.basic_string*)((byte*)_Pfirst + 56)) <= 0)
                    {
                        if (CompareStrings((std.basic_string*)((byte*)_Pfirst + 56), (std.basic_string*)((byte*)_Gfirst + 56)) > 0)
                        {
                            break;
                        }

                        if (_Plast != _Gfirst)
                        {
                            SwapChequeSales(_Plast, _Gfirst);
                            _Plast += 1;
                        }
                        else
                        {
                            _Plast += 1;
                        }
                    }
                    _Gfirst += 1;
                }
                while (_Gfirst < _Last);
            }

            if (_First < _Glast)
            {
                _Prev = _Glast - 1;
                do
                {
                    if (CompareStrings((std.basic_string*)((byte*)_Pfirst + 56), (std.basic_string*)((byte*)_Prev + 56)) <= 0)
                    {
                        if (CompareStrings((std.basic_string*)((byte*)_Prev + 56), (std.basic_string*)((byte*)_Pfirst + 56)) > 0)
                        {
                            break;
                        }

                        _Pfirst -= 1;
                        if (_Pfirst != _Prev)
                        {
                            SwapChequeSales(_Pfirst, _Prev);
                        }
                    }
                    _Glast -= 1;
                    _Prev -= 1;
                }
                while (_First < _Glast);
            }

            if (_Glast == _First)
            {
                if (_Gfirst == _Last)
                {
                    break;
                }

                if (_Plast != _Gfirst)
                {
                    SwapChequeSales(_Pfirst, _Plast);
                }
                _Plast += 1;
                SwapChequeSales(_Pfirst, _Gfirst);
                _Pfirst += 1;
                _Gfirst += 1;
            }
            else if (_Gfirst == _Last)
            {
                _Glast -= 1;
                _Pfirst -= 1;
                if (_Glast != _Pfirst)
                {
                    SwapChequeSales(_Glast, _Pfirst);
                }
                _Plast -= 1;
                SwapChequeSales(_Pfirst, _Plast);
            }
            else
            {
                _Glast -= 1;
                SwapChequeSales(_Gfirst, _Glast);
                _Gfirst += 1;
            }
        }

        *(int*)a = (int)_Pfirst;
        *(int*)((byte*)a + 4) = (int)_Plast;
        return a;
    }

    /// <summary>
    /// Copies every field of A_0 into a at fixed byte offsets: strings through AssignString, nested
    /// records through their own assign methods, a vector through AssignVector, and doubles, ints
    /// and bytes by plain copy. The heap routines move whole records through this method, and the
    /// sort key read by CompareStrings is the string at offset 56. Returns a so calls can be
    /// chained.
    /// </summary>
    internal static unsafe Protocol.ChequeSale* AssignChequeSale(Protocol.ChequeSale* a, Protocol.ChequeSale* A_0)
    {
        AssignString((std.basic_string*)((byte*)a + 8), (std.basic_string*)((byte*)A_0 + 8));
        AssignString((std.basic_string*)((byte*)a + 32), (std.basic_string*)((byte*)A_0 + 32));
        AssignString((std.basic_string*)((byte*)a + 56), (std.basic_string*)((byte*)A_0 + 56));
        *(double*)((byte*)a + 80) = *(double*)((byte*)A_0 + 80);
        *(double*)((byte*)a + 88) = *(double*)((byte*)A_0 + 88);
        *(int*)((byte*)a + 96) = *(int*)((byte*)A_0 + 96);
        *((byte*)a + 100) = *((byte*)A_0 + 100);
        AssignString((std.basic_string*)((byte*)a + 104), (std.basic_string*)((byte*)A_0 + 104));
        *(double*)((byte*)a + 128) = *(double*)((byte*)A_0 + 128);
        *(double*)((byte*)a + 136) = *(double*)((byte*)A_0 + 136);
        *(double*)((byte*)a + 144) = *(double*)((byte*)A_0 + 144);
        *(double*)((byte*)a + 152) = *(double*)((byte*)A_0 + 152);
        *(double*)((byte*)a + 160) = *(double*)((byte*)A_0 + 160);
        *(double*)((byte*)a + 168) = *(double*)((byte*)A_0 + 168);
        AssignString((std.basic_string*)((byte*)a + 176), (std.basic_string*)((byte*)A_0 + 176));
        AssignString((std.basic_string*)((byte*)a + 200), (std.basic_string*)((byte*)A_0 + 200));
        *((byte*)a + 224) = *((byte*)A_0 + 224);
        AssignString((std.basic_string*)((byte*)a + 228), (std.basic_string*)((byte*)A_0 + 228));
        AssignString((std.basic_string*)((byte*)a + 252), (std.basic_string*)((byte*)A_0 + 252));
        AssignString((std.basic_string*)((byte*)a + 276), (std.basic_string*)((byte*)A_0 + 276));
        // The Contractor block starting at byte 300 is copied by AssignContractor rather than
        // field by field here.
        AssignContractor((Protocol.Contractor*)((byte*)a + 300), (Protocol.Contractor*)((byte*)A_0 + 300));
        AssignString((std.basic_string*)((byte*)a + 376), (std.basic_string*)((byte*)A_0 + 376));
        AssignFfd12ChequeSaleData((Protocol.Ffd12ChequeSaleData*)((byte*)a + 400), (Protocol.Ffd12ChequeSaleData*)((byte*)A_0 + 400));
        AssignVector((std.hw*)((byte*)a + 452), (std.hw*)((byte*)A_0 + 452));
        AssignString((std.basic_string*)((byte*)a + 464), (std.basic_string*)((byte*)A_0 + 464));
        return a;
    }

    /// <summary>
    /// Assigns the three strings at offsets 4, 28 and 52; bytes 0 to 3 of a are left as they are.
    /// </summary>
    internal static unsafe Protocol.Contractor* AssignContractor(Protocol.Contractor* a, Protocol.Contractor* A_0)
    {
        AssignString((std.basic_string*)((byte*)a + 4), (std.basic_string*)((byte*)A_0 + 4));
        AssignString((std.basic_string*)((byte*)a + 28), (std.basic_string*)((byte*)A_0 + 28));
        AssignString((std.basic_string*)((byte*)a + 52), (std.basic_string*)((byte*)A_0 + 52));
        return a;
    }

    /// <summary>
    /// Copies the string at offset 4 and the int and byte fields after it; bytes 0 to 3 of a are
    /// left unchanged.
    /// </summary>
    internal static unsafe Protocol.Ffd12ChequeSaleData* AssignFfd12ChequeSaleData(Protocol.Ffd12ChequeSaleData* a, Protocol.Ffd12ChequeSaleData* A_0)
    {
        AssignString((std.basic_string*)((byte*)a + 4), (std.basic_string*)((byte*)A_0 + 4));
        *(int*)((byte*)a + 28) = *(int*)((byte*)A_0 + 28);
        *((byte*)a + 32) = *((byte*)A_0 + 32);
        *(int*)((byte*)a + 36) = *(int*)((byte*)A_0 + 36);
        *(int*)((byte*)a + 40) = *(int*)((byte*)A_0 + 40);
        *(int*)((byte*)a + 44) = *(int*)((byte*)A_0 + 44);
        return a;
    }

    /// <summary>
    /// Walks the elements between the pointers held in a's first two 32-bit words, begin at offset
    /// 0 and end at offset 4, handing each to DestroyAndDelete with flag 0; an empty range does
    /// nothing, and the storage holding the elements is not released here.
    /// </summary>
    internal static unsafe void DestroyRange(std.abp* a)
    {
        Protocol.FiscalRegisterPaymentTypeInfo* _Last;
        Protocol.FiscalRegisterPaymentTypeInfo* _First;
        _Last = (Protocol.FiscalRegisterPaymentTypeInfo*)*(int*)((byte*)a + 4);
        _First = (Protocol.FiscalRegisterPaymentTypeInfo*)*(int*)a;
        if (_First != _Last)
        {
            do
            {
                DestroyAndDelete(_First, 0u);
                _First += 1;
            }
            while (_First != _Last);
        }
    }

    /// <summary>
    /// Same walk over SupportedCommand elements, calling Destroy on each; the element storage
    /// itself stays allocated.
    /// </summary>
    internal static unsafe void DestroyRange(std.abq* a)
    {
        Protocol.SupportedCommand* _Last;
        Protocol.SupportedCommand* _First;
        _Last = (Protocol.SupportedCommand*)*(int*)((byte*)a + 4);
        _First = (Protocol.SupportedCommand*)*(int*)a;
        if (_First != _Last)
        {
            do
            {
                Destroy(_First);
                _First += 1;
            }
            while (_First != _Last);
        }
    }

    /// <summary>
    /// Returns the node's memory by forwarding to DeallocateNode; nothing stored inside the node is
    /// destroyed first.
    /// </summary>
    internal static unsafe void FreeNode(std.aaq* a, std.aao* _Pnode)
    {
        DeallocateNode((std.abb*)a, _Pnode);
    }

    internal static unsafe void ReleaseNewNode(std.zz* a, std.aao* _Newnode)
    {
        DeallocateNode((std.abb*)a, _Newnode);
    }

    internal static unsafe void FreeNode(std.aat* a, std.aar* _Pnode)
    {
        DeallocateNode((std.abc*)a, _Pnode);
    }

    /// <summary>
    /// Unlike the plain FreeNode, this also releases the value at byte 20 of the node (offset 4
    /// inside the part that starts at byte 16) before the node memory is freed.
    /// </summary>
    internal static unsafe void ReleaseNewNode(std.aaa* a, std.aar* _Newnode)
    {
        uint n;
        _bstr_t* pval;
        pval = (_bstr_t*)((byte*)_Newnode + 16 + 4);
        n = (uint)(*(int*)pval);
        // A zero value means there is nothing to release; otherwise the value is released and the
        // field zeroed so the node no longer refers to it.
        if (n != 0u)
        {
            ReleaseBstrData(n);
            *(int*)pval = 0;
        }
        DeallocateNode((std.abc*)a, _Newnode);
    }

    internal static unsafe void Destroy(std.abr* a)
    {
    }

    internal static unsafe void Destroy(std.abs* a)
    {
    }

    /// <summary>
    /// Places a median estimate of the keys from _First to _Last inclusive at _Mid. Above 40 it
    /// takes the median of three medians of triples spaced _Step apart, otherwise a single median
    /// of three. Example: _Size 100 gives _Step 12 and _Two_step 24, so triples start at _First,
    /// _Mid - 12 and _Last - 24, and the final call orders _First + 12, _Mid and _Last - 12, the
    /// middles of the outer triples.
    /// </summary>
    internal static unsafe void GuessMedian(Protocol.ChequeSale* _First, Protocol.ChequeSale* _Mid, Protocol.ChequeSale* _Last, o.__l40.zn _Pred)
    {
        int _Step;
        int _Two_step;
        Protocol.ChequeSale* _Mid_last;
        int _Size;
        // _Last is the last element, so _Size is the element count minus one.
        _Size = (int)(_Last - _First);
        if (40 < _Size)
        {
            // _Step is an eighth of the element count, rounded down.
            _Step = _Size + 1 >> 3;
            _Two_step = _Step << 1;
            MedianOfThree(_First, _First + _Step, _First + _Two_step, _Pred);
            MedianOfThree(_Mid - _Step, _Mid, _Mid + _Step, _Pred);
            _Mid_last = _Last - _Step;
            MedianOfThree(_Last - _Two_step, _Mid_last, _Last, _Pred);
            MedianOfThree(_First + _Step, _Mid, _Mid_last, _Pred);
        }
        else
        {
            MedianOfThree(_First, _Mid, _Last, _Pred);
        }
    }

    /// <summary>
    /// Fills the hole at _Hole in the heap of _Bottom elements at _First by moving the larger child
    /// up into the hole until the hole reaches a leaf, then lets PushHeapByIndex sift _Val up from
    /// there. Parents keep keys no smaller than their children. _Val must lie outside the cells
    /// written here, because it is read only after they are overwritten.
    /// </summary>
    internal static unsafe void PopHeapHoleByIndex(Protocol.ChequeSale* _First, int _Hole, int _Bottom, Protocol.ChequeSale* _Val, o.__l40.zn _Pred)
    {
        int _Top;
        int _Idx;
        int _Max_sequence_non_leaf;
        Protocol.ChequeSale* _Child;
        _Top = _Hole;
        _Idx = _Hole;
        // Every index below this has two children inside the heap; e.g. _Bottom 6 gives 2, and
        // node 2 has only child 5.
        _Max_sequence_non_leaf = _Bottom - 1 >> 1;
        if (_Hole < _Max_sequence_non_leaf)
        {
            do
            {
                // Takes the right child, then steps to the left one if its key is greater, so ties
                // promote the right child.
                _Idx = _Idx * 2 + 2;
                _Child = _First + _Idx;
                if (CompareStrings((std.basic_string*)((byte*)(_Child - 1) + 56), (std.basic_string*)((byte*)_Child + 56)) > 0)
                {
                    _Idx -= 1;
                }

                AssignChequeSale(_First + _Hole, _First + _Idx);
                _Hole = _Idx;
            }
            while (_Idx < _Max_sequence_non_leaf);
        }

        // With an even _Bottom the node at _Max_sequence_non_leaf has only a left child, at
        // _Bottom - 1, which must also move up if the hole stopped there.
        if (_Idx == _Max_sequence_non_leaf && _Bottom % 2 == 0)
        {
            AssignChequeSale(_First + _Hole, _First + _Bottom - 1);
            _Hole = _Bottom - 1;
        }

        // PushHeapByIndex receives the starting hole as _Top, so _Val rises no higher than where
        // the hole began.
        PushHeapByIndex(_First, _Hole, _Top, _Val, _Pred);
    }

    /// <summary>
    /// Same median selection as the overload above, including the 40 threshold and the _Step
    /// spacing.
    /// </summary>
    internal static unsafe void GuessMedian(Protocol.ChequeSale* _First, Protocol.ChequeSale* _Mid, Protocol.ChequeSale* _Last, l.__l2.zo _Pred)
    {
        int _Step;
        int _Two_step;
        Protocol.ChequeSale* _Mid_last;
        int _Size;
        _Size = (int)(_Last - _First);
        if (40 < _Size)
        {
            _Step = _Size + 1 >> 3;
            _Two_step = _Step << 1;
            MedianOfThree(_First, _First + _Step, _First + _Two_step, _Pred);
            MedianOfThree(_Mid - _Step, _Mid, _Mid + _Step, _Pred);
            _Mid_last = _Last - _Step;
            MedianOfThree(_Last - _Two_step, _Mid_last, _Last, _Pred);
            MedianOfThree(_First + _Step, _Mid, _Mid_last, _Pred);
        }
        else
        {
            MedianOfThree(_First, _Mid, _Last, _Pred);
        }
    }

    /// <summary>
    /// Same hole descent as the overload above; the last-child case for an even _Bottom applies
    /// here too.
    /// </summary>
    internal static unsafe void PopHeapHoleByIndex(Protocol.ChequeSale* _First, int _Hole, int _Bottom, Protocol.ChequeSale* _Val, l.__l2.zo _Pred)
    {
        int _Top;
        int _Idx;
        int _Max_sequence_non_leaf;
        Protocol.ChequeSale* _Child;
        _Top = _Hole;
        _Idx = _Hole;
        _Max_sequence_non_leaf = _Bottom - 1 >> 1;
        if (_Hole < _Max_sequence_non_leaf)
        {
            do
            {
                _Idx = _Idx * 2 + 2;
                _Child = _First + _Idx;
                if (CompareStrings((std.basic_string*)((byte*)(_Child - 1) + 56), (std.basic_string*)((byte*)_Child + 56)) > 0)
                {
                    _Idx -= 1;
                }

                AssignChequeSale(_First + _Hole, _First + _Idx);
                _Hole = _Idx;
            }
            while (_Idx < _Max_sequence_non_leaf);
        }

        if (_Idx == _Max_sequence_non_leaf && _Bottom % 2 == 0)
        {
            AssignChequeSale(_First + _Hole, _First + _Bottom - 1);
            _Hole = _Bottom - 1;
        }

        PushHeapByIndex(_First, _Hole, _Top, _Val, _Pred);
    }

    /// <summary>
    /// Runs Destroy on a and frees its memory only when bit 0 of A_0 is set, so passing 0 destroys
    /// in place; after freeing, the returned pointer no longer refers to live memory.
    /// </summary>
    internal static unsafe void* DestroyAndDelete(Wrappers.fy.fz* a, uint A_0)
    {
        Destroy(a);
        if ((A_0 & 1u) != 0u)
        {
            delete(a, (uint)sizeof(Wrappers.fy.fz));
        }

        return a;
    }

    /// <summary>
    /// Copies the leading bytes as a FiscalRegisterTaxItem through AssignFiscalRegisterTaxItem,
    /// then the byte and double fields at offsets 72 to 96 that follow them.
    /// </summary>
    internal static unsafe Protocol.CashRegisterVatData* AssignCashRegisterVatData(Protocol.CashRegisterVatData* a, Protocol.CashRegisterVatData* A_0)
    {
        AssignFiscalRegisterTaxItem((Protocol.FiscalRegisterTaxItem*)a, (Protocol.FiscalRegisterTaxItem*)A_0);
        *((byte*)a + 72) = *((byte*)A_0 + 72);
        *(double*)((byte*)a + 80) = *(double*)((byte*)A_0 + 80);
        *((byte*)a + 88) = *((byte*)A_0 + 88);
        *(double*)((byte*)a + 96) = *(double*)((byte*)A_0 + 96);
        return a;
    }

    /// <summary>
    /// Assigns two strings and the vector at offset 52; bytes 0 to 3 of a are left unchanged.
    /// </summary>
    internal static unsafe Protocol.SupportedCommand* AssignSupportedCommand(Protocol.SupportedCommand* a, Protocol.SupportedCommand* A_0)
    {
        AssignString((std.basic_string*)((byte*)a + 4), (std.basic_string*)((byte*)A_0 + 4));
        AssignString((std.basic_string*)((byte*)a + 28), (std.basic_string*)((byte*)A_0 + 28));
        AssignVector((std.ut*)((byte*)a + 52), (std.ut*)((byte*)A_0 + 52));
        return a;
    }

    /// <summary>
    /// Assigns the strings at offsets 8 and 40 and copies the double and the two single bytes;
    /// bytes 0 to 7 of a are not touched.
    /// </summary>
    internal static unsafe Protocol.FiscalRegisterTaxItem* AssignFiscalRegisterTaxItem(Protocol.FiscalRegisterTaxItem* a, Protocol.FiscalRegisterTaxItem* A_0)
    {
        AssignString((std.basic_string*)((byte*)a + 8), (std.basic_string*)((byte*)A_0 + 8));
        *(double*)((byte*)a + 32) = *(double*)((byte*)A_0 + 32);
        AssignString((std.basic_string*)((byte*)a + 40), (std.basic_string*)((byte*)A_0 + 40));
        *((byte*)a + 64) = *((byte*)A_0 + 64);
        *((byte*)a + 65) = *((byte*)A_0 + 65);
        return a;
    }

    internal static unsafe void FreeNode(std.aaw* a, std.aau* _Pnode)
    {
        DeallocateNode((std.abe*)a, _Pnode);
    }

    /// <summary>
    /// Copies the elements between the begin and end pointers held in _Right's first two 32-bit
    /// words into a through AssignRange with a forward-iterator tag; self-assignment returns a
    /// unchanged.
    /// </summary>
    internal static unsafe std.ut* AssignVector(std.ut* a, std.ut* _Right)
    {
        if (a != _Right)
        {
            std.forward_iterator_tag _Cat = default(std.forward_iterator_tag);
            AssignRange(a, *(int*)_Right, *(int*)((byte*)_Right + 4), _Cat);
        }

        return a;
    }

    internal static unsafe void FreeNode(std.ki* a, std.kg* _Pnode)
    {
        DeallocateNode((std.kp*)a, _Pnode);
    }

    /// <summary>
    /// Destroys the value stored at byte 16 of the node with flag 0, leaving its memory in place,
    /// and then frees the node itself.
    /// </summary>
    internal static unsafe void ReleaseNewNode(std.iu* a, std.kg* _Newnode)
    {
        DestroyAndDelete((std.ir*)((byte*)_Newnode + 16), 0u);
        DeallocateNode((std.kp*)a, _Newnode);
    }

    internal static unsafe void Destroy(std.ml* a)
    {
    }

    /// <summary>
    /// Sorts the three elements into ascending key order with at most three swaps, so the median
    /// ends at _Mid. _Firstkey points into _First's slot, not at a copy, so after a swap it reads
    /// the key now stored there. Example: keys C A B become A C B, then A B C, and the last check
    /// finds A not above B.
    /// </summary>
    internal static unsafe void MedianOfThree(Protocol.ChequeSale* _First, Protocol.ChequeSale* _Mid, Protocol.ChequeSale* _Last, o.__l40.zn _Pred)
    {
        std.basic_string* _Firstkey;
        _Firstkey = (std.basic_string*)((byte*)_First + 56);
        if (CompareStrings(_Firstkey, (std.basic_string*)((byte*)_Mid + 56)) > 0)
        {
            SwapChequeSales(_Mid, _First);
        }

        if (CompareStrings((std.basic_string*)((byte*)_Mid + 56), (std.basic_string*)((byte*)_Last + 56)) > 0)
        {
            SwapChequeSales(_Last, _Mid);
            if (CompareStrings(_Firstkey, (std.basic_string*)((byte*)_Mid + 56)) > 0)
            {
                SwapChequeSales(_Mid, _First);
            }
        }
    }

    /// <summary>
    /// Sifts _Val up from _Hole: while the parent's key is less than _Val's, the parent moves down
    /// into the hole and the hole climbs, stopping at _Top; _Val is then copied into the final
    /// hole. Example: hole 5 has parent 2, whose parent is 0.
    /// </summary>
    internal static unsafe void PushHeapByIndex(Protocol.ChequeSale* _First, int _Hole, int _Top, Protocol.ChequeSale* _Val, o.__l40.zn _Pred)
    {
        int _Idx;
        Protocol.ChequeSale* _Parent;
        std.basic_string* _Valkey;
        _Idx = _Hole - 1 >> 1;
        if (_Top < _Hole)
        {
            _Valkey = (std.basic_string*)((byte*)_Val + 56);
            do
            {
                _Parent = _First + _Idx;
                // An equal key stops the climb, so an equal parent stays above _Val.
                if (CompareStrings(_Valkey, (std.basic_string*)((byte*)_Parent + 56)) <= 0)
                {
                    break;
                }

                AssignChequeSale(_First + _Hole, _Parent);
                _Hole = _Idx;
                _Idx = _Idx - 1 >> 1;
            }
            while (_Top < _Hole);
        }

        AssignChequeSale(_First + _Hole, _Val);
    }

    /// <summary>
    /// Same three-element ordering as the overload above, with the same reading of _Firstkey
    /// through _First's slot.
    /// </summary>
    internal static unsafe void MedianOfThree(Protocol.ChequeSale* _First, Protocol.ChequeSale* _Mid, Protocol.ChequeSale* _Last, l.__l2.zo _Pred)
    {
        std.basic_string* _Firstkey;
        _Firstkey = (std.basic_string*)((byte*)_First + 56);
        if (CompareStrings(_Firstkey, (std.basic_string*)((byte*)_Mid + 56)) > 0)
        {
            SwapChequeSales(_Mid, _First);
        }

        if (CompareStrings((std.basic_string*)((byte*)_Mid + 56), (std.basic_string*)((byte*)_Last + 56)) > 0)
        {
            SwapChequeSales(_Last, _Mid);
            if (CompareStrings(_Firstkey, (std.basic_string*)((byte*)_Mid + 56)) > 0)
            {
                SwapChequeSales(_Mid, _First);
            }
        }
    }

    /// <summary>
    /// Same upward sift as the overload above, bounded by _Top.
    /// </summary>
    internal static unsafe void PushHeapByIndex(Protocol.ChequeSale* _First, int _Hole, int _Top, Protocol.ChequeSale* _Val, l.__l2.zo _Pred)
    {
        int _Idx;
        Protocol.ChequeSale* _Parent;
        std.basic_string* _Valkey;
        _Idx = _Hole - 1 >> 1;
        if (_Top < _Hole)
        {
            _Valkey = (std.basic_string*)((byte*)_Val + 56);
            do
            {
                _Parent = _First + _Idx;
                if (CompareStrings(_Valkey, (std.basic_string*)((byte*)_Parent + 56)) <= 0)
                {
                    break;
                }

                AssignChequeSale(_First + _Hole, _Parent);
                _Hole = _Idx;
                _Idx = _Idx - 1 >> 1;
            }
            while (_Top < _Hole);
        }

        AssignChequeSale(_First + _Hole, _Val);
    }

    /// <summary>
    /// Assigns the four strings at offsets 4, 28, 52 and 76; bytes 0 to 3 of a are left unchanged.
    /// </summary>
    internal static unsafe Protocol.RequiredParameter* AssignRequiredParameter(Protocol.RequiredParameter* a, Protocol.RequiredParameter* A_0)
    {
        AssignString((std.basic_string*)((byte*)a + 4), (std.basic_string*)((byte*)A_0 + 4));
        AssignString((std.basic_string*)((byte*)a + 28), (std.basic_string*)((byte*)A_0 + 28));
        AssignString((std.basic_string*)((byte*)a + 52), (std.basic_string*)((byte*)A_0 + 52));
        AssignString((std.basic_string*)((byte*)a + 76), (std.basic_string*)((byte*)A_0 + 76));
        return a;
    }

    /// <summary>
    /// Rounds Val to digits decimal places, halves away from zero: it scales by 10 to the power
    /// digits, adds or subtracts 0.5 by sign, truncates to int and divides back. Example: 1.236
    /// with 2 digits gives 123.6, 124.1, 124, then 1.24, and -1.236 gives -1.24. With 0 digits the
    /// factor is 1 and Val rounds to a whole number.
    /// </summary>
    internal static double RoundTo(double Val, uint digits)
    {
        double scaled;
        double _Factor;
        _Factor = 1d;
        for (uint i = digits; i != 0u; i--)
        {
            _Factor *= 10d;
        }
        scaled = _Factor * Val;
        return (int)((scaled >= 0.0) ? (scaled + 0.5) : (scaled - 0.5)) / _Factor;
    }

    /// <summary>
    /// Reads the handle value stored in the first four bytes of a, turns it back into a GCHandle
    /// and returns its target cast to the device implementation type; InitHandle must have run on a
    /// first.
    /// </summary>
    [SecuritySafeCritical()]
    internal static unsafe Brarovo.CashServer.Devices.CashRegisters.PosnetThermal.PosnetThermalImpl GetTarget(gcroot* a)
    {
        IntPtr _Intptr = new IntPtr(*(int*)a);
        GCHandle _Gch = (GCHandle)_Intptr;
        return (Brarovo.CashServer.Devices.CashRegisters.PosnetThermal.PosnetThermalImpl)_Gch.Target;
    }

    /// <summary>
    /// Replaces the target of the existing handle, so the handle value stored in a stays the same
    /// and only the referenced object changes.
    /// </summary>
    [SecurityCritical()]
    [DebuggerStepThrough()]
    internal static unsafe gcroot* SetTarget(gcroot* a, Brarovo.CashServer.Devices.CashRegisters.PosnetThermal.PosnetThermalImpl t)
    {
        IntPtr _Intptr = new IntPtr(*(int*)a);
        GCHandle _Gch = (GCHandle)_Intptr;
        _Gch.Target = t;
        return a;
    }

    /// <summary>
    /// Frees the handle and clears the stored value, after which GetTarget and SetTarget must not
    /// be used until InitHandle runs again.
    /// </summary>
    [DebuggerStepThrough()]
    [SecurityCritical()]
    internal static unsafe void FreeHandle(gcroot* a)
    {
        IntPtr _Intptr = new IntPtr(*(int*)a);
        GCHandle _Gch = (GCHandle)_Intptr;
        _Gch.Free();
        *(int*)a = 0;
    }

    /// <summary>
    /// Allocates a normal GCHandle with no target and stores its value in the first four bytes of
    /// a; SetTarget later gives it an object, and FreeHandle must release it or the handle stays
    /// allocated.
    /// </summary>
    [SecuritySafeCritical()]
    [DebuggerStepThrough()]
    internal static unsafe gcroot* InitHandle(gcroot* a)
    {
        IntPtr _Intptr = (IntPtr)GCHandle.Alloc(null);
        *(int*)a = (int)_Intptr.ToPointer();
        return a;
    }

    /// <summary>
    /// Clears both words of a, then stores the head node from AllocateHeadNode in the first word;
    /// the second word stays zero.
    /// </summary>
    internal static unsafe std.aci* InitTree(std.aci* a)
    {
        *(int*)a = 0;
        *(int*)((byte*)a + 4) = 0;
        *(int*)a = (int)AllocateHeadNode((std.acx*)a);
        return a;
    }

    /// <summary>
    /// Releases the value in the second word of a through ReleaseBstrData when it is non-zero; a
    /// zero value is left alone.
    /// </summary>
    internal static unsafe void ReleaseInner(std.ach* a)
    {
        uint _Ptr;
        _Ptr = (uint)(*(int*)((byte*)a + 4));
        if (_Ptr != 0u)
        {
            ReleaseBstrData(_Ptr);
        }
    }

    /// <summary>
    /// Frees the node whose pointer is stored in the first word of a.
    /// </summary>
    internal static unsafe void FreeHead(std.acu* a)
    {
        DeallocateNode((std.ada*)a, (std.acs*)*(int*)a);
    }

    internal static unsafe void FreeHead(std.acx* a)
    {
        DeallocateNode((std.acy*)a, (std.acv*)*(int*)a);
    }

    /// <summary>
    /// Frees every node under _Rootnode: for each node it recurses into the child at byte 8, then
    /// moves to the child at byte 0 and frees the node. A non-zero byte 13 marks the sentinel, so
    /// reaching it ends a branch and an empty subtree frees nothing.
    /// </summary>
    internal static unsafe void EraseSubtree(std.aco* a, std.acv* _Rootnode)
    {
        std.acv* _Trynode;
        _Trynode = _Rootnode;
        if (*((byte*)_Rootnode + 13) == 0)
        {
            do
            {
                EraseSubtree(a, (std.acv*)*(int*)((byte*)_Trynode + 8));
                _Trynode = (std.acv*)*(int*)_Trynode;
                // _Rootnode is freed only after both of its child pointers have been read.
                DeallocateNode((std.acy*)a, _Rootnode);
                _Rootnode = _Trynode;
            }
            while (*((byte*)_Trynode + 13) == 0);
        }
    }

    /// <summary>
    /// The iterator holds just the node pointer in its first word.
    /// </summary>
    internal static unsafe std.acz* InitIterator(std.acz* a, std.acs* _Pnode, std.act* _Plist)
    {
        *(int*)a = (int)_Pnode;
        return a;
    }

    internal static unsafe std.adb* InitIterator(std.adb* a, std.acv* _Pnode, std.acw* _Plist)
    {
        *(int*)a = (int)_Pnode;
        return a;
    }

    /// <summary>
    /// Allocates space for _Count nodes: requests of 4096 bytes or more go to AllocateLargeBlock,
    /// smaller non-zero ones to new, and a zero count returns null. Counts above the threshold do
    /// not use the computed product and request uint.MaxValue bytes from AllocateLargeBlock
    /// instead.
    /// </summary>
    internal static unsafe std.acs* AllocateNodes(std.ada* a, uint _Count)
    {
        uint n;
        void* result;
        n = _Count * (uint)sizeof(std.acs);
        if (97612893u < _Count)
        {
            n = uint.MaxValue;
            result = AllocateLargeBlock(n);
        }
        else if (n >= 4096u)
        {
            result = AllocateLargeBlock(n);
        }
        else if (n != 0u)
        {
            result = @new(n);
        }
        else
        {
            result = null;
        }

        return (std.acs*)result;
    }

    /// <summary>
    /// Same allocation rules as the overload above, with its own count threshold and node size.
    /// </summary>
    internal static unsafe std.acv* AllocateNodes(std.acy* a, uint _Count)
    {
        uint n;
        void* result;
        n = _Count * (uint)sizeof(std.acv);
        if (134217727u < _Count)
        {
            n = uint.MaxValue;
            result = AllocateLargeBlock(n);
        }
        else if (n >= 4096u)
        {
            result = AllocateLargeBlock(n);
        }
        else if (n != 0u)
        {
            result = @new(n);
        }
        else
        {
            result = null;
        }

        return (std.acv*)result;
    }

    /// <summary>
    /// Returns the first node whose key string at byte 16 is not less than _Keyval, or the head
    /// node in a's first word when every key is smaller. It starts at the root held at byte 4 of
    /// the head and goes to the child at byte 8 when the node's key is smaller; otherwise it
    /// records the node and goes to the child at byte 0. Example: keys B D F with C find D, and G
    /// returns the head.
    /// </summary>
    internal static unsafe std.acs* LowerBound(std.acl* a, std.basic_string* _Keyval)
    {
        std.acs* _Trynode;
        std.acs* _Wherenode;
        _Wherenode = (std.acs*)*(int*)a;
        _Trynode = (std.acs*)*(int*)((byte*)_Wherenode + 4);
        // A non-zero byte 13 marks the sentinel, so an empty tree returns the head at once.
        if (*((byte*)_Trynode + 13) == 0)
        {
            do
            {
                if (CompareStrings((std.basic_string*)((byte*)_Trynode + 16), _Keyval) < 0)
                {
                    _Trynode = (std.acs*)*(int*)((byte*)_Trynode + 8);
                }
                else
                {
                    _Wherenode = _Trynode;
                    _Trynode = (std.acs*)*(int*)_Trynode;
                }
            }
            while (*((byte*)_Trynode + 13) == 0);
        }

        return _Wherenode;
    }

    /// <summary>
    /// Releases the node memory with delete, passing the node size.
    /// </summary>
    internal static unsafe void DeallocateNode(std.acy* _Al, std.acv* _Ptr)
    {
        delete(_Ptr, (uint)sizeof(std.acv));
    }

    /// <summary>
    /// Same descent as the string overload, comparing the double at byte 16 with &lt; instead of
    /// CompareStrings.
    /// </summary>
    internal static unsafe std.acv* LowerBound(std.aco* a, double* _Keyval)
    {
        std.acv* _Trynode;
        std.acv* _Wherenode;
        _Wherenode = (std.acv*)*(int*)a;
        _Trynode = (std.acv*)*(int*)((byte*)_Wherenode + 4);
        if (*((byte*)_Trynode + 13) == 0)
        {
            do
            {
                if (*(double*)((byte*)_Trynode + 16) < *_Keyval)
                {
                    _Trynode = (std.acv*)*(int*)((byte*)_Trynode + 8);
                }
                else
                {
                    _Wherenode = _Trynode;
                    _Trynode = (std.acv*)*(int*)_Trynode;
                }
            }
            while (*((byte*)_Trynode + 13) == 0);
        }

        return _Wherenode;
    }
}
