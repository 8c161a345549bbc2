/*
 * Holds text as a doubly linked list of Line objects, one for each newline-separated piece, with
 * the number built per load capped by the settings' BufferSize. FillBuffer clears the list and
 * builds it anew, and AppendBuffer links more lines after the current last one, so a FillBuffer
 * with non-empty text must come first. The lookup methods walk the Successor chain from the first
 * line and compare row numbers, which the loaders set to startrow plus the index within each call.
 * The raw text is kept separately for Empty and ToString, and most methods pass caught exceptions
 * to ExceptionHelp.GenerateException.
 */
using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// This class holds lines read from TP, and manages the buffer
    /// </summary>
    internal class TextBuffer
    {
        #region member variables
        /// <summary>
        /// Only '\n' splits lines, so a '\r' before it stays at the end of that line's text.
        /// </summary>
        private char[] _chSeparator;    // char separating lines
        /// <summary>
        /// FillBuffer sets this to the number of created lines minus one, and AppendBuffer adds one
        /// for each line it links.
        /// </summary>
        private int _nSize;
        private IRapidTextBoxSettings _iRpdTxtSettings;
        private IRapidTextBoxAppearanceInfo _iRpdTxtAppInfo;
        /// <summary>
        /// Both ends are null after ClearBuffer, and AppendBuffer links new lines onto the last
        /// one.
        /// </summary>
        private Line _lnFirstLine;
        private Line _lnLastLine;
        /// <summary>
        /// Empty and ToString use this instead of the lines, so it also covers any lines past
        /// BufferSize that were never built.
        /// </summary>
        private string _originalText = string.Empty;
        #endregion

        #region constructor & destructor
        /// <summary>
        /// Constructor
        /// </summary>
        public TextBuffer(IRapidTextBoxSettings iRpdTxtSettings, IRapidTextBoxAppearanceInfo iRpdTxtAppInfo)
        {
            try
            {
                _iRpdTxtSettings = iRpdTxtSettings;
                _iRpdTxtAppInfo = iRpdTxtAppInfo;

                _chSeparator = new char[] { '\n' };
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TextBuffer", ex);
            }
        }
        #endregion

        #region Internal properties
        internal Line FirstLine
        {
            get { return _lnFirstLine; }
        }
        internal Line LastLine
        {
            get { return _lnLastLine; }
        }
        #endregion

        #region Public properties
        public int NumberOfLines
        {
            get { return _nSize; }
        }
        public bool Empty
        {
            // A FillBuffer with an empty string still builds one empty Line, yet this stays true
            // because only the stored text is checked.
            get { return _originalText == string.Empty; }
        }
        public int BufferSize
        {            
            // This is read from the settings on every access, so a change takes effect on the next
            // FillBuffer or AppendBuffer.
            get { return _iRpdTxtSettings.BufferSize; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Append part of text to buffer
        /// </summary>
        public void AppendBuffer(string text, int startrow)
        {
            try
            {
                // Appending needs stored text from an earlier FillBuffer, whose last line the new
                // lines are linked after.
                if (Empty) throw new Exception("can't append empty buffer");
                string[] lines = text.Split(_chSeparator);

                int j = 0;
                Line ln = null;
                // The do-while adds at least one line, even when BufferSize is zero or the text is
                // empty.
                do
                {
                    // Rows continue from startrow: startrow 11 with "x\ny" adds rows 11 and 12.
                    // The caller must keep rows rising along the list, because GetLine and
                    // LineExist rely on that.
                    ln = new Line(_iRpdTxtSettings, _iRpdTxtAppInfo, lines[j], j + startrow);
                    
                    // The new line goes after the current tail and becomes the new tail, so both
                    // link directions stay consistent.
                    _lnLastLine.Successor = ln;
                    ln.Predecessor = _lnLastLine;
                    _lnLastLine = ln;
                    ++j;
                }
                // As in FillBuffer, only a trailing separator's empty last element is dropped.
                while (j < _iRpdTxtSettings.BufferSize && j < lines.Length - (text.EndsWith("\n") ? 1 : 0));
                // Each added line raises _nSize by one, keeping FillBuffer's count less one.
                _nSize += j;
                // The texts are joined with a separator, so rows in ToString keep their numbers.
                if (!_originalText.EndsWith("\n"))
                {
                    _originalText += "\n";
                }
                _originalText += text;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "AppendBuffer", ex);
            }
        }

        /// <summary>
        /// Fill buffer with text parameter, and start row numbers on startrow
        /// </summary>
        public void FillBuffer(string text, int startrow)
        {
            try
            {
                string[] lines = text.Split(_chSeparator);
                ClearBuffer();
                int linesToAdd;
                // A trailing '\n' leaves an empty last element that gets no Line: "a\nb\n" splits
                // into three elements and builds two lines.
                if (text != string.Empty && text[text.Length - 1] == _chSeparator[0])
                {
                    linesToAdd = lines.Length - 1;
                }
                else
                {
                    linesToAdd = lines.Length;
                }
                int j = 0;
                Line ln = null;
                Line lnOld = null;
                // The loop runs at least once, so a Line exists afterwards even if BufferSize is
                // zero.
                do
                {
                    lnOld = ln;
                    ln = new Line(_iRpdTxtSettings, _iRpdTxtAppInfo, lines[j], j + startrow);
                    // The first created line becomes the head, and each later one is linked both
                    // ways to the line before it.
                    if (lnOld == null)
                    {
                        _lnFirstLine = ln;
                    }
                    else
                    {
                        ln.Predecessor = lnOld;
                        lnOld.Successor = ln;
                    }
                    ++j;
                }
                while (j < _iRpdTxtSettings.BufferSize && j < linesToAdd);
                // After the loop, ln holds the last created line, which becomes the tail.
                if (ln != null)
                {
                    ln.Predecessor = lnOld;
                    _lnLastLine = ln;
                }
                // For example, "a\nb\n" with startrow 1 builds rows 1 and 2 and sets this to 1.
                _nSize = j - 1;
                _originalText = text;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "FillBuffer", ex);
            }
        }

        /// <summary>
        /// Returns line with nRowNumber + 1, the visible successor. Returns null if not found.
        /// </summary>
        public Line GetVisibleSuccessor(int nRowNumber)
        {
            // The search starts at exactly nRowNumber + 1. If no Line has that row, GetLine gives
            // null and nothing later is searched; otherwise hidden lines are skipped going
            // forward.
            Line ln = GetLine(nRowNumber + 1);
            while (ln != null && ln.Visible == false)
            {
                ln = ln.Successor;
            }
            return ln;
        }

        /// <summary>
        /// Returns line with nRowNumber - 1, the visible predecessor. Returns null if not found.
        /// </summary>
        public Line GetVisiblePredecessor(int nRowNumber)
        {
            // This mirrors GetVisibleSuccessor: the search starts only at nRowNumber - 1 and skips
            // hidden lines going backward.
            Line ln = GetLine(nRowNumber - 1);
            while (ln != null && ln.Visible == false)
            {
                ln = ln.Predecessor;
            }
            return ln;
        }

        /// <summary>
        /// Get pretty print predecessor for nRowNumber
        /// out parameter is number of pretty print lines between last ppPred-line and 
        /// active visible line
        /// </summary>
        internal void GetPrettyPrintPredecessor(int nRowNumber, ref Line predecessor, out int nOfPrettyPrintLines)
        {
            // Both outputs are reset first, so a caller gets null and -1 when no line is found or
            // an exception is caught.
            predecessor = null;
            nOfPrettyPrintLines = -1;
            try
            {
                bool bDone = false;
                // With no lines, reading RowNumber throws, and the caught exception leaves the
                // reset outputs in place.
                Line ln = _lnFirstLine;
                while ((bDone == false) && ln.RowNumber <= _lnLastLine.RowNumber)
                {
                    // Reaching the tail ends the search with no result, so any row at or past the
                    // last line yields null and -1.
                    if (ln.Successor == null)
                    {
                        break;
                    }
                    // If even the first line's successor lies above nRowNumber, the first line is
                    // returned, also for a nRowNumber below its own row.
                    if (ln.Successor.RowNumber <= nRowNumber)
                    {
                        ln = ln.Successor;
                    }
                    else
                    {
                        predecessor = ln;
                        // This counts the row numbers missing between the two lines: with rows 3
                        // and 7 and nRowNumber 5, the predecessor is row 3 and the count is 7 - 3
                        // - 1 = 3.
                        nOfPrettyPrintLines = predecessor.Successor.RowNumber - predecessor.RowNumber - 1;
                        bDone = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetPrettyPrintPredecessor", ex);
            }
        }

        /// <summary>
        /// Returns true if this line exist
        /// </summary>
        public bool LineExist(int nRowNumber)
        {
            try
            {
                if (_lnFirstLine == null || _lnLastLine == null)
                {
                    return false;
                }

                // Only the range is checked, so a row inside it that has no Line of its own still
                // counts as existing.
                if (nRowNumber < _lnFirstLine.RowNumber || nRowNumber > _lnLastLine.RowNumber)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "LineExist", ex);
            }
            return false;
        }

        /// <summary>
        /// Method for clearing the buffer
        /// </summary>
        public void ClearBuffer()
        {
            try
            {
                Line temp;
                Line ln = _lnFirstLine;
                while (ln != null)
                {
                    // Each Line is unlinked in both directions before the references are dropped,
                    // so a Line still held elsewhere no longer reaches the old list.
                    ln.Predecessor = null;
                    temp = ln;
                    ln = ln.Successor;
                    temp.Successor = null;
                }
                _lnFirstLine = null;
                _lnLastLine = null;
                _nSize = 0;
                // This also makes Empty true and ToString return empty text.
                _originalText = string.Empty;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ClearBuffer", ex);
            }
        }

        /// <summary>
        /// Returns the line with the corresponding row number. Null if line doesn't exist
        /// </summary>
        public Line GetLine(int nRowNumber)
        {
            Line ln = null;
            try
            {
                // The range check avoids a walk for rows outside the list, while a row in a gap
                // walks to the end and returns null.
                if (LineExist(nRowNumber))
                {
                    ln = _lnFirstLine;
                    bool bDone = false;
                    while (ln != null && bDone == false)
                    {
                        bDone = ln.RowNumber == nRowNumber;
                        if (bDone == false)
                        {
                            ln = ln.Successor;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetLine", ex);
            }
            return ln;
        }

        /// <summary>
        /// ClearSyntaxErrors
        /// </summary>
        public void ClearSyntaxErrors()
        {
            try
            {
                for (Line line = _lnFirstLine; line != null; line = line.Successor)
                {
                    line.SyntaxError = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ClearSyntaxErrors", ex);
            }
        }

        /// <summary>
        /// Sets all lines visible
        /// </summary>
        public void ClearInvisibleLines()
        {
            try
            {
                // After this, GetVisibleSuccessor and GetVisiblePredecessor stop at the first line
                // they reach.
                for (Line nextLn = _lnFirstLine; nextLn != null; nextLn = nextLn.Successor)
                {
                    nextLn.Visible = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ClearInvisibleLines", ex);
            }
        }

        /// <summary>
        /// This returns the stored text, not text rebuilt from the lines.
        /// </summary>
        public override string ToString()
        {
            try
            {
                return _originalText;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ToString", ex);
            }
            return string.Empty;
        }
        #endregion
    }
}
