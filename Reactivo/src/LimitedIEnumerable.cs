/// <summary>
/// A host hands out an untyped IValueProvider. A typed sequence adds GetEnumerator, which returns a
/// cursor whose GetValue hides the object-returning one with a T result and which also has Commit.
/// </summary>
internal interface IProviderHost
{
    IValueProvider GetSource();
}

internal interface IProviderSequence<T> : IProviderHost
{
    IProviderCursor<T> GetEnumerator();
}
internal interface IValueProvider
{
    bool IsActive();

    object GetValue();

    void Reset();
}
internal interface IProviderCursor<T> : IValueProvider, IFlushable
{
    new T GetValue();
}
internal interface IFlushable
{
    void Commit();
}
