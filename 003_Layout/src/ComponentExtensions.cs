/*
 * Lets a component definition compose its content into a fresh empty child of the container. When
 * a debugger is attached, a NamedNode carrying the component's runtime type name is placed in
 * between.
 */
using System;
using System.Diagnostics;

static class ComponentExtensions
{
    public static void AddComponent<T>(this ILayoutContainer self, T content) where T : ComponentDefinition
    {
        self.AddComponentCore(content, null);
    }

    public static void AddNewComponent<T>(this ILayoutContainer self) where T : ComponentDefinition, new()
    {
        self.AddComponentCore(new T(), null);
    }

    private static void AddComponentCore<T>(this ILayoutContainer self, T value, Action<ComponentHolder<T>> applyProperties = null) where T : ComponentDefinition
    {
        var container = new ComponentHolder<T>(value);
        if (applyProperties != null)
            applyProperties(container);

        if (Debugger.IsAttached)
            self = self.NamedWithFlag(value.GetType().Name, false);

        // AddEmpty gives the component its own slot, so its content nests under the container or
        // the debugger name node.
        value.Compose(self.AddEmpty());
    }
}
