/*
 * Turns flags on for a FlagNode. A container that already is one is updated in place; otherwise a
 * new node is created, flagged and attached as the child.
 */
using System;

static class FlagExtensions
{
    public static ILayoutContainer WithBothFlags(this ILayoutContainer self)
    {
        // The node returned by WithFlagOne is reused by WithFlagTwo, so both flags end up on one
        // node.
        return self.WithFlagOne().WithFlagTwo();
    }

    public static ILayoutContainer WithFlagOne(this ILayoutContainer self)
    {
        return self.SetFlag(container => container.FlagOne = true);
    }

    public static ILayoutContainer WithFlagTwo(this ILayoutContainer self)
    {
        return self.SetFlag(container => container.FlagTwo = true);
    }

    private static FlagNode SetFlag(this ILayoutContainer self, Action<FlagNode> action)
    {
        var container = self as FlagNode ?? new FlagNode(self.Context);
        action(container);
        return self.AttachChild(container);
    }
}
