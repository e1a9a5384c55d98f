namespace DC.Shared.Enums
{
    /// <summary>
    /// Коды операций SA, которые библиотека запускает сама
    /// </summary>
    public enum ESAOperations
    {
        EPRINTING = 41
    }
}
