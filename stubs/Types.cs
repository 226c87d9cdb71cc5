using System.Runtime.InteropServices;

// Stand-in for the MSVC STL types Module1 names (std::string, std::vector, tree, list, allocator and
// iterator types), vcclr.h's gcroot and comutil's _bstr_t: opaque structs of their native sizes,
// read at byte offsets. Sizes that no file gives are the plainest: 1 for an empty type.
namespace std
{
    // std::string: a 16-byte buffer (or a pointer to a heap buffer) at 0, size at 16, capacity at 20.
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct basic_string { }

    // std::vector: first, last and end pointers.
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct hw { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct ut { }

    // A pair of ChequeSale pointers, and element ranges (first at 0, last at 4).
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct pair { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct abp { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct abq { }

    // Tree nodes: left 0, parent 4, right 8, color byte 12, isnil byte 13, value from 16.
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct acv { }
    [StructLayout(LayoutKind.Sequential, Size = 44)] internal struct acs { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct aar { }
    [StructLayout(LayoutKind.Sequential, Size = 20)] internal struct aao { }
    [StructLayout(LayoutKind.Sequential, Size = 20)] internal struct kg { }

    // Trees: head node pointer at 0, size at 4.
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct aci { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct aco { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct acl { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct acx { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct acu { }

    // Iterators: the node pointer at 0.
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct acz { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct adb { }

    // The value a kg node holds, a list node, and an int with a _bstr_t.
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ir { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct aau { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ach { }

    // Allocators, containers and proxies that Module1 only passes on.
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct acy { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct ada { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct act { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct acw { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct aaq { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct zz { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct aat { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct aaa { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct abb { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct abc { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct abr { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct abs { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct aaw { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct abe { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct ki { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct kp { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct iu { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct ml { }

    internal struct forward_iterator_tag
    {
    }
}

// vcclr.h's gcroot: one GCHandle value.
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct gcroot
{
}

// comutil's _bstr_t: one pointer to its reference-counted Data_t (wide string 0, narrow string 4, count 8).
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct _bstr_t
{
}
