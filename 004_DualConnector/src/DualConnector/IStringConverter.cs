/*
 * Contract that converts a string to Windows-1251 bytes in a caller-supplied buffer of stated
 * length.
 */
using System.Runtime.InteropServices;

namespace DualConnector
{
    [Guid("F302F9A3-10A5-4E59-AC33-73EA4BFDCF0A")]
    public interface IStringConverter
    {
        int Get1251Bytes(string source,
            [Out] byte[] result,
            int lengthOfResult);

    }
}
