using System;

using BitMiracle.Quaralix.Pdf.Internal.Functions;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// A PDF function: numbers in, numbers out, as colour spaces and shadings use them.
    /// </summary>
    public abstract partial class PdfFunction
    {
        private readonly FunctionImpl m_function;

        internal PdfFunction(FunctionImpl function)
        {
            if (function == null)
                throw new ArgumentNullException(nameof(function));

            m_function = function;
        }

        /// <summary>
        /// The number of input values.
        /// </summary>
        public int InputCount
        {
            get { return m_function.InputCount; }
        }

        /// <summary>
        /// The number of output values.
        /// </summary>
        public int OutputCount
        {
            get { return m_function.OutputCount; }
        }
    }
}
