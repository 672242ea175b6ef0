/// <summary>
/// A reusable piece of layout that fills a container.
/// </summary>
internal abstract class ComponentDefinition
{
    public abstract void Compose(ILayoutContainer container);
}
