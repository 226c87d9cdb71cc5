// Stand-in for the MSVC STL members that Module1 calls: std::string compare, assign and release,
// std::vector assign, tree and list node release, and the head node of an empty tree.
internal partial class Module1
{
    internal static unsafe byte* StringData(std.basic_string* a)
    {
        return *(uint*)((byte*)a + 20) < 16u ? (byte*)a : (byte*)*(int*)a;
    }

    // std::string::compare: bytes as unsigned, then the shorter first.
    internal static unsafe int CompareStrings(std.basic_string* a, std.basic_string* b)
    {
        int _Lsize = *(int*)((byte*)a + 16);
        int _Rsize = *(int*)((byte*)b + 16);
        byte* _Left = StringData(a);
        byte* _Right = StringData(b);
        for (int i = 0; i < _Lsize && i < _Rsize; i++)
        {
            if (_Left[i] != _Right[i])
            {
                return _Left[i] - _Right[i];
            }
        }

        return _Lsize - _Rsize;
    }

    // std::string::operator=: inline up to 15 bytes, else in a heap buffer.
    internal static unsafe std.basic_string* AssignString(std.basic_string* a, std.basic_string* b)
    {
        uint n;
        byte* _Ptr;
        if (a != b)
        {
            n = *(uint*)((byte*)b + 16);
            // Unlike MSVC's std::string, which reuses a heap buffer that is large enough and may
            // round capacity up, this stub allocates a new buffer for every value of 16 bytes or
            // more and sets capacity to exactly its length.
            _Ptr = n < 16u ? (byte*)a : (byte*)@new(n + 1u);
            ReleaseString(a);
            for (uint i = 0; i < n; i++)
            {
                _Ptr[i] = StringData(b)[i];
            }
            _Ptr[n] = 0;
            if (n >= 16u)
            {
                *(int*)a = (int)_Ptr;
            }
            *(uint*)((byte*)a + 16) = n;
            *(uint*)((byte*)a + 20) = n < 16u ? 15u : n;
        }

        return a;
    }

    // std::string's destructor: frees the heap buffer and leaves an empty string.
    internal static unsafe void ReleaseString(std.basic_string* a)
    {
        uint _Cap = *(uint*)((byte*)a + 20);
        if (_Cap >= 16u)
        {
            delete((void*)*(int*)a, _Cap + 1u);
        }
        // All 24 bytes are zeroed, so capacity reads 0 here, where MSVC's std::string leaves 15
        // after freeing its buffer.
        for (int i = 0; i < 24; i += 4)
        {
            *(int*)((byte*)a + i) = 0;
        }
    }

    internal static unsafe void AssignRange(std.ut* a, int _First, int _Last, std.forward_iterator_tag _Cat)
    {
        AssignElements((int*)a, _First, _Last, (uint)sizeof(Protocol.RequiredParameter));
    }

    internal static unsafe std.hw* AssignVector(std.hw* a, std.hw* _Right)
    {
        if (a != _Right)
        {
            AssignElements((int*)a, *(int*)_Right, *(int*)((byte*)_Right + 4), (uint)sizeof(Protocol.CashRegisterVatData));
        }

        return a;
    }

    // std::vector::assign(first, last) of RequiredParameter (100 bytes) or CashRegisterVatData (104 bytes).
    internal static unsafe void AssignElements(int* a, int _First, int _Last, uint size)
    {
        uint _Newsize = (uint)(_Last - _First) / size;
        uint _Oldsize = (uint)(a[1] - a[0]) / size;
        if (_Newsize > (uint)(a[2] - a[0]) / size)
        {
            DestroyElements(a[0], a[1], size);
            delete((void*)a[0], (uint)(a[2] - a[0]));
            a[0] = (int)@new(_Newsize * size);
            a[2] = a[0] + (int)(_Newsize * size);
            _Oldsize = 0;
        }
        else if (_Newsize < _Oldsize)
        {
            DestroyElements(a[0] + (int)(_Newsize * size), a[1], size);
        }

        for (uint i = 0; i < _Newsize; i++)
        {
            byte* _Dest = (byte*)a[0] + i * size;
            byte* _Src = (byte*)_First + i * size;
            if (i >= _Oldsize)
            {
                *(int*)_Dest = *(int*)_Src;
            }
            if (size == sizeof(Protocol.RequiredParameter))
            {
                AssignRequiredParameter((Protocol.RequiredParameter*)_Dest, (Protocol.RequiredParameter*)_Src);
            }
            else
            {
                AssignCashRegisterVatData((Protocol.CashRegisterVatData*)_Dest, (Protocol.CashRegisterVatData*)_Src);
            }
        }
        a[1] = a[0] + (int)(_Newsize * size);
    }

    internal static unsafe void DestroyElements(int _First, int _Last, uint size)
    {
        for (byte* p = (byte*)_First; p < (byte*)_Last; p += size)
        {
            if (size == sizeof(Protocol.RequiredParameter))
            {
                ReleaseString((std.basic_string*)(p + 4));
                ReleaseString((std.basic_string*)(p + 28));
                ReleaseString((std.basic_string*)(p + 52));
                ReleaseString((std.basic_string*)(p + 76));
            }
            else
            {
                ReleaseString((std.basic_string*)(p + 8));
                ReleaseString((std.basic_string*)(p + 40));
            }
        }
    }

    internal static unsafe void DeallocateNode(std.abb* a, std.aao* _Ptr)
    {
        delete(_Ptr, (uint)sizeof(std.aao));
    }

    internal static unsafe void DeallocateNode(std.abc* a, std.aar* _Ptr)
    {
        delete(_Ptr, (uint)sizeof(std.aar));
    }

    internal static unsafe void DeallocateNode(std.abe* a, std.aau* _Ptr)
    {
        delete(_Ptr, (uint)sizeof(std.aau));
    }

    internal static unsafe void DeallocateNode(std.kp* a, std.kg* _Ptr)
    {
        delete(_Ptr, (uint)sizeof(std.kg));
    }

    internal static unsafe void DeallocateNode(std.ada* a, std.acs* _Ptr)
    {
        delete(_Ptr, (uint)sizeof(std.acs));
    }

    // The head node of an empty double-keyed tree.
    internal static unsafe std.acv* AllocateHeadNode(std.acx* a)
    {
        std.acv* _Pnode;
        _Pnode = AllocateNodes((std.acy*)a, 1u);
        *(int*)_Pnode = (int)_Pnode;
        *(int*)((byte*)_Pnode + 4) = (int)_Pnode;
        *(int*)((byte*)_Pnode + 8) = (int)_Pnode;
        *((byte*)_Pnode + 12) = 1;
        *((byte*)_Pnode + 13) = 1;
        return _Pnode;
    }

    // _bstr_t::Data_t::Release: drop one reference, and at zero free its strings and itself.
    internal static unsafe void ReleaseBstrData(uint n)
    {
        byte* _Data = (byte*)n;
        *(int*)(_Data + 8) -= 1;
        if (*(int*)(_Data + 8) == 0)
        {
            // Both strings go to this heap's delete, whereas comutil frees the wide string with
            // SysFreeString and the narrow one with delete[].
            delete((void*)*(int*)_Data, 0u);
            delete((void*)*(int*)(_Data + 4), 0u);
            delete(_Data, 12u);
        }
    }
}
