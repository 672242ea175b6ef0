/*
 * Base for builders that hand out a lazily created element and forward style changes to a
 * callback. Each ApplyStyle merges the given style over the accumulated currentStyle and passes
 * the merged result to styleAction, so a later style overrides an earlier one.
 */
using System;

internal abstract class ElementBase<T> where T : class
{
    private readonly DocumentContext document;
    private readonly Action<TextStyleModel> styleAction;
    private readonly LazyValue<T> element;

    private TextStyleModel currentStyle;

    protected abstract T CreateElement();

    protected ElementBase(DocumentContext document, Action<TextStyleModel> styleAction)
    {
        currentStyle = TextStyleModel.Default;
        this.document = document;
        this.styleAction = styleAction;
        element = new LazyValue<T>(CreateElement);
    }

    public T Element => element.Value;
    public void ApplyStyle(TextStyleModel style)
    {
        // A style from another DocumentContext is rejected before any merge, so currentStyle and
        // the callback stay unchanged when this throws.
        if (!style.IsValidFor(document))
        {
            throw new ArgumentException("The specified object is from another document and can not be used in this document.", nameof(style));
        }

        currentStyle = currentStyle.MergeOverriding(style);
        styleAction(currentStyle);
    }

    public void ApplyStyleFrom(Func<TypographyModel, TextStyleModel> func)
    {
        TextStyleModel style = func.Invoke(document.Decorations);
        ApplyStyle(style);
    }
}
