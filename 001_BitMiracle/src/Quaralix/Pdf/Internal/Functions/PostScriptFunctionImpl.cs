/*
 * Evaluates a type 4 calculator function written in PostScript. At construction the decoded stream
 * is tokenized once into nested arrays, with each {…} block becoming a sub-array. Evaluation
 * pushes the inputs onto a stack, walks the tokens without recursion, and pops OutputCount
 * results. Numbers are pushed, operator tokens go to PostScriptOperatorProcessor, and block tokens
 * followed by if or ifelse select a block to run. Range is required because it fixes the number of
 * outputs. These functions cannot be written back or exposed publicly: GetFunctionObject and
 * createPublicFunction throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Functions
{
    internal class PostScriptFunctionImpl : FunctionImpl
    {
        private static readonly LogWrapper Log = new LogWrapper("PostScriptFunctionImpl");
        private PdfArrayImpl m_tokens;

        /// <summary>
        /// The base constructor has already parsed Domain and Range. Here the dictionary must also
        /// be a stream with a Range, otherwise UnexpectedStructureException is thrown before any
        /// tokens are read.
        /// </summary>
        public PostScriptFunctionImpl(PdfDictionaryImpl dict, ICore provider)
            : base(dict, provider)

        {
            if (!dict.IsStream)
            {
                Log.Warn(dict, "Is not a dictionary stream object");
                throw new UnexpectedStructureException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");
            }

            if (Range == null)
            {
                Log.Warn(dict, "Missing required key {0}.", "Range");
                throw new UnexpectedStructureException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");
            }

            PdfStreamImpl stream = (PdfStreamImpl)dict;
            Stream decodedStream = stream.GetDecodedStream(provider);
            prepareTokens(decodedStream, provider.OnError);
        }

        /// <summary>
        /// Range holds two values per output, so a Range of six numbers gives three outputs.
        /// </summary>
        public override int OutputCount
        {
            get { return Range.Length / 2; }
        }

        public override PdfObjectImpl GetFunctionObject()
        {
            throw new NotSupportedException();
        }

        protected override PdfFunction createPublicFunction()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Inputs are pushed in order, so the first input ends up deepest. Results are popped into
        /// the array from its end, which keeps stack order: a stack ending in 3 7 with two outputs
        /// gives {3, 7}.
        /// </summary>
        protected override double[] calculateImpl(double[] input)
        {
            PostScriptStack stack = new PostScriptStack();
            for (int i = 0; i < input.Length; i++)
            {
                stack.Push(input[i]);
            }

            calculate(stack, m_tokens);

            double[] result = new double[OutputCount];
            for (int i = result.Length - 1; i >= 0; i--)
            {
                result[i] = stack.PopDouble();
            }

            return result;
        }

        /// <summary>
        /// Only unknown tokens, which are operators and braces, can match. Numbers and arrays never
        /// match.
        /// </summary>
        private static bool tokenEqualsTo(PdfObjectImpl token, string value)
        {
            if (!token.IsUnknown)
                return false;

            PdfUnknownImpl unknown = (PdfUnknownImpl)token;
            return unknown.ToString() == value;
        }

        /// <summary>
        /// Returns null at the end of the data. A brace becomes a single-byte unknown token, a
        /// digit or sign starts a number, and % starts a comment. Anything else, or a failed number
        /// parse, is read as an unknown operator token.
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
                token = new PdfUnknownImpl(new[] { b }, false);
                parser.Position++;
            }
            else if (StringUtils.IsDigitOrSign(b))
            {
                token = parser.ParseNumber();
            }
            else if (c == '%')
            {
                token = parser.ParseComment();
            }

            return token ?? parser.ParseUnknown();
        }

        /// <summary>
        /// Builds a token tree. "{" appends a new child array to the current level and descends
        /// into it, and "}" returns to the parent level. A "}" with no open parent ends parsing
        /// early. Comments are dropped. For "{ 1 add }" the result is a top-level array whose
        /// single element is the block [1 add].
        /// </summary>
        private static PdfArrayImpl parseStream(PdfParserImpl parser)
        {
            PdfArrayImpl stream = new PdfArrayImpl();
            PdfArrayImpl current = stream;
            Stack<PdfArrayImpl> parents = new Stack<PdfArrayImpl>();
            for (; ; )
            {
                PdfObjectImpl token = getNextToken(parser);
                if (token == null)
                {
                    break;
                }

                if (tokenEqualsTo(token, "}"))
                {
                    if (parents.Count == 0)
                        return stream;

                    current = parents.Pop();
                    continue;
                }

                if (tokenEqualsTo(token, "{"))
                {
                    PdfArrayImpl obj = new PdfArrayImpl();
                    current.Add(obj);
                    parents.Push(current);
                    current = obj;
                    continue;
                }

                if (token.IsComment)
                    continue;

                current.Add(token);
            }

            return stream;
        }

        /// <summary>
        /// The program is expected to be exactly one top-level block. Extra or odd content is
        /// logged as ASCII text but is tolerated as long as the first element is a block. Only an
        /// empty result or a non-block first element is fatal, and any blocks after the first are
        /// ignored.
        /// </summary>
        private void prepareTokens(Stream stream, Action<string> onError)
        {
            PdfParserImpl parser = new PdfParserImpl(stream, onError);
            parser.Position = 0;

            PdfArrayImpl tokens = parseStream(parser);
            if (tokens.Count != 1 || !tokens[0].IsArray)
            {
                string s = Encoding.ASCII.GetString(StreamUtils.ToArray(stream));
                Log.Warn("Incorrect or incomplete PostScript code: {0}", s);

                if (tokens.Count == 0 || !tokens[0].IsArray)
                    throw new UnexpectedStructureException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");
            }

            m_tokens = (PdfArrayImpl)tokens[0];
        }

        /// <summary>
        /// A block is entered by saving the current token list and resume position on the pending
        /// stacks. When a list runs out, the saved list and position are popped. The loop ends when
        /// the outermost list is finished and nothing is pending.
        /// </summary>
        private void calculate(PostScriptStack stack, PdfArrayImpl tokens)
        {
            PostScriptOperatorProcessor operatorProcessor = new PostScriptOperatorProcessor();
            // Condition blocks are executed using explicit stacks of
            // pending blocks and positions instead of nested calls
            Stack<PdfArrayImpl> pendingTokens = new Stack<PdfArrayImpl>();
            Stack<int> pendingPositions = new Stack<int>();
            int i = 0;
            for (; ; )
            {
                if (i >= tokens.Count)
                {
                    if (pendingTokens.Count == 0)
                        break;

                    tokens = pendingTokens.Pop();
                    i = pendingPositions.Pop();
                    continue;
                }

                PdfObjectImpl obj = tokens[i];
                if (obj.IsNumber)
                {
                    stack.Push((PdfNumberImpl)obj);
                    i++;
                    continue;
                }

                if (obj.IsArray)
                {
                    // processCondition returns the index of the if or ifelse operator: i+1 for
                    // "{a} if" and i+2 for "{a} {b} ifelse". The condition was pushed before the
                    // blocks, so it is popped only now.
                    int last = processCondition(stack, tokens, (PdfArrayImpl)obj, i);
                    bool b = stack.PopBool();

                    PdfArrayImpl block = null;
                    // ifelse runs the first block when the condition is true and the second
                    // otherwise, while if runs its block only when the condition is true. In every
                    // case execution resumes after the operator.
                    if (last == i + 2)
                        block = b ? (PdfArrayImpl)obj : (PdfArrayImpl)tokens[i + 1];
                    else if (b)
                        block = (PdfArrayImpl)obj;

                    i = last + 1;
                    if (block != null)
                    {
                        pendingTokens.Push(tokens);
                        pendingPositions.Push(i);
                        tokens = block;
                        i = 0;
                    }

                    continue;
                }

                // Every token that is neither a number nor a block is treated as an operator.
                PdfUnknownImpl unknown = (PdfUnknownImpl)obj;
                operatorProcessor.Process(stack, unknown);
                i++;
            }
        }

        /// <summary>
        /// Validates the tokens after a block: either a second block followed by ifelse, or if
        /// directly. Any other sequence, or reaching the end of the list, throws PdfException.
        /// </summary>
        private int processCondition(PostScriptStack stack, PdfArrayImpl tokens, PdfArrayImpl obj, int index)
        {
            index++;
            if (index == tokens.Count)
                throw new PdfException("Missing expected if statement");

            PdfObjectImpl nextToken = tokens[index];
            if (nextToken.IsArray)
            {
                index++;
                if (index == tokens.Count)
                    throw new PdfException("Missing expected ifelse statement");

                PdfObjectImpl ifElseToken = tokens[index];
                if (!ifElseToken.IsUnknown || ifElseToken.ToString() != "ifelse")
                    throw new PdfException("Expected ifelse operator but got " + ifElseToken);

                return index;
            }

            if (!nextToken.IsUnknown || nextToken.ToString() != "if")
                throw new PdfException("Expected if operator but got " + nextToken);

            return index;
        }
    }
}
