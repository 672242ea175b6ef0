/*
 * Wraps text into lines that fit a rectangle on a page and draws them with horizontal and vertical
 * alignment. PrepareLines splits the text into word, space and newline tokens and feeds them one
 * at a time through processToken, which appends to the current line or closes it via startNewLine;
 * finished lines and their measured widths land in m_lines. TextBox runs PrepareLines and then
 * drawTextInBox, which clips to the rectangle and draws no more lines than the box holds. Widths
 * and the default line height are taken from the page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BitMiracle.Quaralix.Pdf.Internal.Text
{
	class TextBoxRender
	{
		private const Char LineFeed = '\x000a';
		private const Char CarriageReturn = '\x000d';
		private const Char Space = '\x0020';

		private CanvasImpl m_page;
		private PdfTextAlign m_align;
		private PdfVerticalAlign m_verticalAlign;
		private Double m_lineHeight;
		/// <summary>
		/// Finished lines in top-to-bottom order, filled by startNewLine and at the end of
		/// PrepareLines, and read by drawTextInBox.
		/// </summary>
		private List<TextLine> m_lines = new List<TextLine>();
		private Boolean m_drawJustOneLine;
		private Boolean m_drawAtLeastOneLine;
		/// <summary>
		/// Counts characters taken into lines, including spaces dropped at a wrap and both chars of
		/// a CR LF pair.
		/// </summary>
		private Int32 m_outputCharCount;
		private PdfRectangle m_outputRect;

		private String m_currentLine;
		private Double m_currentLineWidth;
		private Int32 m_currentLineCharCount;

		private Double m_spaceWidth;
		private Double m_outputWidth;
		/// <summary>
		/// Set when a word was put on a line it does not fit: a word wider than the box, or
		/// overflow on the last allowed line.
		/// </summary>
		private Boolean m_hasNonOptimalLines;

		//
		// Public members
		//
		public TextBoxRender(CanvasImpl page, PdfTextAlign align,
			PdfVerticalAlign verticalAlign, Double lineHeight)
		{
			m_page = page;
			m_align = align;
			m_verticalAlign = verticalAlign;
			m_lineHeight = lineHeight;

			m_drawJustOneLine = false;
			m_drawAtLeastOneLine = false;
			m_outputCharCount = 0;
		}

		/// <summary>
		/// True when the lines from the last PrepareLines do not exceed what the box holds; the
		/// prepare loop can produce more lines than that, which makes this false.
		/// </summary>
		public Boolean TextFitsBox
		{
			get
			{
				Int32 linesMax = getTotalLinesInBox();
				return (m_lines.Count <= linesMax);
			}
		}

		public Boolean HasNonOptimalLines
		{
			get { return m_hasNonOptimalLines; }
		}

		public Int32 GetOutputCharacterCount()
		{
			return m_outputCharCount;
		}

		public Int32 GetOutputLineCount()
		{
			return m_lines.Count;
		}

		public void DrawJustOneLine(Boolean draw)
		{
			m_drawJustOneLine = draw;
		}

		public void DrawAtLeastOneLine(Boolean draw)
		{
			m_drawAtLeastOneLine = draw;
		}

		public void PrepareLines(String text, PdfRectangle rect)
		{
			// All per-run state is reset first, so one instance can prepare several texts in turn;
			// an empty text leaves zero lines.
			m_outputCharCount = 0;
			m_currentLineWidth = 0.0;
			m_currentLineCharCount = 0;
			m_currentLine = String.Empty;
			m_lines.Clear();
			m_outputRect = rect;

			Int32 n = text.Length;
			if (n == 0)
				return;

			// The space width must be known before calcOutputWidth, which compares the box width
			// against it.
			calcSpaceWidth();
			calcOutputWidth();

			Int32 linesMax = getTotalLinesInBox();
			m_hasNonOptimalLines = false;

			StringToken token = new StringToken();
			// processToken moves the index through ref: past a consumed token, or one step back
			// when a word must be retried on a fresh line. Layout stops once the lines exceed what
			// the box holds.
			for (Int32 i = 0; i < n; i++)
			{
				if (m_lines.Count > linesMax)
					break;

				token = getToken(text, i, n);
				processToken(token, ref i);
			}

			// Flushes the last line, which no newline or wrap closed.
			if (m_currentLineCharCount != 0)
			{
				m_outputCharCount += m_currentLineCharCount;
				TextLine line = new TextLine();
				line.Text = m_currentLine;
				line.Width = m_currentLineWidth;
				m_lines.Add(line);
			}
		}

		public void TextBox(String text, PdfRectangle rect)
		{
			PrepareLines(text, rect);
			drawTextInBox();
		}

		//
		// Protected members
		//

		// If token fits line, it's added to it.
		// It token doesn't fit, current line is saved and new one is started.
		// Method returns whether tha token was successfully added or not.
		protected Boolean processSpaceToken()
		{
			// Example: with line width 90, space width 5 and box width 94 the space does not fit;
			// it is counted as consumed but not added, so the next line does not start with a
			// blank.
			if (m_currentLineWidth + m_spaceWidth <= m_outputWidth)
				addToCurrentLine(Space.ToString(CultureInfo.InvariantCulture), m_spaceWidth);
			else
			{
				m_currentLineCharCount++;
				startNewLine();
				return false;
			}

			return true;
		}

		protected Double getLineHeight()
		{
			if (m_lineHeight < 0)  // negative value means single line spacing
				return m_page.GetTextHeight();

			return m_lineHeight;
		}

		protected Double getTextWidth(String text)
		{
			return m_page.GetTextWidth(text);
		}

		protected Int32 getTotalLinesInBox()
		{
			// Returns how many whole lines fit the box height. Example: height 50 and line height
			// 12 give 4; height 10 gives 0, or 1 when DrawAtLeastOneLine was set. DrawJustOneLine
			// forces 1 whatever the height, and a line height under 1 yields 0.
			if (m_drawJustOneLine)
				return 1;

			Double height = Math.Abs(m_outputRect.Height);
			Double lineHeight = getLineHeight();

			if (lineHeight < 1)
				return 0;

			Int32 value = (Int32)(height / lineHeight);
			if (value == 0 && m_drawAtLeastOneLine)
				value = 1;

			return value;
		}

		protected void calcSpaceWidth()
		{
			m_spaceWidth = getTextWidth(" ");
		}

		protected void calcOutputWidth()
		{
			m_outputWidth = m_outputRect.Width;
			// A box no wider than one space gets width 0, so every word goes through the
			// empty-line branch of processWordToken and each lands on its own line.
			if (m_outputWidth <= m_spaceWidth)
				m_outputWidth = 0.0;
		}

		protected void drawTextChunk(Double left, Double top, String chunk)
		{
			m_page.DrawString(new PdfPoint(left, top), 0, chunk);
		}

		protected void drawTextInBox()
		{
			if (m_lines.Count == 0)
				return;

			Double lineHeight = getLineHeight();
			// Only lines that fit are drawn, even if PrepareLines produced more.
			Int32 linesToDraw = Math.Min(m_lines.Count, getTotalLinesInBox());
			Double totalHeight = linesToDraw * lineHeight;

			Double boxHeight = Math.Abs(m_outputRect.Height);
			Double currY = m_outputRect.Top;
			// currY advances by lineHeight per line from Top; Bottom and Center shift the block by
			// all or half of the spare height. Example: box 100 and three lines of 20 give a
			// Center shift of 20.
			switch (m_verticalAlign)
			{
				case PdfVerticalAlign.Bottom:
					currY += boxHeight - totalHeight;
					break;
				case PdfVerticalAlign.Center:
					currY += (boxHeight - totalHeight) / 2;
					break;
			}

			Double width = m_outputRect.Width;
			// The clip keeps overflowing words inside the rectangle; it must be paired with
			// removeClippingRectangle, which restores the saved graphics state.
			setClippingRectangle();
			for (Int32 i = 0; i < linesToDraw; i++)
			{
				Double currX = m_outputRect.Left;
				Double lineWidth = m_lines[i].Width;
				// Right and Center place each line by its measured width; Left and any other value
				// draw at the box's left edge.
				switch (m_align)
				{
					case PdfTextAlign.Right:
						currX += width - lineWidth;
						break;
					case PdfTextAlign.Center:
						currX += (width - lineWidth) / 2;
						break;
				}

				drawTextChunk(currX, currY, m_lines[i].Text);
				currY += lineHeight;
			}

			removeClippingRectangle();
		}

		protected void setClippingRectangle()
		{
			// State is saved before clipping so RestoreState can undo the clip; the path is reset
			// so only the box rectangle forms it.
			m_page.SaveState();
			m_page.ResetPath();
			m_page.AppendRectangle(m_outputRect);
			m_page.SetClip(PdfFillMode.Winding);
		}

		protected void removeClippingRectangle()
		{
			m_page.RestoreState();
		}

		protected void startNewLine()
		{
			// Closes the current line as it stands, adds its chars to the output count and starts
			// an empty one; a newline on an empty line thus adds an empty line.
			TextLine line = new TextLine();
			line.Text = m_currentLine;
			line.Width = m_currentLineWidth;
			m_lines.Add(line);

			m_currentLineWidth = 0.0;
			m_outputCharCount += m_currentLineCharCount;
			m_currentLineCharCount = 0;
			m_currentLine = String.Empty;
		}

		//
		// Private members
		//
		private static readonly Char[] WhiteSpace = new Char[] {LineFeed, CarriageReturn, Space};

		/// <summary>
		/// Reads one token at start: a CR optionally followed by LF, a lone LF, a single space, or
		/// a word running up to the next CR, LF or space. Other whitespace such as tabs stays part
		/// of a word, and a word has at least one char since text[start] is none of the three.
		/// </summary>
		private static StringToken getToken(String text, Int32 start, Int32 length)
		{
			StringToken token = new StringToken();
			Int32 tokenLength;
			if (text[start] == CarriageReturn)	// '\r\n'
			{
				token.Type = StringTokenType.Newline;
				tokenLength = 1;

				// The bounds check keeps a CR at the very end from reading past the string; CR LF
				// counts as one 2-char newline.
				if (start != length - 1 && text[start + 1] == LineFeed)
					tokenLength++;
			}
			else if (text[start] == LineFeed) // '\n'
			{
				token.Type = StringTokenType.Newline;
				tokenLength = 1;
			}
			else if (text[start] == Space) // ' '
			{
				token.Type = StringTokenType.Space;
				tokenLength = 1;
			}
			else
			{
				token.Type = StringTokenType.Word;
				tokenLength = 0;

				for (Int32 i = start; i < length; i++)
				{
					if (Array.IndexOf(WhiteSpace, text[i]) != -1)
						break;

					tokenLength++;
				}
			}

			token.Content = text.Substring(start, tokenLength);

			return token;
		}

		/// <summary>
		/// Returns false when the token was not placed, and then the index is not advanced here: a
		/// word has already stepped it back for a retry, and a dropped space, being one char, is
		/// passed over by the caller's i++ anyway. For a placed token the index moves to its last
		/// char before the caller's i++.
		/// </summary>
		private Boolean processToken(StringToken token, ref Int32 startCharIndex)
		{
			if (token.Type == StringTokenType.Word)
			{
				Boolean tokenProcessed = processWordToken(token, ref startCharIndex);
				if (!tokenProcessed)
					return false;
			}
			else if (token.Type == StringTokenType.Space)
			{
				Boolean tokenProcessed = processSpaceToken();
				if (!tokenProcessed)
					return false;
			}
			else if (token.Type == StringTokenType.Newline)
			{
				m_currentLineCharCount += token.Content.Length;
				startNewLine();
			}

			startCharIndex += token.Content.Length - 1;

			return true;
		}

		/// <summary>
		/// Places a word on the current line or wraps. Example: box width 100, line width 70 and
		/// word width 40 wrap, unless this is the last line the box allows, where the word is
		/// appended past the edge.
		/// </summary>
		private Boolean processWordToken(StringToken token, ref Int32 startCharIndex)
		{
			Double width = getTextWidth(token.Content);

			if (m_currentLineWidth + width <= m_outputWidth)
				addToCurrentLine(token.Content, width);
			else if (m_currentLineWidth < 1)
			{
				// A line still empty (width below 1) takes the word even when it is wider than the
				// box, so a long word cannot cause endless wrapping.
				addToCurrentLine(token.Content, width);
				m_hasNonOptimalLines = true;
			}
			else
			{
				Boolean lastLine = (m_lines.Count == getTotalLinesInBox() - 1);
				if (lastLine)
				{
					addToCurrentLine(token.Content, width);
					m_hasNonOptimalLines = true;
				}
				else
				{
					startNewLine();
					// Stepping the index back makes the caller's loop re-read the same word, now
					// on the new empty line.
					startCharIndex--;
					return false;
				}
			}

			return true;
		}

		private void addToCurrentLine(String text, Double width)
		{
			m_currentLine += text;
			m_currentLineWidth += width;
			m_currentLineCharCount += text.Length;
		}

		private struct StringToken
		{
			public StringTokenType Type;
			public String Content;
		}

		private enum StringTokenType
		{
			Word = 0,
			Space = 1,
			Newline = 2
		}

		private struct TextLine
		{
			public Double Width;
			public String Text;
		}
	}
}
