using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.PageOperations
{
    /// <summary>
    /// One operator of a content stream with the operands written before it, in stream order.
    /// </summary>
    internal partial class PageOperation
    {
        private static readonly PdfObjectImpl[] NoOperands = new PdfObjectImpl[0];

        private readonly string m_operator;
        private readonly PdfObjectImpl[] m_operands;

        public PageOperation(string op, params PdfObjectImpl[] operands)
        {
            m_operator = op;
            m_operands = operands ?? NoOperands;
        }

        public string Operator
        {
            get { return m_operator; }
        }

        public int OperandCount
        {
            get { return m_operands.Length; }
        }

        public PdfObjectImpl GetOperand(int index)
        {
            return m_operands[index];
        }

        /// <summary>
        /// The operand as a number, or null when it is missing or is not a number. Operands of a
        /// content stream are always direct objects.
        /// </summary>
        public PdfNumberImpl GetNumber(int index)
        {
            if (index < 0 || index >= m_operands.Length)
                return null;

            return m_operands[index] as PdfNumberImpl;
        }

        public PdfNameImpl GetName(int index)
        {
            if (index < 0 || index >= m_operands.Length)
                return null;

            return m_operands[index] as PdfNameImpl;
        }

        /// <summary>
        /// Reads the operands from the given index on as numbers. Null when one of them is not a
        /// number.
        /// </summary>
        public double[] GetNumbers(int start, int count)
        {
            if (start < 0 || start + count > m_operands.Length)
                return null;

            double[] result = new double[count];
            for (int i = 0; i < count; i++)
            {
                PdfNumberImpl number = m_operands[start + i] as PdfNumberImpl;
                if (number == null)
                    return null;

                result[i] = number.RealValue;
            }

            return result;
        }
    }
}
