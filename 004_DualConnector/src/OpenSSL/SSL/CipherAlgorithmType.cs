/*
 * Lists cipher algorithms with fixed values, from 0 for None to 13 for Aes256. Aes sits apart from
 * its three key-size variants.
 */
namespace OpenSSL.SSL
{
    /// <summary>
    /// Represent known cipher algorithms.
    /// </summary>
    public enum CipherAlgorithmType
    {
        None = 0,
        Rc2 = 1,
        Rc4 = 2,
        Des = 3,
        Idea = 4,
        Fortezza = 5,
        Camellia128 = 6,
        Camellia256 = 7,
        Seed = 8,
        TripleDes = 9,
        Aes = 10,
        Aes128 = 11,
        Aes192 = 12,
        Aes256 = 13
    }
}
