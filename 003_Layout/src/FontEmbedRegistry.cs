/*
 * Registers each font once, keyed by its Id, together with an embed mode. ApplyEmbedding then
 * applies each stored mode to its font. A later AddFont call for the same Id keeps the first
 * registration.
 */
using System;
using System.Collections.Generic;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

class FontEmbedRegistry
{
    private readonly Dictionary<string, (PdfFont font, FontEmbedMode embedMode)> fonts = 
        new Dictionary<string, (PdfFont, FontEmbedMode)>();

    public void AddFont(PdfFont font, FontEmbedMode? embedMode)
    {
        string fontId = font.Id;
        if (fonts.TryGetValue(fontId, out var registration))
        {
            // check whether given embed mode is different
            if (embedMode.HasValue)
            {
                if (registration.embedMode != embedMode.Value)
                {
                    throw new ArgumentException(
                        $"The same font is already added with a different embed rule '{registration.embedMode}'", 
                        nameof(embedMode));
                }
            }

            return;
        }

        FontEmbedMode newEmbedMode;
        if (embedMode.HasValue)
            newEmbedMode = embedMode.Value;
        else
            newEmbedMode = font.IsBuiltIn() ? FontEmbedMode.DoNotEmbed : FontEmbedMode.EmbedUsedGlyphs;  

        fonts.Add(fontId, (font, newEmbedMode));
    }

    /// <summary>
    /// Unused glyphs are removed at the moment this runs, so the result depends on which glyphs
    /// were used before the call.
    /// </summary>
    public void ApplyEmbedding()
    {
        foreach ((PdfFont font, FontEmbedMode embedMode) in fonts.Values)
        {
            switch (embedMode)
            {
                case FontEmbedMode.EmbedAllGlyphs:
                    font.Embed();
                    break;

                case FontEmbedMode.EmbedUsedGlyphs:
                    font.RemoveUnusedGlyphs();
                    break;

                case FontEmbedMode.DoNotEmbed:
                    font.Unembed();
                    break;

                default:
                    // Any enum value outside the three handled modes stops the loop with an
                    // exception.
                    throw new InvalidOperationException($"Unsupported font embed style: {embedMode}");
            }
        }
    }
}
