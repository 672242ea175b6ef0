using System;

/// <summary>
/// Something whose child nodes can be enumerated.
/// </summary>
internal interface ILayoutVisitable
{
    void ForEachChild(Action<LayoutNode> handler);
}
