/*
 * Contract for checking a single value of type T.
 */
namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal interface ICollectionValueChecker<T>
    {
        void CheckValue(T value);
    }
}
