/*
 * Implements a PDF tiling pattern (PatternType 1) on a stream whose dictionary stores the pattern
 * entries and whose content is drawn through a CanvasImpl. One constructor builds a new pattern
 * and writes its Type, PatternType, PaintType, TilingType, XStep and YStep entries. Another wraps
 * an existing stream and parses it, and a private one serves copyTo when copying into another
 * document. Properties read and write the dictionary directly. The pattern also produces the
 * colour-space and colour operations that other canvases use to paint with it.
 */
using System;
using System.Text;

using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.Internal.PageOperations;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal class TilingPatternImpl : PatternImpl, ICanvasHolder
    {
        /// <summary>
        /// Operators the canvas forbids in an uncolored pattern's content: every colour and
        /// colour-space setter, the inline-image operators, and Do.
        /// </summary>
        private static readonly Common.Set<string> ForbiddenForUncoloredType
            = new Common.Set<string>() {
                "CS",
                "cs",
                "SC",
                "SCN",
                "sc",
                "scn",
                "G",
                "g",
                "RG",
                "rg",
                "K",
                "k",
                "BI",
                "ID",
                "EI",
                "Do",
            };

        private CanvasImpl m_canvas;
        /// <summary>
        /// The pattern stream; it is also what Dictionary and GetContents return and where every
        /// property write goes.
        /// </summary>
        private PdfStreamImpl m_dictionaryStream;
        /// <summary>
        /// Array [/Pattern base] built by addColorSpaceObject for new uncolored patterns or copied
        /// during copy construction; otherwise it is null.
        /// </summary>
        private PdfArrayImpl m_colorspaceObj;
        private ColorSpaceImpl m_colorSpace;

        public TilingPatternImpl(IDocument document, double width, double height,
            PdfPatternPaintType paintType, ColorSpaceImpl colorSpace)
            : base(document)
        {
            // Only uncolored patterns need a base colour space; colored ones may pass null.
            if (colorSpace == null && paintType == PdfPatternPaintType.Uncolored) 
                throw new ArgumentNullException("colorSpace");

            m_dictionaryStream = new PdfStreamImpl();
            document.Register(m_dictionaryStream);

            m_canvas = new CanvasImpl(document, this, m_dictionaryStream);
            if (paintType == PdfPatternPaintType.Uncolored)                
                m_canvas.SetForbiddenOperators(ForbiddenForUncoloredType);

            // The stream was just created, so there is no existing content to parse.
            m_canvas.SkipParse();

            this.Width = width;
            this.Height = height;
            // Steps default to the cell size, so neighbouring cells touch; a width or height of 0
            // makes the XStep or YStep setter throw.
            this.XStep = width;
            this.YStep = height;
            m_dictionaryStream.AddName(PdfName.Keys.Type, PdfName.Names.Pattern);
            m_dictionaryStream.AddNumber(PdfName.Keys.PatternType, 1);
            this.PaintType = paintType;
            this.TilingType = PdfPatternTiling.ConstantSpacing;

            m_colorSpace = colorSpace;

            // Only uncolored patterns get the [/Pattern base] array, which
            // CreateSetColorSpaceOperation later refers to by name.
            if (paintType == PdfPatternPaintType.Uncolored)
                addColorSpaceObject(document, colorSpace);
        }

        public TilingPatternImpl(IDocument document, PdfStreamImpl stream)
            : base(document)
        {
            m_dictionaryStream = stream;

            PdfArrayImpl bbox = document.GetArray(m_dictionaryStream[PdfName.Keys.BBox]);

            m_canvas = new CanvasImpl(document, this, m_dictionaryStream);
            // A missing BBox is recorded as a document problem and the canvas gets none; otherwise
            // the array goes to the canvas and is written back under BBox. ColorSpace and
            // ColorSpaceObject stay null for patterns built this way.
            if (bbox == null)
            {
                document.Problems.Add(
                    m_dictionaryStream,
                    "Missing required /BBox key");
            }
            else
            {
                m_canvas.SetBBox(bbox);
                m_dictionaryStream.Add(PdfName.Keys.BBox, bbox);
            }

            // so that Canvas gets original dictionary properties
            m_canvas.Parse();
        }

        private TilingPatternImpl(IDocument document,
            TilingPatternImpl originalPattern, PdfStreamImpl patternDict,
            CopiedIndirectObjects copiedObjects)
            : base(document)
        {
            m_dictionaryStream = patternDict;
            // The new canvas copies the original canvas into the new stream, with copiedObjects
            // tracking objects already copied.
            m_canvas = new CanvasImpl(document, this, originalPattern.Canvas, m_dictionaryStream, copiedObjects);
            // The uncolored restriction is applied again, based on the original's paint type.
            if (originalPattern.PaintType == PdfPatternPaintType.Uncolored)
                m_canvas.SetForbiddenOperators(ForbiddenForUncoloredType);

            // Both colour-space forms go through copiedObjects or CopyTo, so the copy refers to
            // objects in the new document.
            if (originalPattern.m_colorspaceObj != null)
                m_colorspaceObj = copiedObjects.GetOrCopy(originalPattern.m_colorspaceObj);

            if (originalPattern.m_colorSpace != null)
                m_colorSpace = originalPattern.m_colorSpace.CopyTo(document, copiedObjects);
        }

        public PdfTilingPattern PublicTilingPattern
        {
            get { return this.Public as PdfTilingPattern; }
        }

        public override PdfDictionaryImpl Dictionary
        {
            get { return m_dictionaryStream; }
        }

        public PdfPatternPaintType PaintType
        {
            get
            {
                // Stored as the enum value plus one; the getter subtracts one again, and a missing
                // entry or any other number throws PdfException.
                PdfNumberImpl n = this.Canvas.Document.GetNumber(m_dictionaryStream[PdfName.Keys.PaintType]);
                if (n == null)
                    throw new PdfException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");

                if (n.IntValue != (long)PdfPatternPaintType.Colored + 1 && n.IntValue != (long)PdfPatternPaintType.Uncolored + 1)
                    throw new PdfException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");

                return (PdfPatternPaintType)(n.IntValue - 1);
            }

            internal set
            {
                // Only the two defined members are accepted; the number written is (int)value + 1.
                if (value != PdfPatternPaintType.Colored && value != PdfPatternPaintType.Uncolored)
                    throw new ArgumentOutOfRangeException("value");

                m_dictionaryStream.AddNumber(PdfName.Keys.PaintType, (int)value + 1);
            }
        }

        public PdfPatternTiling TilingType
        {
            get
            {
                // Uses the same plus-one storage as PaintType, with three accepted values.
                PdfNumberImpl n = this.Canvas.Document.GetNumber(m_dictionaryStream[PdfName.Keys.TilingType]);
                if (n == null)
                    throw new PdfException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");

                if (n.IntValue != (long)PdfPatternTiling.ConstantSpacing + 1 &&
                    n.IntValue != (long)PdfPatternTiling.NoDistortion + 1 &&
                    n.IntValue != (long)PdfPatternTiling.ConstantSpacingAndFasterTiling + 1)
                {
                    throw new PdfException("Unexpected PDF structure. This exception usually indicates that PDF document is malformed but also may indicate a bug in Quaralix.Pdf library. Please send us a file for review.");
                }

                return (PdfPatternTiling)(n.IntValue - 1);
            }

            set
            {
                if (value != PdfPatternTiling.ConstantSpacing &&
                    value != PdfPatternTiling.NoDistortion &&
                    value != PdfPatternTiling.ConstantSpacingAndFasterTiling)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                m_dictionaryStream.AddNumber(PdfName.Keys.TilingType, (int)value + 1);
            }
        }

        public double Width
        {
            get { return this.Canvas.Width; }
            set { this.Canvas.Width = value; }
        }

        public double Height
        {
            get { return this.Canvas.Height; }
            set { this.Canvas.Height = value; }
        }

        public double XStep
        {
            get
            {
                // If the dictionary lacks XStep, the canvas width is written into it and the
                // getter reads again. The second read finds the entry, but a width of 0 makes the
                // setter throw.
                PdfNumberImpl n = this.Canvas.Document.GetNumber(m_dictionaryStream[PdfName.Keys.XStep]);
                if (n != null)
                    return n.RealValue;

                // XStep is a required entry
                this.XStep = this.Canvas.Width;
                return XStep;
            }
            set
            {
                // Only zero is rejected; negative steps are stored as given.
                if (value == 0)
                    throw new ArgumentOutOfRangeException("value");

                m_dictionaryStream.AddReal(PdfName.Keys.XStep, value);
            }
        }

        public double YStep
        {
            get
            {
                // Mirrors XStep, falling back to the canvas height.
                PdfNumberImpl n = this.Canvas.Document.GetNumber(m_dictionaryStream[PdfName.Keys.YStep]);
                if (n != null)
                    return n.RealValue;

                // YStep is a required entry
                this.YStep = this.Canvas.Height;
                return YStep;
            }
            set
            {
                if (value == 0)
                    throw new ArgumentOutOfRangeException("value");

                m_dictionaryStream.AddReal(PdfName.Keys.YStep, value);
            }
        }

        public PdfMatrix Matrix
        {
            get
            {
                // A missing Matrix gives default(PdfMatrix); an array that ToMatrix cannot convert
                // is recorded as a problem and also gives the default.
                PdfArrayImpl arr = Document.GetArray(DictionaryStream[PdfName.Keys.Matrix]);
                if (arr == null)
                    return default(PdfMatrix);

                try
                {
                    return arr.ToMatrix(Document);
                }
                catch (InvalidCastException)
                {
                    Document.Problems.Add(
                        "{0} : Matrix array has wrong format",
                        arr.GetIdString());

                    return default(PdfMatrix);
                }
            }
        }

        public CanvasImpl Canvas
        {
            get { return m_canvas; }
        }

        public PdfStreamImpl DictionaryStream
        {
            get { return m_dictionaryStream; }
        }

        public PdfRotation Rotation
        {
            get { return PdfRotation.None; }
        }

        public ColorSpaceImpl ColorSpace
        {
            get { return m_colorSpace; }
        }

        public PdfArrayImpl ColorSpaceObject
        {
            get { return m_colorspaceObj; }
        }

        /// <summary>
        /// A missing Type is accepted, but a Type that is present must be /Pattern; PatternType
        /// must exist and equal 1.
        /// </summary>
        public static bool CanUse(ICore provider, PdfStreamImpl stream)
        {
            PdfNameImpl type = provider.GetName(stream[PdfName.Keys.Type]);
            if (type != null && type.Value != PdfName.Names.Pattern)
                return false;

            PdfNumberImpl patternType = provider.GetNumber(stream[PdfName.Keys.PatternType]);
            if (patternType == null)
                return false;

            return patternType.IntValue == 1;
        }

        /// <summary>
        /// ClearContents and CreateHyperLink do nothing here, and GetContents returns the pattern
        /// stream itself.
        /// </summary>
        public void ClearContents()
        {
        }

        public PdfDictionaryImpl GetContents()
        {
            return m_dictionaryStream;
        }

        public void CreateHyperLink(string text, double canvasX, double canvasY)
        {
        }

        /// <summary>
        /// Writes the given array as the pattern's BBox.
        /// </summary>
        public void UpdateMediaBox(PdfArrayImpl bbox)
        {
            m_dictionaryStream.Add(PdfName.Keys.BBox, bbox);
        }

        /// <summary>
        /// Colored patterns select the /Pattern colour space directly, while uncolored ones use the
        /// canvas's resource name for the [/Pattern base] array. CS is the stroking operator and cs
        /// the non-stroking one.
        /// </summary>
        public PageOperation CreateSetColorSpaceOperation(bool stroke, CanvasImpl canvas)
        {
            PdfNameImpl colorspaceValue;

            if (this.PaintType == PdfPatternPaintType.Colored)
                colorspaceValue = PdfNameImpl.CreateFromName(PdfName.Names.Pattern);
            else
                colorspaceValue = canvas.GetColorspaceName(this.ColorSpaceObject);

            string mno;
            if (stroke)
                mno = "CS";
            else
                mno = "cs";

            return new PageOperation(mno, colorspaceValue);
        }

        public PageOperation CreateSetColorOperation(bool stroke, ColorImpl color, CanvasImpl canvas)
        {
            System.Collections.Generic.List<PdfObjectImpl> operands;

            // For uncolored patterns the operands of the colour's own set-colour operation come
            // first, followed by the pattern name, so the list reserves one extra slot. Colored
            // patterns take the name alone.
            if (this.PaintType == PdfPatternPaintType.Uncolored)
            {
                PageOperation colorOperation = color.CreateSetColorOperation(stroke);

                operands = new System.Collections.Generic.List<PdfObjectImpl>(colorOperation.OperandCount + 1);
                for (int i = 0; i < colorOperation.OperandCount; i++)
                    operands.Add(colorOperation.GetOperand(i));
            }
            else
            {
                operands = new System.Collections.Generic.List<PdfObjectImpl>(1);
            }

            // The canvas supplies the resource name under which this pattern stream is referenced;
            // SCN is the stroking operator and scn the non-stroking one.
            PdfNameImpl patternName = canvas.GetPatternName(DictionaryStream);
            operands.Add(patternName);

            string mno;
            if (stroke)
                mno = "SCN";
            else
                mno = "scn";

            return new PageOperation(mno, operands.ToArray());
        }

        /// <summary>
        /// Compares canvas and colour space by reference; every constructor creates its own canvas,
        /// so this is true only for the same instance.
        /// </summary>
        public bool Equals(TilingPatternImpl pattern)
        {
            if (pattern == null)
                return false;

            if (m_canvas != pattern.Canvas)
                return false;

            if (m_colorSpace != pattern.ColorSpace)
                return false;

            return true;
        }

        /// <summary>
        /// Reads PaintType from the dictionary, so a malformed entry throws here too; the colour
        /// space is shown only for uncolored patterns.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.PaintType.ToString());

            if (this.PaintType == PdfPatternPaintType.Uncolored)
            {
                sb.Append(", ");
                sb.Append(this.ColorSpace);
            }

            sb.Append(", Width = ");
            sb.Append(this.Width);
            sb.Append(", Height = ");
            sb.Append(this.Height);
            return sb.ToString();
        }

        protected override PdfPattern createPublicPattern()
        {
            return new PdfTilingPattern(this);
        }

        protected override PatternImpl copyTo(
            IDocument newDocument,
            PdfDictionaryImpl newPatternDict, CopiedIndirectObjects copiedObjects)
        {
            // Called from PatternImpl.CopyTo with the already copied dictionary, which is cast to
            // a stream.
            PdfStreamImpl newStream = newPatternDict as PdfStreamImpl;
            return new TilingPatternImpl(newDocument,
                this, newStream, copiedObjects);
        }

        /// <summary>
        /// Builds and registers the array [/Pattern base], whose second element is the base colour
        /// space's object.
        /// </summary>
        private void addColorSpaceObject(IDocument document, ColorSpaceImpl colorSpace)
        {
            m_colorspaceObj = new PdfArrayImpl();
            document.Register(m_colorspaceObj);

            m_colorspaceObj.AddName(PdfName.Names.Pattern);
            m_colorspaceObj.Add(colorSpace.GetColorSpaceObject());
        }
    }
}
