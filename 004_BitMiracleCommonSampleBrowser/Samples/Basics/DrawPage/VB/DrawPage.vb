' Opens a PDF, draws its first page onto a white bitmap the size of the page, and saves that
' bitmap as a PNG file.
Imports System.Drawing
Imports System.Drawing.Imaging
Imports BitMiracle.Quaralix.Pdf
Imports BitMiracle.Quaralix.Pdf.Gdi

Namespace BitMiracle.Quaralix.Samples
    Public NotInheritable Class DrawPage
        Public Shared Sub Main()
            Using doc As New PdfDocument("Sample Data/sample.pdf")
                Dim page As PdfPage = doc.Pages(0)
                ' CInt rounds the page width and height to whole pixels.
                Using bitmap As New Bitmap(CInt(page.Width), CInt(page.Height))
                    Using g As Graphics = Graphics.FromImage(bitmap)
                        ' A new bitmap starts out transparent, so any area the page leaves
                        ' unpainted would stay transparent in the PNG.
                        g.Clear(Color.White)
                        page.Draw(g)
                    End Using

                    ' Saving happens after the Graphics object is disposed, once drawing is
                    ' finished.
                    bitmap.Save("DrawPage.png", ImageFormat.Png)
                End Using
            End Using
        End Sub
    End Class
End Namespace
