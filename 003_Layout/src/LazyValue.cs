/// <summary>
/// A value created by its factory on first access; the value can also be set directly.
/// </summary>
internal sealed class LazyValue<T>
{
    private readonly ValueFactory.Create<T> factory;
    private bool created;
    private T value;

    public LazyValue(ValueFactory.Create<T> factory)
    {
        this.factory = factory;
    }

    public T Value
    {
        get
        {
            if (!created)
            {
                value = factory();
                created = true;
            }

            return value;
        }

        set
        {
            this.value = value;
            created = true;
        }
    }
}

/// <summary>
/// Factories for <see cref="LazyValue{T}"/>.
/// </summary>
internal static class ValueFactory
{
    public delegate T Create<T>();
}
