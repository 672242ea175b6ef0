/*
 * Evaluates a PDF PostScript calculator function. The constructor checks that domain and range
 * come in pairs, and tokenizes the stream into numbers, braces and operator names. A non-empty
 * program must begin and end with braces. Calculate clamps each input to its domain pair and
 * pushes it, then runs the tokens from the opening brace, with nested blocks kept as operands for
 * if and ifelse. It pops one value per output and clamps it to its range pair. The last input and
 * output are cached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Functions
{
    class PostScriptCalculator : Function
    {
        private const int MaxDepth = 100;
        private double[] m_domain;
        private double[] m_range;
        private List<PdfObjectImpl> m_tokens;

        /// <summary>
        /// Cache of the latest call. m_lastInput is a copy of that input, and m_lastOutput is the
        /// array returned for it, which is reused and overwritten by later evaluations.
        /// </summary>
        private double[] m_lastInput;
        private double[] m_lastOutput;

        private DocumentProblems m_problems;

        public PostScriptCalculator(double[] domain, double[] range, VirtualStream stream, DocumentProblems problems)
        {
            if (domain == null)
                throw new ArgumentNullException("domain");

            if (domain.Length % 2 != 0)
                throw new ArgumentException("Domain array should have even number of values", "domain");

            for (int j = 0; j < domain.Length; j += 2)
            {
                if (domain[j] > domain[j + 1])
                    throw new ArgumentException("domain[2 * j] must be less than or equal to domain[2 * j + 1]");
            }

            m_domain = domain;

            if (range == null)
                throw new ArgumentNullException("range");

            if (range.Length % 2 != 0)
                throw new ArgumentException("Range array should have even number of values", "domain");

            m_range = range;

            m_problems = problems;

            parseStream(stream);
        }

        public override int OutputCount
        {
            // One output per range pair, so a range of 6 values gives 3 outputs.
            get { return m_range.Length / 2; }
        }

        public override double[] Calculate(params double[] input)
        {
            // A repeated input returns the same array object as before. Any array returned earlier
            // is also overwritten in place by the next evaluation with a different input.
            bool sameAsPrevious = Utils.AreEqual(m_lastInput, input);
            if (sameAsPrevious)
                return m_lastOutput;

            // A copy of the caller's array is stored, so later changes to it do not affect the
            // next cache comparison.
            m_lastInput = (double[])input.Clone();

            PostScriptStack stack = new PostScriptStack();

            pushInputToStack(input, stack);
            // Execution starts at index 0, the opening brace that parseStream requires.
            calculate(stack, 0);
            popResultFromStack(stack);

            return m_lastOutput;
        }

        /// <summary>
        /// Braces and operator names are stored as unknown tokens, so only those can match. Number
        /// tokens always return false.
        /// </summary>
        private static bool tokenEqualsTo(PdfObjectImpl token, string value)
        {
            if (!token.IsUnknown)
                return false;

            PdfUnknownImpl t = (PdfUnknownImpl)token;
            return t.ToString() == value;
        }

        /// <summary>
        /// Returns null at the end of data. Braces become single-byte tokens even without
        /// surrounding whitespace, and a digit or sign starts a number. Anything else, and any
        /// number parse that yields null, is read as an unknown token.
        /// </summary>
        private static PdfObjectImpl getNextToken(PdfParserImpl parser)
        {
            parser.SkipWhitespaces();
            if (parser.Position >= parser.Data.Length)
                return null;

            PdfObjectImpl token = null;
            byte b = parser.GetCurrentByte();
            char c = (char)b;
            if (c == '{' || c == '}')
            {
                token = new PdfUnknownImpl(new byte[] { b }, false);
                parser.Position += 1;
            }
            else if (StringUtils.IsDigitOrSign(b))
            {
                token = parser.ParseNumber();
            }

            return token ?? parser.ParseUnknown();
        }

        private void parseStream(VirtualStream stream)
        {
            m_tokens = new List<PdfObjectImpl>();
            PdfParserImpl parser = new PdfParserImpl(stream);

            parser.Position = 0;
            PdfObjectImpl token;
            while (true)
            {
                token = getNextToken(parser);
                if (token == null)
                    break;

                m_tokens.Add(token);
            }

            // An empty program is accepted and leaves the token list empty.
            if (m_tokens.Count == 0)
                return;

            // A single token can't both open and close the program.
            if (m_tokens.Count < 2)
            {
                writeWarningAboutCode(stream);
                throw new PdfException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");
            }

            bool codeStarts = tokenEqualsTo(m_tokens[0], "{");
            bool codeEnds = tokenEqualsTo(m_tokens[m_tokens.Count - 1], "}");

            if (!codeStarts || !codeEnds)
            {
                writeWarningAboutCode(stream);
                throw new PdfException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");
            }
        }

        private void writeWarningAboutCode(VirtualStream stream)
        {
            string code = Encoding.ASCII.GetString(stream.ToArray());
            m_problems.Add("Incorrect or incomplete PostScript code: " + code);
        }

        /// <summary>
        /// Runs one block: numbers are pushed, the closing brace returns, and every other name goes
        /// to a processor created for this block, acting on the shared stack.
        /// </summary>
        private void calculate(PostScriptStack stack, int startIndex)
        {
            PostScriptOperatorProcessor processor = new PostScriptOperatorProcessor(m_problems);
            // startIndex is the "{" that opens the block, and the loop stops at the "}" that
            // closes it. A nested block is skipped and kept for the if or ifelse after it.
            Stack<int> blocks = new Stack<int>();
            for (int j = startIndex + 1; j < m_tokens.Count; )
            {
                PdfObjectImpl token = m_tokens[j++];
                if (token.IsNumber)
                {
                    stack.Push((PdfNumberImpl)token);
                    continue;
                }

                PdfUnknownImpl t = (PdfUnknownImpl)token;
                string unknown = t.ToString();
                switch (unknown)
                {
                    case "{":
                        // The block's start index is saved and execution resumes after its closing
                        // brace. For example, in the tokens { 1 { 2 } if }, the inner block at
                        // index 2 is saved and j jumps to if at index 5.
                        blocks.Push(j - 1);
                        j = skipBlock(j - 1);
                        continue;

                    case "}":
                        return;

                    // The condition is popped, then its block (or one of the two) runs.
                    case "if":
                        {
                            int block = blocks.Pop();
                            if (stack.PopBool())
                                calculate(stack, block);
                        }
                        continue;

                    case "ifelse":
                        {
                            int falseBlock = blocks.Pop();
                            // Blocks are saved in order, so the last one saved is the false branch
                            // and is popped first.
                            int trueBlock = blocks.Pop();
                            calculate(stack, stack.PopBool() ? trueBlock : falseBlock);
                        }
                        continue;

                    default:
                        processor.Process(stack, t);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the index after the "}" that closes the block opened at the given index.
        /// </summary>
        private int skipBlock(int index)
        {
            // Depth counts braces from the opening one at index. If the matching brace is never
            // found, the token count is returned, which ends the caller's loop.
            int depth = 0;
            for (; index < m_tokens.Count; index++)
            {
                if (tokenEqualsTo(m_tokens[index], "{"))
                    depth++;
                else if (tokenEqualsTo(m_tokens[index], "}") && --depth == 0)
                    return index + 1;
            }

            return index;
        }

        /// <summary>
        /// The array is filled from its end, because the top of the stack holds the last output.
        /// After the first call the same array object is reused.
        /// </summary>
        private void popResultFromStack(PostScriptStack stack)
        {
            if (m_lastOutput == null)
                m_lastOutput = new double[OutputCount];

            for (int j = m_lastOutput.Length - 1; j >= 0; j--)
            {
                double value = stack.PopDouble();

                // h. For each value in the output, clip to the corresponding interval in the range array.
                double lowRange = m_range[j * 2];
                double highRange = m_range[j * 2 + 1];
                if (value < lowRange)
                    value = lowRange;
                else if (value > highRange)
                    value = highRange;

                m_lastOutput[j] = value;
            }
        }

        private void pushInputToStack(double[] input, PostScriptStack stack)
        {
            for (int j = 0; j < input.Length; j++)
            {
                // Clip each value to its corresponding interval in the domain array.
                double value = input[j];
                // Input j uses the domain pair at 2j and 2j + 1. For example, with domain [0 1 -1
                // 1], inputs (1.5, -2) are pushed as 1 and -1.
                double lowDomain = m_domain[j * 2];
                double highDomain = m_domain[j * 2 + 1];
                if (value < lowDomain)
                    value = lowDomain;

                if (value > highDomain)
                    value = highDomain;

                stack.Push(value);
            }
        }
    }
}
