using System;
using System.Runtime.InteropServices;

namespace DualConnector
{
    // Структуры и функции API

    // Данные BLOB
    struct CRYPT_DATA_BLOB
    {
        /// <summary>
        /// Byte count and pointer to unmanaged memory, laid out like the Win32 CRYPT_DATA_BLOB.
        /// </summary>
        public int cbData;
        public IntPtr pbData;
    }

    /// <summary>
    /// Параметры контейнера - по функции CryptGetProvParam
    /// </summary>
    struct CRYPT_KEY_PROV_INFO
    {
        /// <summary>
        /// Strings are marshalled as UTF-16 pointers, as the Win32 structure expects.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ContainerName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string ProvName;
        public uint ProvType;
        public uint Flags;
        public uint ProvParam;
        public IntPtr rgProvParam;
        public uint KeySpec;
    };
}
