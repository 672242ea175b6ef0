/*
 * Fixed-size operand stack for evaluating PostScript calculator functions; the operator processor
 * pops operands from it and pushes results back. The array fills from its end toward index 0.
 * m_stackPosition indexes the top element and equals MaxStackSize when the stack is empty, so a
 * push decrements it and a pop increments it. Booleans are stored as the shared PdfUnknownImpl
 * objects spelled true and false, which is why PopBool and GetBoolValue compare text. Underflow,
 * overflow and wrong operand types raise PdfException.
 */
using System;
using System.Text;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Functions
{
    internal class PostScriptStack
    {
        private const int MaxStackSize = 100;
        private const string Underflow = "Stack underflow in PostScript function";
        private const string UnexpectedType = "Unexpected type in PostScript function";

        private PdfObjectImpl[] m_stack = new PdfObjectImpl[MaxStackSize];
        /// <summary>
        /// Starts at the array length, meaning empty; valid entries occupy m_stackPosition up to
        /// MaxStackSize - 1.
        /// </summary>
        private int m_stackPosition = MaxStackSize;
        private PdfUnknownImpl m_true = new PdfUnknownImpl(StringUtils.Latin1Encoding.GetBytes("true"), false);
        private PdfUnknownImpl m_false = new PdfUnknownImpl(StringUtils.Latin1Encoding.GetBytes("false"), false);

        public static bool GetBoolValue(PdfUnknownImpl b)
        {
            string value = b.ToString();
            if (value == "true")
                return true;
            else if (value == "false")
                return false;
            else
                throw new PdfException("Unexpected boolean value: " + value);
        }

        public bool HasTwoNumbersAtTop()
        {
            // Fewer than two items are present: position 99 means one item and 100 means none, so
            // reading the top two slots would go out of range.
            if (m_stackPosition >= m_stack.Length - 1)
                return false;

            return m_stack[m_stackPosition].IsNumber && m_stack[m_stackPosition + 1].IsNumber;
        }

        public void Push(long i)
        {
            pushImpl(new PdfIntNumberImpl(i));
        }

        public void Push(double d)
        {
            pushImpl(new PdfRealNumberImpl(d));
        }

        public void Push(bool b)
        {
            PdfUnknownImpl underlyingValue = b ? m_true : m_false;
            pushImpl(underlyingValue);
        }

        public void Push(PdfNumberImpl number)
        {
            pushImpl(number);
        }

        public PdfObjectImpl Pop()
        {
            checkUnderflow();
            PdfObjectImpl p = m_stack[m_stackPosition];
            m_stackPosition++;
            return p;
        }

        public PdfNumberImpl PopNumber()
        {
            PdfObjectImpl p = Pop();
            if (!p.IsNumber)
                throw new PdfException(UnexpectedType);

            return (PdfNumberImpl)p;
        }

        public double PopDouble()
        {
            PdfObjectImpl p = Pop();
            if (!p.IsNumber)
                throw new PdfException(UnexpectedType);

            PdfNumberImpl num = (PdfNumberImpl)p;
            return num.IsReal ? num.RealValue : num.IntValue;
        }

        public bool PopBool()
        {
            PdfObjectImpl p = Pop();
            if (!p.IsUnknown)
                throw new PdfException(UnexpectedType);

            PdfUnknownImpl unk = (PdfUnknownImpl)p;
            return GetBoolValue(unk);
        }

        public void Copy(int n)
        {
            // The count may not exceed the number of items present; n of 0 copies nothing.
            if (n < 0 || n > m_stack.Length - m_stackPosition)
                throw new PdfException(Underflow);

            checkOverflow(n);
            // Copies from the deepest of the n items toward the top, writing each one n slots
            // further up; with items at 98 and 99 and n = 2, the copies land at 96 and 97.
            for (int i = m_stackPosition + n - 1; i >= m_stackPosition; i--)
                m_stack[i - n] = m_stack[i];

            m_stackPosition -= n;
        }

        public void Roll(int n, int j)
        {
            // An invalid count, or a window deeper than the stack, is ignored rather than raising
            // an error.
            if (n <= 0 || n > m_stack.Length)
                return;

            if (m_stackPosition + n > m_stack.Length)
                return;

            // Normalizes j into 0..n-1; for n = 3, j = -1 gives -1 % 3 = -1, then 2, so two passes
            // run.
            j %= n;
            if (j < 0)
                j += n;

            if (j == 0)
                return;
    
            // Each pass moves the top item to the bottom of the n-item window and shifts the rest
            // one slot toward the top, so (a)(b)(c) with n = 3 and j = 1 becomes (c)(a)(b).
            for (int i = 0; i < j; ++i)
            {
                PdfObjectImpl t = m_stack[m_stackPosition];
                for (int k = m_stackPosition; k < m_stackPosition + n - 1; ++k)
                    m_stack[k] = m_stack[k + 1];

                m_stack[m_stackPosition + n - 1] = t;
            }
        }

        public void Index(int i)
        {
            if (i < 0 || i >= m_stack.Length - m_stackPosition)
                throw new PdfException(Underflow);

            checkOverflow();
            m_stackPosition--;
            // After the decrement the old top sits at m_stackPosition + 1, so i = 0 duplicates the
            // top item.
            m_stack[m_stackPosition] = m_stack[m_stackPosition + 1 + i];
        }

        private void checkOverflow()
        {
            checkOverflow(1);
        }

        private void checkOverflow(int items)
        {
            if (m_stackPosition - items < 0)
                throw new PdfException("Stack overflow in PostScript function");
        }

        private void checkUnderflow()
        {
            if (m_stackPosition == m_stack.Length)
                throw new PdfException(Underflow);
        }

        private void pushImpl(PdfObjectImpl obj)
        {
            checkOverflow();
            m_stackPosition--;
            m_stack[m_stackPosition] = obj;
        }
    }
}
