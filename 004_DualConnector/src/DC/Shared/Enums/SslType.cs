/*
 * Two secure-transport choices by declaration order: TLS is 0, SSL3 is 1.
 */
namespace DC.Shared.Enums
{
    public enum SslType
    {
        TLS,
        SSL3
    }
}
