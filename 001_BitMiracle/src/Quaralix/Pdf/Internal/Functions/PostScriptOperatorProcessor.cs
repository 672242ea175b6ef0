using System;
using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Functions
{
    /// <summary>
    /// Maps operator names to handlers that pop their operands from a PostScriptStack and push
    /// results back. Operands are popped in reverse order, so the last operand written in the
    /// program comes off first, and an operator that pops A then B computes with B on the left.
    /// </summary>
    internal class PostScriptOperatorProcessor
    {
        private static readonly LogWrapper Log = new LogWrapper("PostScriptOperatorProcessor");

        /// <summary>
        /// Keyed by the exact operator text, so lookup is case-sensitive and each name has one
        /// handler. Dictionary.Add throws on a duplicate key, so registering a name twice fails in
        /// the constructor.
        /// </summary>
        private Dictionary<string, Action<PostScriptStack>> m_processors = new Dictionary<string, Action<PostScriptStack>>();

        public PostScriptOperatorProcessor()
        {
            createDelegatesDictionary();
        }

        public void Process(PostScriptStack stack, PdfUnknownImpl op)
        {
            Action<PostScriptStack> m;
            // The operator's text form is the lookup key. It must match the registered spelling
            // exactly, for example "add" and not "Add".
            bool found = m_processors.TryGetValue(op.ToString(), out m);
            // An unknown operator is only logged and skipped, and the stack is left as it was.
            // Later operators then see whatever operands that one would have consumed.
            if (!found)
            {
                Log.Warn("Unexpected PostScript operation {0}", op);
                return;
            }

            m(stack);
        }

        /// <summary>
        /// abs—absolute value 
        /// num1 abs num2 num2 is the absolute value of num1. 
        /// <para>Examples:</para>
        /// <para>5 abs → 5</para>
        /// <para>−5 abs → 5</para>
        /// <para>0 abs → 0</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void abs(PostScriptStack stack)
        {
            PdfNumberImpl i2 = stack.PopNumber();
            // An integer stays an integer and a real stays a real, so "-5 abs" gives the integer 5
            // and "-5.5 abs" gives the real 5.5.
            stack.Push(i2.IsReal ? Math.Abs(i2.RealValue) : Math.Abs(i2.IntValue));
        }

        /// <summary>
        /// add—add 
        /// num1 num2 add sum Return num1 plus num2.
        /// <para>Examples:</para>
        /// <para>3 4 add → 7</para>
        /// <para>3.25 4 add → 7.25</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void add(PostScriptStack stack)
        {
            PdfNumberImpl i2 = stack.PopNumber();
            PdfNumberImpl i1 = stack.PopNumber();

            // The result is an integer only when both operands are integers. One real operand
            // makes the whole sum real, so "3 4 add" gives 7 and "3.0 4 add" gives 7.0.
            if (i1.IsInteger && i2.IsInteger)
                stack.Push(i1.IntValue + i2.IntValue);
            else
                stack.Push(i1.RealValue + i2.RealValue);
        }

        /// <summary>
        /// and—bitwise or logical and 
        /// int1 int2 and int3 
        /// <para>bool1 bool2 and bool3 </para>
        /// <para>Return a bitwise and of int1 and int2, or a logical and of bool1 and bool2.</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void and(PostScriptStack stack)
        {
            // The two top operands decide between bitwise and logical mode. If they are not both
            // numbers, both are popped as booleans, and a number mixed with a boolean throws from
            // PopBool.
            if (stack.HasTwoNumbersAtTop())
            {
                PdfNumberImpl i2 = stack.PopNumber();
                PdfNumberImpl i1 = stack.PopNumber();
                // Bitwise and is taken on the integer values of the operands.
                stack.Push(i1.IntValue & i2.IntValue);
            }
            else
            {
                bool b2 = stack.PopBool();
                bool b1 = stack.PopBool();
                stack.Push(b1 && b2);
            }
        }

        /// <summary>
        /// atan—arctangent 
        /// num den atan angle atan returns the angle between the X axis and the point (den, num), in degrees.
        /// <para> The result is a real number between 0 and 360.</para> 
        /// <para>num and den may not both be 0.</para>
        /// <para>Example:</para>
        /// <para>4 4 atan→45.0</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void atan(PostScriptStack stack)
        {
            // The denominator is on top, so it is popped first. For "4 4 atan" both are 4,
            // Atan2(4, 4) is pi/4, and the result is 45 degrees.
            PdfNumberImpl den = stack.PopNumber();
            PdfNumberImpl num = stack.PopNumber();
            double angle = Math.Atan2(num.RealValue, den.RealValue) * 180 / Math.PI;
            // Atan2 gives -180..180 degrees, and adding 360 maps negatives into 0..360. For
            // example, (num -1, den 0) gives -90 before the adjustment and 270 after.
            if (angle < 0)
                angle += 360;

            stack.Push(angle);
        }

        /// <summary>
        /// bitshift—bitwise shift 
        /// int1 shift bitshift int2 Return a bitwise shift of int1 by shift operations. 
        /// Positive shift values correspond to left shifts, 
        /// and negative values to right shifts.
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void bitshift(PostScriptStack stack)
        {
            // The shift count is on top and is popped before the value. Both are narrowed to
            // 32-bit int before shifting.
            int shift = (int)stack.PopNumber().IntValue;
            int int1 = (int)stack.PopNumber().IntValue;
            // A zero shift pushes the value unchanged, and only a nonzero shift reaches either
            // branch below.
            if (shift > 0)
                stack.Push(int1 << shift);
            else if (shift < 0)
                stack.Push((uint)int1 >> -shift);
            else
                stack.Push(int1);
        }

        /// <summary>
        /// ceiling—ceiling value 
        /// num1 ceiling num2 
        /// <para> Return the least integer value greater than or equal to num1.</para>
        /// <para> This operator applies only to real numbers or integers.</para> 
        /// <para> Examples:</para> 
        /// <para> 9.0 ceiling → 9.0</para>
        /// <para> -9.0 ceiling → -9.0</para>
        /// <para> 9.5 ceiling → 10.0</para>
        /// <para> -9.5 ceiling → -9.0</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void ceiling(PostScriptStack stack)
        {
            PdfNumberImpl i1 = stack.PopNumber();
            // An integer passes through unchanged. A real is rounded toward positive infinity and
            // stays real, so "-9.5 ceiling" gives -9.0.
            stack.Push(i1.IsInteger ? i1.IntValue : Math.Ceiling(i1.RealValue));
        }

        /// <summary>
        /// copy—copy 
        /// any1 … anyn n copy any1 … anyn any1 … anyn 
        /// <para>Copy the top n elements of the operand stack.</para> 
        /// <para>n must be a non-negative integer.</para> 
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void copy(PostScriptStack stack)
        {
            // The count is narrowed to int. PostScriptStack.Copy throws if it is negative or
            // larger than the current depth.
            int n = (int)stack.PopNumber().IntValue;
            stack.Copy(n);
        }

        /// <summary>
        /// cos—cosine 
        /// angle cos real cos returns the cosine of angle (interpreted as degrees).
        /// <para>Examples:</para>
        /// <para>0 cos→1.0</para>
        /// <para>90 cos→0.0(approximately)</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void cos(PostScriptStack stack)
        {
            double angle = stack.PopNumber().RealValue;
            // The angle is in degrees and is converted to radians for Math.Cos, so 180 gives -1.0.
            stack.Push(Math.Cos(angle * Math.PI / 180));
        }

        /// <summary>
        /// cvi—convert to integer 
        /// num1 cvi num2 Truncate num1 and return its integer part.
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void cvi(PostScriptStack stack)
        {
            // Takes IntValue of the popped number and narrows it to int before pushing an integer.
            int num1 = (int)stack.PopNumber().IntValue;
            stack.Push(num1);
        }

        /// <summary>
        /// cvr—convert to real 
        /// num1 cvr num2 
        /// <para>Convert num1 to its real representation. num1 may be an integer or real.</para> 
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void cvr(PostScriptStack stack)
        {
            // The result is always real, so "5 cvr" pushes 5.0.
            double num1 = stack.PopNumber().RealValue;
            stack.Push(num1);
        }

        /// <summary>
        /// div—divide 
        /// num1 num2 div quotient 
        /// <para>Divide num1 by num2, producing a real result.</para> 
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void div(PostScriptStack stack)
        {
            PdfNumberImpl i2 = stack.PopNumber();
            PdfNumberImpl i1 = stack.PopNumber();
            // Always real division, even for two integers, so "7 2 div" gives 3.5. A zero divisor
            // follows IEEE rules and does not throw.
            stack.Push(i1.RealValue / i2.RealValue);
        }

        /// <summary>
        /// dup—duplicate 
        /// any1 dup any1 any1 
        /// <para>Duplicate the top element of the operand stack.</para>
        /// <para>Equivalent to 1 copy.</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void dup(PostScriptStack stack)
        {
            // Same as "1 copy". On an empty stack, Copy(1) throws an underflow error.
            stack.Copy(1);
        }

        /// <summary>
        /// eq—equal 
        /// any1 any2 eq bool 
        /// <para>Return true if any1 equals any2, otherwise return false.</para> 
        /// <para>If any1 and any2 are both numbers, they are equal if they have the same numeric (integer or real) value.</para> 
        /// <para>If any1 and any2 are both booleans, they are equal if they have the same value.</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void eq(PostScriptStack stack)
        {
            // Decides numeric or boolean comparison by what the two top items are. Two numbers
            // compare by value, otherwise both must be booleans.
            if (stack.HasTwoNumbersAtTop())
            {
                PdfNumberImpl i2 = stack.PopNumber();
                PdfNumberImpl i1 = stack.PopNumber();
                stack.Push(i1.IsEqualTo(i2));
            }
            else
            {
                bool b2 = stack.PopBool();
                bool b1 = stack.PopBool();
                stack.Push(b1 == b2);
            }
        }

        /// <summary>
        /// exch—exchange 
        /// any1 any2 exch any2 any1 
        /// <para>Exchange the top two elements on the operand stack.</para>
        /// <para>Equivalent to 2 1 roll.</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void exch(PostScriptStack stack)
        {
            // Rolling the top two items by one swaps them. On a stack with fewer than two items,
            // Roll returns without changing anything.
            stack.Roll(2, 1);
        }

        /// <summary>
        /// exp—exponential 
        /// base exponent exp real 
        /// <para>Raise base to the exponent power.</para> 
        /// <para>The operands may be either integers or reals; the result is always a real.</para> 
        /// <para>If base is negative, exponent must be an integer.</para> 
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void exp(PostScriptStack stack)
        {
            // The exponent is on top, so it is popped before the base. "2 3 exp" gives 8.0, and
            // the result is always real.
            PdfNumberImpl exponent = stack.PopNumber();
            PdfNumberImpl @base = stack.PopNumber();
            stack.Push(Math.Pow(@base.RealValue, exponent.RealValue));
        }

        /// <summary>
        /// false—push false 
        /// <para>false true</para> 
        /// <para>Push the boolean value false on the operand stack, equivalent to false true eq.</para> 
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void methodFalse(PostScriptStack stack)
        {
            stack.Push(false);
        }

        /// <summary>
        /// floor—floor value 
        /// num1 floor num2 Return the greatest integer value less than or equal to num1.
        /// <para>num1 must be a real number or an integer.</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void floor(PostScriptStack stack)
        {
            PdfNumberImpl num1 = stack.PopNumber();
            // Like ceiling, an integer passes through and a real is rounded toward negative
            // infinity, so "-9.5 floor" gives -10.0.
            stack.Push(num1.IsInteger ? num1.IntValue : Math.Floor(num1.RealValue));
        }

        /// <summary>
        /// ge—greater than or equal 
        /// num1 num2 ge bool Return true if num1 is greater than or equal to num2, false
        /// otherwise.
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void ge(PostScriptStack stack)
        {
            PdfNumberImpl j2 = stack.PopNumber();
            PdfNumberImpl j1 = stack.PopNumber();
            // Two integers compare as integers. If either is real, both compare as reals.
            if (j1.IsInteger && j2.IsInteger)
                stack.Push(j1.IntValue >= j2.IntValue);
            else
                stack.Push(j1.RealValue >= j2.RealValue);
        }

        /// <summary>
        /// gt—greater than 
        /// num1 num2 gt bool Return true if num1 is greater than num2, false otherwise.
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void gt(PostScriptStack stack)
        {
            PdfNumberImpl num2 = stack.PopNumber();
            PdfNumberImpl num1 = stack.PopNumber();
            if (num1.IsInteger && num2.IsInteger)
                stack.Push(num1.IntValue > num2.IntValue);
            else
                stack.Push(num1.RealValue > num2.RealValue);
        }

        /// <summary>
        /// idiv—integer divide 
        /// int1 int2 idiv int3 
        /// <para>Divide int1 by int2 and return the integer part of the quotient. Both operands should be integers.</para> 
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        ///<exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void idiv(PostScriptStack stack)
        {
            // The divisor is on top and is popped first. Integer division in C# truncates toward
            // zero, so "-7 2 idiv" gives -3. A zero divisor throws DivideByZeroException, not
            // PdfException.
            int int2 = (int)stack.PopNumber().IntValue;
            int int1 = (int)stack.PopNumber().IntValue;
            stack.Push(int1 / int2);
        }

        /// <summary>
        /// index—index 
        /// <para>anyn … any0 n index anyn … any0 anyn </para> 
        /// <para>Remove the non-negative integer n from the operand stack, and copy the nth element of the stack down to the top of the stack. </para>
        /// <para>Examples:</para>
        /// <para>(a) (b) (c) 0 index → (a) (b) (c) (c)</para>
        /// <para>(a) (b) (c) 1 index → (a) (b) (c) (b)</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void index(PostScriptStack stack)
        {
            // The index is counted from the top of the stack, after the index itself has been
            // popped. 0 duplicates the current top.
            int n = (int)stack.PopNumber().IntValue;
            stack.Index(n);
        }

        /// <summary>
        /// le—less than or equal 
        /// num1 num2 le bool Return true if num1 is less than or equal to num2, false otherwise.
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void le(PostScriptStack stack)
        {
            PdfNumberImpl num2 = stack.PopNumber();
            PdfNumberImpl num1 = stack.PopNumber();
            if (num1.IsInteger && num2.IsInteger)
                stack.Push(num1.IntValue <= num2.IntValue);
            else
                stack.Push(num1.RealValue <= num2.RealValue);
        }

        /// <summary>
        /// ln—natural logarithm 
        /// num1 ln real 
        /// <para>Return the natural logarithm (base e) of num1.</para> 
        /// <para>num1 must be a number.</para> 
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void ln(PostScriptStack stack)
        {
            double num = stack.PopNumber().RealValue;
            // Math.Log gives NaN for a negative operand and negative infinity for zero, and
            // neither case throws.
            stack.Push(Math.Log(num));
        }

        /// <summary>
        /// log—logarithm 
        /// num1 log real 
        /// <para>Return the common logarithm (base 10) of num1.</para> 
        /// <para>num1 must be a number.</para> 
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void log(PostScriptStack stack)
        {
            double num = stack.PopNumber().RealValue;
            stack.Push(Math.Log10(num));
        }

        /// <summary>
        /// lt—less than 
        /// num1 num2 lt bool 
        /// <para>Return true if num1 is less than num2, false otherwise.</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void lt(PostScriptStack stack)
        {
            PdfNumberImpl num2 = stack.PopNumber();
            PdfNumberImpl num1 = stack.PopNumber();

            if (num1.IsInteger && num2.IsInteger)
                stack.Push(num1.IntValue < num2.IntValue);
            else
                stack.Push(num1.RealValue < num2.RealValue);
        }

        /// <summary>
        /// mod—modulo 
        /// int1 int2 mod int3 
        /// <para>Return the remainder that results from dividing int1 by int2.</para> 
        /// <para>The sign of the result is the same as the sign of int1.</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void mod(PostScriptStack stack)
        {
            // C# % keeps the sign of the dividend, so "-7 3 mod" gives -1. A zero divisor throws
            // DivideByZeroException.
            int int2 = (int)stack.PopNumber().IntValue;
            int int1 = (int)stack.PopNumber().IntValue;
            stack.Push(int1 % int2);
        }

        /// <summary>
        /// mul—multiply 
        /// num1 num2 mul product 
        /// <para>Return the product of num1 times num2.</para> 
        /// <para>If both operands are integers, the result is integer;</para> 
        /// <para>otherwise, the result is a real.</para> 
        /// <para>Examples:</para>
        /// <para>9 3 mul → 27</para>
        /// <para>9.2 -3.3 mul → −30.36</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void mul(PostScriptStack stack)
        {
            PdfNumberImpl num2 = stack.PopNumber();
            PdfNumberImpl num1 = stack.PopNumber();
            // The product of two integers is computed as an integer and not widened to real on
            // overflow.
            if (num1.IsInteger && num2.IsInteger)
                stack.Push(num1.IntValue * num2.IntValue);
            else
                stack.Push(num1.RealValue * num2.RealValue);
        }

        /// <summary>
        /// ne—not equal 
        /// any1 any2 ne bool Return false if any1 equals any2, true otherwise. 
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void ne(PostScriptStack stack)
        {
            // Same operand handling as eq, with the result inverted.
            if (stack.HasTwoNumbersAtTop())
            {
                PdfNumberImpl i2 = stack.PopNumber();
                PdfNumberImpl i1 = stack.PopNumber();
                stack.Push(!i1.IsEqualTo(i2));
            }
            else
            {
                bool b2 = stack.PopBool();
                bool b1 = stack.PopBool();
                stack.Push(!(b1 == b2));
            }
        }

        /// <summary>
        /// neg—negate 
        /// num1 neg num2 Return the value of −num1.
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void neg(PostScriptStack stack)
        {
            PdfNumberImpl i1 = stack.PopNumber();
            // Keeps the operand's kind: integer input gives integer output, and real input gives
            // real output.
            stack.Push(i1.IsInteger ? -i1.IntValue : -i1.RealValue);
        }

        /// <summary>
        /// not—bitwise or logical not 
        /// int1 not int2 
        /// <para>bool1 not bool2</para> 
        /// <para>Return the bitwise complement of int1 or the logical negation of bool1.</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void not(PostScriptStack stack)
        {
            // Pops a single item of any type. The branch is chosen by the item's own kind, not by
            // HasTwoNumbersAtTop.
            PdfObjectImpl i1 = stack.Pop();
            if (i1.IsNumber)
            {
                PdfNumberImpl p1 = (PdfNumberImpl)i1;
                // Bitwise complement, so "0 not" gives -1 and "5 not" gives -6.
                stack.Push(~p1.IntValue);
            }
            else if (i1.IsUnknown)
            {
                bool b = PostScriptStack.GetBoolValue((PdfUnknownImpl)i1);
                stack.Push(!b);
            }
        }

        /// <summary>
        /// or—bitwise or logical inclusive or 
        /// int1 int2 or int3 
        /// <para>bool1 bool2 or bool3 </para>
        /// <para>Return the bitwise or logical inclusive disjunction of the two operands.</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void or(PostScriptStack stack)
        {
            if (stack.HasTwoNumbersAtTop())
            {
                // Unlike and, operands are narrowed to 32-bit int before the bitwise or.
                int value2 = (int)stack.PopNumber().IntValue;
                int int1 = (int)stack.PopNumber().IntValue;
                stack.Push(int1 | value2);
            }
            else
            {
                bool b2 = stack.PopBool();
                bool b1 = stack.PopBool();
                stack.Push(b1 || b2);
            }
        }

        /// <summary>
        /// pop—pop element from stack
        /// any pop —
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void pop(PostScriptStack stack)
        {
            stack.Pop();
        }

        /// <summary>
        /// roll—roll 
        /// anyn−1 … any0 n j roll any( j −1) mod n … any0 anyn−1 … anyj mod n 
        /// <para>Perform a circular shift of the objects anyn−1 to any0 by the amount j along the operand stack, where n and j are non-negative integers. </para>
        /// <para>Examples:</para>
        /// <para>• (a) (b) (c) 3 −1 roll → (b) (c) (a)</para>
        /// <para>• (a) (b) (c) 3 0 roll → (a) (b) (c)</para>
        /// <para>• (a) (b) (c) 3 1 roll → (c) (a) (b)</para>
        /// <para>• (a) (b) (c) 3 2 roll → (b) (c) (a)</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void roll(PostScriptStack stack)
        {
            // The shift amount j is on top and the count n is below it. Roll normalises j modulo
            // n, so a negative j rolls the other way.
            int j = (int)stack.PopNumber().IntValue;
            int n = (int)stack.PopNumber().IntValue;
            stack.Roll(n, j);
        }

        /// <summary>
        /// round—round 
        /// num1 round num2 
        /// <para>Return the integer value nearest to num1.</para> 
        /// <para>This operator applies only to real numbers or integers.</para>
        /// <para>Examples:</para>
        /// <para>4.5 round → 5.0</para>
        /// <para>3.2 round → 3.0</para>
        /// <para>−4.8 round →−5.0</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void round(PostScriptStack stack)
        {
            PdfNumberImpl i1 = stack.PopNumber();
            if (i1.IsInteger)
            {
                stack.Push(i1.IntValue);
            }
            else
            {
                double num = i1.RealValue;

                // Halves round away from zero: 4.5 gives 5.0, -4.5 gives -5.0 and -4.8 gives -5.0.
                // This differs from Math.Round's default banker's rounding, which would give 4.0
                // for 4.5.
                if (num >= 0)
                    stack.Push(Math.Floor(num + .5));
                else
                    stack.Push(Math.Ceiling(num - .5));
            }
        }

        /// <summary>
        /// sin—sine 
        /// angle sin real 
        /// <para>Return the sine of angle, where angle is measured in degrees.</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void sin(PostScriptStack stack)
        {
            double angle = stack.PopNumber().RealValue;
            // The angle is in degrees, so 90 gives 1.0 and 30 gives about 0.5.
            stack.Push(Math.Sin(angle * Math.PI / 180));
        }

        /// <summary>
        /// sqrt—square root 
        /// <para>num1 sqrt num2 Return the non-negative square root of num1. </para>
        /// <para>num1 must be a non-negative real or integer.</para> 
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void sqrt(PostScriptStack stack)
        {
            double num1 = stack.PopNumber().RealValue;
            // A negative operand gives NaN rather than an error.
            stack.Push(Math.Sqrt(num1));
        }

        /// <summary>
        /// sub—subtract 
        /// num1 num2 sub difference 
        /// <para>Return num1 minus num2. If both operands are integers,
        /// the result is integer; otherwise the result is a real.</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void sub(PostScriptStack stack)
        {
            PdfNumberImpl num2 = stack.PopNumber();
            PdfNumberImpl num1 = stack.PopNumber();
            if (num1.IsInteger && num2.IsInteger)
                stack.Push(num1.IntValue - num2.IntValue);
            else
                stack.Push(num1.RealValue - num2.RealValue);
        }

        /// <summary>
        /// true—push true 
        /// true true 
        /// <para>Push the boolean value true on the operand stack, equivalent to true true eq. </para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void methodTrue(PostScriptStack stack)
        {
            stack.Push(true);
        }

        /// <summary>
        /// truncate
        /// num1 truncate num2
        /// If num1 is a real number, this operator returns an integer value by removing the fractional part of a
        /// real number. If num1 is an integer, it is returned unchanged.
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void truncate(PostScriptStack stack)
        {
            PdfNumberImpl num1 = stack.PopNumber();
            if (num1.IsInteger)
            {
                stack.Push(num1.IntValue);
            }
            else
            {
                double num = num1.RealValue;

                // Drops the fraction toward zero: 3.7 gives 3.0 and -3.7 gives -3.0. The result
                // stays real.
                if (num >= 0)
                    stack.Push(Math.Floor(num));
                else
                    stack.Push(Math.Ceiling(num));
            }
        }

        /// <summary>
        /// xor—bitwise or logical exclusive or 
        /// int1 int2 xor int3 
        /// <para>bool1 bool2 xor bool3 </para>
        /// <para>Return a bitwise exclusive or of int1 and int2, or a logical exclusive or of bool1 and bool2.</para>
        /// </summary>
        /// <param name="stack">The PostScript evaluation stack.</param>
        /// <exception cref="PdfException">
        /// Thrown if any PostScript stack assertion failed. Stack problem means the PDF file is corrupted and may cause unexpected results.
        /// </exception>
        private void xor(PostScriptStack stack)
        {
            if (stack.HasTwoNumbersAtTop())
            {
                // Operands are narrowed to 32-bit int before the bitwise exclusive or.
                int value2 = (int)stack.PopNumber().IntValue;
                int int1 = (int)stack.PopNumber().IntValue;
                stack
                    .Push(int1 ^ value2);
            }
            else
            {
                bool b2 = stack.PopBool();
                bool b1 = stack.PopBool();
                stack.Push(b1 ^ b2);
            }
        }

        /// <summary>
        /// Handlers are stored as method-group delegates bound to this instance, one per supported
        /// operator name. Each key must be unique or Add throws.
        /// </summary>
        private void createDelegatesDictionary()
        {
            // operator/delegate pairs for faster search
            m_processors.Add("abs", abs);
            m_processors.Add("add", add);
            m_processors.Add("and", and);
            m_processors.Add("atan", atan);
            m_processors.Add("bitshift", bitshift);
            m_processors.Add("ceiling", ceiling);
            m_processors.Add("copy", copy);
            m_processors.Add("cos", cos);
            m_processors.Add("cvi", cvi);
            m_processors.Add("cvr", cvr);
            m_processors.Add("div", div);
            m_processors.Add("dup", dup);
            m_processors.Add("eq", eq);
            m_processors.Add("exch", exch);
            m_processors.Add("exp", exp);
            // The method names methodFalse and methodTrue are needed because false and true are C#
            // keywords.
            m_processors.Add("false", methodFalse);
            m_processors.Add("floor", floor);
            m_processors.Add("ge", ge);
            m_processors.Add("gt", gt);
            m_processors.Add("idiv", idiv);
            m_processors.Add("index", index);
            m_processors.Add("le", le);
            m_processors.Add("ln", ln);
            m_processors.Add("log", log);
            m_processors.Add("lt", lt);
            m_processors.Add("mod", mod);
            m_processors.Add("mul", mul);
            m_processors.Add("ne", ne);
            m_processors.Add("neg", neg);
            m_processors.Add("not", not);
            m_processors.Add("or", or);
            m_processors.Add("pop", pop);
            m_processors.Add("roll", roll);
            m_processors.Add("round", round);
            m_processors.Add("sin", sin);
            m_processors.Add("sqrt", sqrt);
            m_processors.Add("sub", sub);
            m_processors.Add("true", methodTrue);
            m_processors.Add("truncate", truncate);
            m_processors.Add("xor", xor);
        }
    }
}
