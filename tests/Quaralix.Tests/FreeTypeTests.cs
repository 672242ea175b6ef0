using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using BitMiracle.FreeType.Classic;
using BitMiracle.FreeTypeLayout;
using Xunit;

namespace Quaralix.Tests
{
    public class FreeTypeTests : IDisposable
    {
        private const string FontPath = "/usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf";

        private readonly FT_Library m_library;
        private readonly FT_Face m_face;

        public FreeTypeTests()
        {
            Assert.Equal(0, FT_Library.FT_Init_FreeType(out m_library));
            Assert.Equal(0, FT_Face.FT_New_Memory_Face(m_library, File.ReadAllBytes(FontPath), 0, out m_face));
        }

        public void Dispose()
        {
            FT_Face.FT_Done_Face(m_face);
            FT_Library.FT_Done_FreeType(m_library);
        }

        private int glyph(char c)
        {
            return FT_Face.FT_Get_Char_Index(m_face, c);
        }

        [Fact]
        public void FaceFromBytesGivesNamesGlyphsAndUnscaledAdvance()
        {
            Assert.Equal("Liberation Sans", m_face.FamilyName);
            Assert.Equal("Regular", m_face.StyleName);
            Assert.Equal(glyph('A'), FT_Face.FT_Get_Name_Index(m_face, "A"));

            // The font's hmtx gives glyph 'A' (index 36) an advance of 1366 of 2048 units.
            Assert.Equal(0, FT_Face.FT_Load_Glyph(m_face, glyph('A'), (int)FT_Face.FT_LOAD_NO_SCALE));
            Assert.Equal(1366, m_face.Glyph.Metrics.HoriAdvance);
            Assert.Equal(2048, m_face.Units_per_EM);

            // 12 pt at 96 dpi is 16 pixels per em: 1366 / 2048 * 16 * 64 = 683 in 26.6.
            Assert.Equal(0, FT_Face.FT_Set_Char_Size(m_face, 0, 12 * 64, 96, 96));
            FT_Face.FT_Load_Glyph(m_face, glyph('A'), 10);
            Assert.Equal(683, m_face.Glyph.Advance.X);
        }

        [Fact]
        public void BytesThatAreNoFontGiveAnErrorAndNoFace()
        {
            FT_Face face;
            Assert.NotEqual(0, FT_Face.FT_New_Memory_Face(m_library, new byte[100], 0, out face));
            Assert.Null(face);
        }

        [Fact]
        public void OutlineDecompositionCallsBackPerSegment()
        {
            var calls = new List<string>();
            var funcs = new FT_Outline_Funcs(
                (to, user) => { calls.Add("M" + user); return 0; },
                (to, user) => { calls.Add("L"); return 0; },
                (control, to, user) => { calls.Add("Q"); return 0; },
                (control1, control2, to, user) => { calls.Add("C"); return 0; },
                0, 0);

            // 'H' is straight lines only; 'o' is two contours of quadratic arcs.
            FT_Face.FT_Load_Glyph(m_face, glyph('H'), (int)FT_Face.FT_LOAD_NO_SCALE);
            Assert.Equal(0, m_face.Glyph.Outline.FT_Outline_Decompose(funcs, "u"));
            Assert.Equal("Mu", calls[0]);
            Assert.Equal(new[] { "L", "Mu" }, new SortedSet<string>(calls));

            calls.Clear();
            FT_Face.FT_Load_Glyph(m_face, glyph('o'), (int)FT_Face.FT_LOAD_NO_SCALE);
            m_face.Glyph.Outline.FT_Outline_Decompose(funcs, "u");
            Assert.Equal(2, calls.FindAll(c => c == "Mu").Count);
            Assert.Contains("Q", calls);
            Assert.DoesNotContain("C", calls);

            // An exception in a callback stops the walk and reaches the caller.
            var failing = new FT_Outline_Funcs(
                (to, user) => throw new InvalidOperationException("stop"),
                (to, user) => 0, (control, to, user) => 0, (control1, control2, to, user) => 0, 0, 0);
            Assert.Throws<InvalidOperationException>(() => m_face.Glyph.Outline.FT_Outline_Decompose(failing, null));
        }

        [Fact]
        public void RenderedGlyphBitmapFollowsTheSizeSet()
        {
            // 12 pt at 96 dpi is 16 pixels per em: the scale from 2048 units to 26.6 pixels is
            // 16 * 64 / 2048 = 0.5 in 16.16, and 'H' (1409 units tall) is 11 pixels tall.
            FT_Face.FT_Set_Char_Size(m_face, 0, 12 * 64, 96, 96);
            Assert.Equal(0x8000, m_face.Size.Metrics.HorizontalScale);

            FT_Face.FT_Load_Glyph(m_face, glyph('H'), 0);
            Assert.Equal(0, FT_GlyphSlot.FT_Render_Glyph(m_face.Glyph, FT_Render_Mode.FT_RENDER_MODE_NORMAL));
            FT_Bitmap bitmap = m_face.Glyph.Bitmap;
            Assert.Equal(11, bitmap.Rows);
            Assert.Equal(11, m_face.Glyph.BitmapTop);
            Assert.Contains((byte)255, bitmap.Buffer);
            Assert.Contains((byte)0, bitmap.Buffer);
        }

        [Fact]
        public void DrawFromBaselineFillsTheGlyphsAboveTheBaseline()
        {
            using (var bitmap = new Bitmap(200, 60))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.PageUnit = GraphicsUnit.Pixel;
                var text = new FontText(new FontFace(m_face), new[] { glyph('H'), glyph('H') });

                // 36 pt at 96 dpi is 48 pixels per em: two H glyphs about 70 pixels wide and 33
                // tall, from x = 10 and up from y = 50.
                GraphicsContext.DrawFromBaseline(text, 36, graphics, 10, 50, Brushes.Black);

                Assert.True(TestFiles.DarkPixels(bitmap, 10, 15, 70, 35) > 500);
                Assert.Equal(0, TestFiles.DarkPixels(bitmap, 0, 0, 200, 15));
                Assert.Equal(0, TestFiles.DarkPixels(bitmap, 0, 51, 200, 9));
                Assert.Equal(0, TestFiles.DarkPixels(bitmap, 85, 0, 115, 60));
            }
        }
    }
}
