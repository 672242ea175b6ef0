/*
 * Base type for functions that map input numbers to output numbers, plus a factory that builds one
 * from a PDF function dictionary. Create checks its arguments, and createFunction reads Domain,
 * FunctionType and, where needed, Range. It then hands off to the sampled, exponential or
 * PostScript builder. Sampled and PostScript functions must be streams and read their decoded
 * data. Structural errors are recorded in DocumentProblems and thrown as PdfException, while an
 * unknown type is recorded and yields null.
 */
using System;

using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Functions
{
    abstract class Function
    {
        /// <summary>
        /// Number of values each Calculate call returns.
        /// </summary>
        public abstract int OutputCount { get; }

        public abstract double[] Calculate(params double[] input);

        public static Function Create(PdfDictionaryImpl dict, ICore provider, DocumentProblems problems)
        {
            if (dict == null)
                throw new ArgumentNullException("dict");

            if (provider == null)
                throw new ArgumentNullException("provider");

            if (problems == null)
                throw new ArgumentNullException("problems");

            return createFunction(dict, provider, problems);
        }

        private static Function createFunction(PdfDictionaryImpl dict, ICore provider, DocumentProblems problems)
        {
            // Domain is always required. Range is required too, except for the exponential type,
            // whose constructor accepts null.
            double[] domain = parseRequiredArrayOfNumbers(dict, "Domain", provider, problems);
            // The number is truncated to int before the enum cast, so a value such as 2.7 is
            // treated as 2.
            FunctionType functionType = (FunctionType)(int)dict.GetRequiredNumber("FunctionType", provider, problems);
            double[] range = null;
            if (functionType != FunctionType.ExponentialInterpolation || dict.ContainsKey("Range"))
                range = parseRequiredArrayOfNumbers(dict, "Range", provider, problems);
            if (functionType == FunctionType.Sampled)
                return createSampledFunction(domain, range, dict, provider, problems);
            else if (functionType == FunctionType.ExponentialInterpolation)
                return createExponentialInterpolation(domain, range, dict, provider, problems);
            else if (functionType == FunctionType.PostScriptCalculator)
                return createPostScriptCalculator(domain, range, dict, provider, problems);

            // Any other type value ends here, and callers must handle the null result.
            problems.Add(dict, "Unsupported function type.");
            return null;
        }

        /// <summary>
        /// A sampled function's samples come from the decoded stream data. A dictionary that is not
        /// a stream is reported with its id, and parsing then stops with an exception.
        /// </summary>
        private static Function createSampledFunction(double[] domain, double[] range, PdfDictionaryImpl dict, ICore provider, DocumentProblems problems)
        {
            if (!dict.IsStream)
            {
                problems.Add("{0} : {1}", dict.GetIdString(), "Is not a dictionary stream object");
                throw new PdfException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");
            }

            PdfStreamImpl stream = (PdfStreamImpl)dict;
            VirtualStream data = stream.GetDecodedStream(provider, problems);
            return new SampledFunction(domain, range, provider, dict, data, problems);
        }

        private static Function createExponentialInterpolation(
            double[] domain, double[] range, PdfDictionaryImpl dict, ICore provider, DocumentProblems problems)
        {
            double[] c0 = parseRequiredArrayOfNumbers(dict, "C0", provider, problems);
            double[] c1 = parseRequiredArrayOfNumbers(dict, "C1", provider, problems);
            // N is the exponent. The lengths of C0 and C1 are checked by the
            // ExponentialInterpolation constructor, which throws ArgumentException, not
            // PdfException, when they differ.
            double n = dict.GetRequiredNumber("N", provider, problems);
            return new ExponentialInterpolation(n, c0, c1, domain, range);
        }

        private static Function createPostScriptCalculator(
            double[] domain, double[] range, PdfDictionaryImpl dict, ICore provider, DocumentProblems problems)
        {
            if (!dict.IsStream)
            {
                problems.Add("{0} : {1}", dict.GetIdString(), "Is not a dictionary stream object");
                throw new PdfException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");
            }

            // The program text is the decoded stream, which PostScriptCalculator tokenizes in its
            // constructor.
            PdfStreamImpl stream = (PdfStreamImpl)dict;
            VirtualStream data = stream.GetDecodedStream(provider, problems);
            return new PostScriptCalculator(domain, range, data, problems);
        }

        /// <summary>
        /// Reads a required entry, resolves it to an array through the provider and converts its
        /// items to doubles. A value that is not an array is reported with its id and thrown as
        /// PdfException.
        /// </summary>
        private static double[] parseRequiredArrayOfNumbers(PdfDictionaryImpl dict, string key, ICore provider, DocumentProblems problems)
        {
            PdfObjectImpl array = dict.GetRequired(key, problems);
            PdfArrayImpl arrayObj = provider.GetArray(array);
            if (arrayObj == null)
            {
                problems.Add("{0} : {1}", array.GetIdString(), "Is not an array object");
                throw new PdfException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");
            }

            return arrayObj.ToDoubles(provider);
        }
    }
}
