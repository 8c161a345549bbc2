/*
 * Drives RapidTextBox through a TestBox helper with the default RapidSettings. Each test loads
 * rows, then checks the formatted text that GetText returns with true, the rows the control moves
 * to and the events it raises, and colours found in painted bitmaps. Pose is an inline robtarget
 * that the settings shorten to '*', and Rows builds numbered rows from a format. The zoom test
 * changes the font index shared through FPUserSysSettings, so it restores index 5 in a finally
 * block to keep later boxes at their starting size.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Settings;
using RapidViewExample;
using Xunit;

namespace RapidTextBoxTests
{
    public class RapidTextBoxTests
    {
        /// <summary>
        /// Four bracketed groups with no nested brackets, which is the shape the first replace
        /// pattern matches.
        /// </summary>
        private const string Pose = "[[500,0,600],[0,0,1,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]";

        /// <summary>
        /// Numbers from 1 so each number equals its row. For example, Rows(3, "x{0}") gives x1, x2,
        /// x3.
        /// </summary>
        private static string[] Rows(int count, string format)
        {
            return Enumerable.Range(1, count).Select(i => string.Format(format, i)).ToArray();
        }

        [Fact]
        public void SetTextShortensInlinePositionsAndExpandsTabs()
        {
            TestBox box = new TestBox().Show("MODULE M", "\tCONST robtarget p := " + Pose + ";", "\t\tMoveJ " + Pose + ", v1000, z50, tool0;");
            // With TabStops 4, two tabs become eight spaces and the pose becomes '*'. GetText(3)
            // with one argument still returns the original row.
            Assert.Equal("        MoveJ *, v1000, z50, tool0;", box.GetText(3, 0, -1, true));
            Assert.Equal("\t\tMoveJ " + Pose + ", v1000, z50, tool0;", box.GetText(3));
            // A CONST robtarget declaration keeps its value in full, and only its tab is expanded.
            Assert.Equal("    CONST robtarget p := " + Pose + ";", box.GetText(2, 0, -1, true));

            // Lines indented with spaces are still found to be comments or declarations.
            box = new TestBox().Show("MODULE M", "  ! MoveL " + Pose + ", v500, z50, tool0;", "  VAR robtarget q := " + Pose + ";");
            // Equal formatted and original text shows that nothing was shortened, and these rows
            // have no tabs to expand.
            Assert.Equal(box.GetText(2), box.GetText(2, 0, -1, true));
            Assert.Equal(box.GetText(3), box.GetText(3, 0, -1, true));
        }

        [Fact]
        public void FourArgumentSetTextFormatsTheRestOnThePoolThread()
        {
            TestBox box = new TestBox();
            // Row 80 reaches its formatted form only after SetText returns, so the check polls for
            // up to 5000 ms instead of asserting once.
            box.SetText(string.Join("\n", Rows(80, "\tMoveJ " + Pose + ", v{0}, z50, tool0;")), 1, 80, true);
            Assert.True(SpinWait.SpinUntil(() => box.GetText(80, 0, -1, true) == "    MoveJ *, v80, z50, tool0;", 5000));
        }

        [Fact]
        public void RowsOutsideTheBufferAreRequestedAndAppendTextExtendsIt()
        {
            string[] rows = Rows(60, "\tWaitTime {0};");
            TestBox box = new TestBox();
            // Only rows 1 to 30 are loaded, while the total row count is given as 60.
            box.SetText(string.Join("\n", rows.Take(30)), 1, 1, 60, true, 1);
            int requested = -1;
            box.TextRequested += (sender, e) => requested = e.TopMostRow;
            // Row 40 lies outside the buffer, so TextRequested fires with 40 as the wanted top
            // row.
            box.GoTo(40, -1);
            Assert.Equal(40, requested);

            // Once rows 31 to 60 are appended, row 40 is in the buffer, so the same GoTo raises no
            // request and moves directly.
            box.AppendText(string.Join("\n", rows.Skip(30)) + "\n", 31);
            requested = -1;
            box.GoTo(40, -1);
            Assert.Equal(-1, requested);
            Assert.Equal(40, box.TopMostRow);
            Assert.Equal("    WaitTime 45;", box.GetText(45, 0, -1, true));
        }

        [Fact]
        public void ScrollingAndPagingStayWithinTheScrollRows()
        {
            TestBox box = new TestBox().Show(Rows(60, "\tWaitTime {0};"));
            box.MinScrollRow = 3;
            List<int> navigated = new List<int>();
            box.TextNavigation += (sender, e) => navigated.Add(e.Row);
            // The asserts below show that paging moves by one more row than the editor shows.
            int page = box.NoOfEditorRows + 1;
            int max = box.MaxScrollRow;
            // The last scroll row puts row 60 at the bottom. With 20 editor rows it is 41.
            Assert.Equal(60 - box.NoOfEditorRows + 1, max);

            // Trace with 20 editor rows (max 41, page 21): GoTo(55) clamps to 41, ScrollDown stays
            // at 41, PageUp gives 20, ScrollUp(1) gives 19, PageDown gives 40, and ScrollUp(100)
            // stops at MinScrollRow 3.
            box.GoTo(55, -1);
            Assert.Equal(max, box.TopMostRow);
            box.ScrollDown(1);
            Assert.Equal(max, box.TopMostRow);
            box.PageUp();
            Assert.Equal(max - page, box.TopMostRow);
            box.ScrollUp(1);
            Assert.Equal(max - page - 1, box.TopMostRow);
            box.PageDown();
            Assert.Equal(max - 1, box.TopMostRow);
            box.ScrollUp(100);
            Assert.Equal(3, box.TopMostRow);
            // TextNavigation fires for every move, including the ScrollDown that stays at max.
            Assert.Equal(new[] { max, max, max - page, max - page - 1, max - 1, 3 }, navigated);

            // With the last row cut off, the bottom row is the last whole one, painted or not.
            box.Height = (int)box.Cell.Height * 10 + 2;
            // The height fits ten whole rows plus two pixels, so the bottom row is TopMostRow + 9
            // both before and after painting.
            int bottom = box.BottonMostRow;
            box.PaintToBitmap();
            Assert.Equal(box.TopMostRow + 9, bottom);
            Assert.Equal(bottom, box.BottonMostRow);
        }

        [Fact]
        public void ZoomChangesTheFontAndAClickOnZoomIsKeptForTheNextBox()
        {
            TestBox box = new TestBox().Show(Rows(60, "\tWaitTime {0};"));
            float size = box.Font.Size;
            int editorRows = box.NoOfEditorRows;
            box.ZoomOut();
            // One ZoomOut lowers the size by ZoomStep, and more rows then fit.
            Assert.Equal(size - 2, box.Font.Size);
            Assert.True(box.NoOfEditorRows > editorRows);
            box.ZoomIn();
            Assert.Equal(size, box.Font.Size);
            try
            {
                box.PaintToBitmap();
                // A click at this point raises the font as ZoomIn would. Unlike ZoomIn, the click
                // also stores the new index, which a new TestBox then starts with.
                box.ClickAt(box.Width - 140, 25);
                Assert.Equal(size + 2, box.Font.Size);
                Assert.Equal(size + 2, new TestBox().Font.Size);
            }
            finally
            {
                new FPUserSysSettings().RapidEditorFontIndex = 5;
            }
        }

        [Fact]
        public void AClickReportsTheRowAndBothColumns()
        {
            TestBox box = new TestBox().Show("MODULE M", "\t\tMoveJ " + Pose + ", v1000, z50, tool0;");
            TextPositionClickedEventArgs clicked = null;
            box.TextPositionClicked += (sender, e) => clicked = e;
            box.PaintToBitmap();
            // Formatted column 29 falls on tool0, but in the original row two tabs and the full
            // pose come before it. FormatIndex gives the former and OrginalIndex the latter.
            int column = "        MoveJ *, v1000, z50, ".Length;
            // Clicking at 1.5 cell heights lands in the middle of the second row.
            box.ClickAt(box.ColumnX(column), (int)(box.Cell.Height * 1.5));
            Assert.Equal(2, clicked.OriginalRow);
            Assert.Equal(column, clicked.ColumnInfo.FormatIndex);
            Assert.Equal(box.GetText(2).IndexOf("tool0"), clicked.ColumnInfo.OrginalIndex);
        }

        [Fact]
        public void SelectionAndTextRanges()
        {
            TestBox box = new TestBox().Show("MODULE M", "\tPROC main()", "\t\tWaitTime 1;", "\tENDPROC");
            Color selected = box.Settings.SelectedText.BackColor;
            // RowBand counts from 0, so band 1 is row 2. The selection covers rows 2 and 3 only.
            Assert.True(box.SelectTextRange(2, 1, 3, 5));
            Bitmap bmp = box.PaintToBitmap();
            Assert.False(TestBox.Has(bmp, selected, box.RowBand(0, 0, box.Width)));
            Assert.True(TestBox.Has(bmp, selected, box.RowBand(1, 0, box.Width)));
            Assert.True(TestBox.Has(bmp, selected, box.RowBand(2, 0, box.Width)));
            Assert.False(TestBox.Has(bmp, selected, box.RowBand(3, 0, box.Width)));

            box.ClearSelection();
            Assert.False(TestBox.Has(box.PaintToBitmap(), selected, box.ClientRectangle));
            // An end column before the start column on the same row is refused.
            Assert.False(box.SelectTextRange(3, 5, 3, 2));

            // Both end columns are inclusive. Row 3 columns 0 to 5 give "\t\tWait", and columns 2
            // to 9 give "WaitTime". With false, the tabs are kept.
            Assert.Equal("PROC main()\n\t\tWait", box.GetTextRange(2, 1, 3, 5, false));
            Assert.Equal("WaitTime", box.GetText(3, 2, 9, false));
            Assert.Equal("\t\t", box.GetLineIndent(3));
        }

        [Fact]
        public void KeywordsAndCommentsAreColouredAlsoBesideASelection()
        {
            TestBox box = new TestBox().Show("MODULE M", "\t! Picks a part", "\tPROC main()", "\t\tWaitTime 1;");
            Color keyword = box.Settings.KeyWordColor, comment = box.Settings.CommentColor;
            Bitmap bmp = box.PaintToBitmap();
            // Starting the bands at x 27 skips the panes left of the text. The comment row is
            // green without any blue.
            Assert.True(TestBox.Has(bmp, keyword, box.RowBand(0, 27, box.Width)));
            Assert.True(TestBox.Has(bmp, comment, box.RowBand(1, 27, box.Width)));
            Assert.False(TestBox.Has(bmp, keyword, box.RowBand(1, 27, box.Width)));
            Assert.False(TestBox.Has(bmp, keyword, box.RowBand(3, 27, box.Width)));

            // Columns 6 to 9 of "\tPROC main()" select main, leaving PROC beside the selection to
            // be coloured blue.
            Assert.True(box.SelectTextRange(3, 6, 3, 9));
            bmp = box.PaintToBitmap();
            Assert.True(TestBox.Has(bmp, box.Settings.SelectedText.BackColor, box.RowBand(2, 27, box.Width)));
            Assert.True(TestBox.Has(bmp, keyword, box.RowBand(2, 27, box.Width)));
            box.ClearSelection();
            Assert.True(TestBox.Has(box.PaintToBitmap(), keyword, box.RowBand(2, 27, box.Width)));

            // A box grown past its first size is painted to its new edges.
            box.Size = new Size(600, 400);
            // The box is grown after its first paint, and a pixel near the new bottom edge must be
            // the text background.
            Assert.Equal(box.Settings.Text.BackColor.ToArgb(), box.PaintToBitmap().GetPixel(300, 390).ToArgb());
        }

        [Fact]
        public void TheTextStartsRightOfALineNumberPaneWidenedForItsRows()
        {
            string text = string.Join("\n", Rows(100, "WaitTime {0};"));
            TestBox box = new TestBox();
            // Row numbers run from 10000 to 10100, so the line number pane must fit five digits.
            box.SetText(text, 10000, 10000, 10100, true, 1);
            Bitmap shown = box.PaintToBitmap();
            Assert.Equal(0, box.LeftMostColumn);

            box.DebugPaneVisible = false;
            box.DebugPaneVisible = true;
            // Hiding and showing the debug pane leaves the picture unchanged. A SetText after
            // ScrollRight also returns the view to column 0.
            Assert.True(TestBox.Same(shown, box.PaintToBitmap()));
            box.ScrollRight();
            box.SetText(text, 10000, 10000, 10100, true, 1);
            Assert.True(TestBox.Same(shown, box.PaintToBitmap()));
        }

        private static readonly string[] Header = { "%%%", "  VERSION:1", "  LANGUAGE:ENGLISH", "%%%" };

        [Fact]
        public void LinesMatchingTheHiddenPatternAreSkipped()
        {
            string[] rows = Header.Concat(new[] { "MODULE M" }).Concat(Rows(30, "\tWaitTime {0};")).ToArray();
            TestBox box = new TestBox().Show(rows);
            TestBox shown = new TestBox(new RapidSettings { HideText = false }).Show(rows);
            // Header rows 1 to 4 are hidden, and the view ends four rows further down than with
            // nothing hidden.
            Assert.Equal(new[] { false, false, false, false, true }, Enumerable.Range(1, 5).Select(box.IsLineVisible));
            Assert.True(shown.IsLineVisible(2));
            Assert.Equal(shown.BottonMostRow + 4, box.BottonMostRow);
            box.GoTo(2, -1);
            // GoTo(2) lands on row 5, the first visible row, and ScrollUp cannot move above it.
            Assert.Equal(5, box.TopMostRow);
            box.ScrollUp(1);
            Assert.Equal(5, box.TopMostRow);

            // A hidden max scroll row moves the view to the visible row above it.
            rows = Rows(40, "\tWaitTime {0};").Concat(Header).Concat(Rows(box.NoOfEditorRows - 4, "\tWaitTime {0};")).ToArray();
            box = new TestBox().Show(rows);
            // The box holds 40 + 4 + (n - 4) = n + 40 rows for n editor rows, so the max scroll
            // row is 41, the hidden first %%% row. GoTo(50) therefore ends on row 40.
            Assert.Equal(41, box.MaxScrollRow);
            box.GoTo(50, -1);
            Assert.Equal(40, box.TopMostRow);
        }

        [Fact]
        public void AppendedLinesAreHiddenTheSameWay()
        {
            // Headers sit at rows 1 to 4 and 25 to 28, with 38 rows in all. The second header lies
            // wholly in the text appended from row 21.
            string[] rows = Header.Concat(Rows(20, "\tWaitTime {0};")).Concat(Header).Concat(Rows(10, "\tWaitTime {0};")).ToArray();
            // Each text may end with a newline or not.
            foreach (string end in new[] { "\n", string.Empty })
            {
                TestBox box = new TestBox();
                box.SetText(string.Join("\n", rows.Take(20)) + end, 1, 1, rows.Length, true, 1);
                box.AppendText(string.Join("\n", rows.Skip(20)) + end, 21);
                Assert.Equal(new[] { false, true, true, false, false, false, true }, new[] { 4, 5, 24, 25, 26, 28, 29 }.Select(box.IsLineVisible));
                // rows[37] is row 38, the last appended row, returned unchanged.
                Assert.Equal(rows[37], box.GetText(38));
            }
        }

        [Fact]
        public void PointersAndSyntaxErrorsAreDrawnAtTheirRows()
        {
            TestBox box = new TestBox().Show("MODULE M", "\tPROC main()", "\t\tWaitTime 1;", "\tENDPROC", "ENDMODULE");
            // Judging by the bands checked below, the program pointer is drawn between x 10 and
            // 27, the motion pointer left of x 10, and a syntax error colours the row's text red.
            box.SetProgramPointer(3);
            box.SetMotionPointer(4);
            box.SetSyntaxError(2);
            Bitmap bmp = box.PaintToBitmap();
            Assert.True(TestBox.Has(bmp, Color.Orange, box.RowBand(2, 10, 27)));
            Assert.False(TestBox.Has(bmp, Color.Orange, box.RowBand(3, 10, 27)));
            Assert.True(TestBox.Has(bmp, Color.Purple, box.RowBand(3, 0, 10)));
            Assert.True(TestBox.Has(bmp, Color.Red, box.RowBand(1, 27, box.Width)));
            Assert.False(TestBox.Has(bmp, Color.Red, box.RowBand(2, 27, box.Width)));

            box.ClearProgramCounters();
            box.ClearSyntaxErrors();
            bmp = box.PaintToBitmap();
            Assert.False(TestBox.Has(bmp, Color.Orange, box.ClientRectangle));
            Assert.False(TestBox.Has(bmp, Color.Red, box.ClientRectangle));
        }

        [Fact]
        public void AHiddenArgumentIsLeftOutAndAClickMapsPastIt()
        {
            TestBox box = new TestBox().Show("MODULE M", "\t\tMoveL p10, v500, z50, tool0;");
            // The z50 argument is left out of the formatted row.
            Assert.Equal("        MoveL p10, v500, tool0;", box.GetText(2, 0, -1, true));
            TextPositionClickedEventArgs clicked = null;
            box.TextPositionClicked += (sender, e) => clicked = e;
            box.PaintToBitmap();
            box.ClickAt(box.ColumnX("        MoveL p10, v500, ".Length), (int)(box.Cell.Height * 1.5));
            // A click just past v500 maps to tool0 in the original row, stepping over the hidden
            // z50.
            Assert.Equal(box.GetText(2).IndexOf("tool0"), clicked.ColumnInfo.OrginalIndex);
            // The original row still holds z50.
            Assert.Equal("MoveL p10, v500, z50, tool0;", box.GetText(2, 2, box.GetText(2).Length - 1, false));
        }

        [Fact]
        public void ContinuationLinesOfAnInstructionHideTheirArgumentsToo()
        {
            // Row 2 continues row 1's MoveL, so its z50 is hidden. Row 5 follows a row that ends
            // in ';', so it is only tab-expanded.
            TestBox box = new TestBox().Show("\tMoveL p10, v500,", "\t\tz50, tool0;", "\tMoveL p10, v500, z50, tool0;", "\tMoveL p20, v500;", "\t\tz50, tool0;");
            string continued = box.GetText(2, 0, -1, true);
            Assert.DoesNotContain("z50", continued);
            Assert.EndsWith(" tool0;", continued);
            Assert.Equal("    MoveL p10, v500, tool0;", box.GetText(3, 0, -1, true));
            Assert.Equal("        z50, tool0;", box.GetText(5, 0, -1, true));
        }

        [Fact]
        public void ReplaceLineShowsTheNewTextWithTheArgumentStillHidden()
        {
            TestBox box = new TestBox().Show("MODULE M", "\tMoveL p10, v500, fine, tool0;", "\t! MoveL p10, v500, z50, tool0;");
            // Replacing row 2 hides the new z10, and the former comment row 3 becomes an
            // instruction that is shortened.
            box.ReplaceLine("\tMoveL p20, v200, z10, tool0;", 2);
            Assert.Equal("    MoveL p20, v200, tool0;", box.GetText(2, 0, -1, true));
            box.ReplaceLine("\tMoveL p30, v100, z50, tool0;", 3);
            Assert.Equal("    MoveL p30, v100, tool0;", box.GetText(3, 0, -1, true));
        }

        [Fact]
        public void ReflectChangeReturnsWithEveryRowFormatted()
        {
            // Rows 1 to 19 are waits, 20 to 23 a header, and 24 to 53 MoveJ rows with poses.
            string[] rows = Rows(19, "\tWaitTime {0};").Concat(Header).Concat(Rows(30, "\tMoveJ " + Pose + ", v{0}, z50, tool0;")).ToArray();
            TestBox box = new TestBox().Show(rows);
            box.GoTo(24, -1);
            box.ReplaceLine("\tWaitTime 99;", 2);
            // ReflectChange runs off the test thread and must return within 5000 ms. Row 53 is
            // then already formatted, with no polling.
            Assert.True(System.Threading.Tasks.Task.Run(() => box.ReflectChange()).Wait(5000));
            Assert.Equal("    MoveJ *, v30, z50, tool0;", box.GetText(53, 0, -1, true));
            Assert.Equal("    WaitTime 99;", box.GetText(2, 0, -1, true));
            Assert.Equal(19, box.TopMostRow);

            box = new TestBox().Show(Header.Concat(Rows(30, "\tWaitTime {0};")).ToArray());
            box.GoTo(1, -1);
            // The view starts at row 5, past the hidden header, and stays there after the change.
            Assert.Equal(5, box.TopMostRow);
            box.ReplaceLine("\tWaitTime 99;", 13);
            box.ReflectChange();
            Assert.Equal(5, box.TopMostRow);
            Assert.Equal("    WaitTime 99;", box.GetText(13, 0, -1, true));
        }
    }
}
