/*
 * Each call fills a fresh text builder, either through the handler or with a single span, then
 * lays it out into the container. AddSpan returns that span's builder.
 */
using System;

static class TextOps
{
    public static void AddText(this ILayoutContainer self, Action<TextLayoutBuilder> handler)
    {
        var builder = new TextLayoutBuilder(self.Context);
        handler(builder);
        builder.Layout(self);
    }

    public static TextSpanBuilder AddSpan(this ILayoutContainer self, string text)
    {
        var builder = new TextLayoutBuilder(self.Context);
        TextSpanBuilder span = builder.AddText(text);
        builder.Layout(self);
        return span;
    }
}
