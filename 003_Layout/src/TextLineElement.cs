/*
 * Pairs a LineItem with its LineMeasurement as one immutable value, with value equality, hashing
 * and a readable text form. ToString wraps the PrintMembers output in braces. The == and !=
 * operators and both Equals overloads compare the two properties through their default equality
 * comparers, and GetHashCode combines the same two hashes, so equal values hash alike.
 */
using System;
using System.Collections.Generic;
using System.Text;

readonly struct TextLineElement : IEquatable<TextLineElement>
{
    public TextLineElement(LineItem item, LineMeasurement measurement)
    {
        Item = item;
        Measurement = measurement;
    }

    public LineItem Item { get; }

    public LineMeasurement Measurement { get; }

    public override string ToString()
    {
        StringBuilder s = new StringBuilder();
        s.Append("TextLineElement");
        s.Append(" { ");
        // PrintMembers always returns true, so a space always comes before the closing brace,
        // giving "TextLineElement { Item = …, Measurement = … }".
        if (PrintMembers(s))
            s.Append(' ');

        s.Append('}');
        return s.ToString();
    }

    bool PrintMembers(StringBuilder s)
    {
        s.Append("Item = ");
        s.Append(Item);
        s.Append(", Measurement = ");
        s.Append(Measurement);
        return true;
    }

    public static bool operator !=(TextLineElement left, TextLineElement right)
        => !(left == right);

    public static bool operator ==(TextLineElement left, TextLineElement right)
        => left.Equals(right);

    /// <summary>
    /// The first hash is scaled before the second is added, so the two hashes don't simply cancel
    /// or commute; the arithmetic wraps on overflow in the default unchecked context.
    /// </summary>
    public override int GetHashCode()
        => EqualityComparer<LineItem>.Default.GetHashCode(Item) * -1521134295 +
            EqualityComparer<LineMeasurement>.Default.GetHashCode(Measurement);

    /// <summary>
    /// Null or a boxed value of any other type gives false.
    /// </summary>
    public override bool Equals(object obj) => obj is TextLineElement element && Equals(element);

    public bool Equals(TextLineElement other)
        => EqualityComparer<LineItem>.Default.Equals(Item, other.Item) &&
            EqualityComparer<LineMeasurement>.Default.Equals(Measurement, other.Measurement);
}
