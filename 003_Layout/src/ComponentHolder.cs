/// <summary>
/// Holds a component while it is added to a container.
/// </summary>
internal sealed class ComponentHolder<T> where T : ComponentDefinition
{
    public ComponentHolder(T component)
    {
        Component = component;
    }

    public T Component { get; }
}
