/*
 * Tests the built JsonAddToPDF program end to end by starting its dll through dotnet with a JSON
 * string, an input PDF and a new output path, then reading the result. Line and Text each build
 * one drawing entry, Page wraps entries into one page with a single process, and Run starts the
 * program and returns the output path. The checks read raw page content streams and form XObjects
 * with iTextSharp, stderr, or text extracted by pdftotext.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using iTextSharp.text.pdf;
using Xunit;

namespace JsonAddToPDF.Tests
{
    // Runs the built program as a user does, one process a run (Program keeps its pages in a static list).
    public class ProgramTests
    {
        static readonly string Input = Path.Combine(AppContext.BaseDirectory, "input.pdf"); // two pages, 612 x 792

        /// <summary>
        /// Each call writes to a new GUID-named file in the temp folder, so runs never share
        /// output. Stderr is read to the end before WaitForExit, so a full pipe cannot block the
        /// child.
        /// </summary>
        static string Run(string json, string input, out string stderr)
        {
            string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            var start = new ProcessStartInfo("dotnet") { RedirectStandardError = true };
            foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "JsonAddToPDF.dll"), json, input, output })
                start.ArgumentList.Add(arg);
            // Only the child's environment gets FONT_PATH; this test process is unchanged.
            start.Environment["FONT_PATH"] = "/usr/share/fonts/truetype/arphic-gbsn00lp/gbsn00lp.ttf";
            using Process process = Process.Start(start);
            stderr = process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        static string Line(int red, int green, int blue) =>
            $@"{{""type"":""line"",""width"":2,""red"":{red},""green"":{green},""blue"":{blue},""iseraser"":0,""points"":[{{""cx"":256,""cy"":362}},{{""cx"":512,""cy"":724}}]}}";

        static string Text(int red, int green, int blue) =>
            $@"{{""type"":""text"",""red"":{red},""green"":{green},""blue"":{blue},""startX"":100,""startY"":250,""width"":400,""height"":40,""size"":40,""isbold"":0,""text"":""请核对 check"",""time"":""2026-12-11 10:31""}}";

        /// <summary>
        /// The page number in the JSON is zero-based: the tests expect page 0 on PDF page 1 and
        /// page 1 on page 2.
        /// </summary>
        static string Page(int page, params string[] datas) =>
            $@"{{""page"":{page},""processes"":[{{""username"":""张三"",""sendtime"":""2026-12-11 10:30"",""datas"":[{string.Join(",", datas)}]}}]}}";

        /// <summary>
        /// ASCII is enough to match operators and numbers; any non-ASCII bytes decode as '?'.
        /// </summary>
        static string Content(PdfReader reader, int page) => Encoding.ASCII.GetString(reader.GetPageContent(page));

        [Fact]
        public void LineIsStrokedInItsColourAndWidthAtTheScaledPlaces()
        {
            // On a 612 x 792 page, point 256,362 becomes 153 and 792 - 198 = 594, and 512,724
            // becomes 306,396. Colour 255,51,51 divided by 255 gives the stroke colour 1 0.2 0.2
            // RG.
            var reader = new PdfReader(Run($"[{Page(0, Line(255, 51, 51))}]", Input, out _));
            // x * 612 / 1024 and 792 - y * 792 / 1448
            Assert.Contains("1 0.2 0.2 RG\n2 w\n153 594 m\n306 396 l\nS", Content(reader, 1));
        }

        [Fact]
        public void AnnotationsLandOnTheirPageOnlyAndNullProcessesAreSkipped()
        {
            // The entry with null processes must leave page 1 without any stroke colour.
            var reader = new PdfReader(Run($@"[{{""page"":0,""processes"":null}},{Page(1, Line(255, 51, 51))}]", Input, out _));
            var input = new PdfReader(Input);
            Assert.Equal(2, reader.NumberOfPages);
            Assert.DoesNotContain("RG", Content(reader, 1));
            Assert.Contains("153 594 m", Content(reader, 2));
            for (int i = 1; i <= 2; i++)
            {
                // Every form XObject on an output page must hold exactly the bytes of that input
                // page's content.
                PdfDictionary forms = reader.GetPageN(i).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
                foreach (PdfName name in forms.Keys)
                    Assert.Equal(input.GetPageContent(i), PdfReader.GetStreamBytes((PrStream)PdfReader.GetPdfObject(forms.Get(name))));
            }
        }

        [Fact]
        public void MissingInputPdfIsReportedOnStderr()
        {
            // Run still requires exit code 0, so a missing input is reported on stderr without
            // failing the process or writing output.
            string output = Run($"[{Page(0, Line(255, 51, 51))}]", "missing.pdf", out string stderr);
            Assert.Contains("missing.pdf", stderr);
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void NoteIsWrittenWithUserNameAndTimeBeneath()
        {
            string output = Run($"[{Page(0, Text(200, 0, 0))}]", Input, out _);
            // Extracts only page 1 to stdout, read as UTF-8 so the non-ASCII note compares
            // correctly.
            var start = new ProcessStartInfo("pdftotext") { RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            foreach (string arg in new[] { "-f", "1", "-l", "1", output, "-" })
                start.ArgumentList.Add(arg);
            using Process process = Process.Start(start);
            string text = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            int note = text.IndexOf("请核对 check");
            Assert.True(note >= 0, text);
            // The user name with the entry's time field, not sendtime, must come after the note
            // text.
            Assert.True(text.IndexOf("张三 2026-12-11 10:31") > note, text);
        }

        [Fact]
        public void LineAndNoteComeOutInTheirColours()
        {
            var reader = new PdfReader(Run($"[{Page(0, Line(255, 0, 51), Text(51, 255, 0))}]", Input, out _));
            string content = Content(reader, 1);
            Assert.Contains("1 0 0.2 RG", content);
            // Lowercase rg sets the fill colour used for the note, and uppercase RG sets the
            // stroke colour for the line.
            Assert.Contains("0.2 1 0 rg", content);
        }
    }
}
