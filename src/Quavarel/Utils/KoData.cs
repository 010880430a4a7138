using UnityEngine;
using PlayFab.Json;
using System.Runtime.InteropServices;


namespace Quavarel.Utils
{
    //=====================================


    //Systems level helper types and methods for programming for clarity and succicenct
    //that do not have a Unity dependency




    [StructLayout( LayoutKind.Explicit )]
    public struct KoDataUnion32
    {
        /// <summary>
        /// All three fields share offset 0, so writing one reinterprets the same four bytes as the
        /// others: float32 = 1f reads back as sint32 = 1065353216.
        /// </summary>
        [FieldOffset( 0 )]
        public int sint32;
        [FieldOffset( 0 )]
        public uint uint32;
        [FieldOffset( 0 )]
        public float float32;
    }

    [StructLayout( LayoutKind.Explicit )]
    public struct KoDataUnion64
    {
        [FieldOffset( 0 )]
        public long sint64;
        [FieldOffset( 0 )]
        public ulong uint64;
        [FieldOffset( 0 )]
        public double float64;
    }
}    //end of Quavarel.Utils namespace
