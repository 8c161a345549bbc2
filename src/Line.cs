/*
 * Keeps one line of editor text in two forms, the original text and a display text derived from
 * it, and splits the display text into typed fragments for drawing. DoFormatting builds the
 * display text in a fixed order: ReplaceText collapses certain bracketed literals to '*' and
 * expands tabs, HiddenArgumentsText drops hidden argument values on lines that allow it, and the
 * fragments are then typed as body, comment or keyword. Selection, copying and mouse hit testing
 * translate columns between the two forms through a lazily built map of modified ranges and the
 * hidden-argument records. Lines are linked to their neighbours so a statement spread over several
 * lines can be traced backwards.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Formatting state is cached: _bFormatted guards DoFormatting, while _modifiedTextRanges,
    /// _info and _hideArgInfo are built on first use, and ChangeText clears all of them so they are
    /// rebuilt from the new text.
    /// </summary>
    internal class Line
    {
        private int _nRowNumber;
        private static Regex _rgxComment;
        private static Regex _rgxIndent;
        /// <summary>
        /// Display text: it starts as the original and is rewritten by ReplaceText, TabText and
        /// HiddenArgumentsText; Width, the fragments and every selection are measured on this
        /// string.
        /// </summary>
        private string _fText;
        /// <summary>
        /// Original text as given; the column arguments of SelectTextRange and GetTextRange and the
        /// range map use this text's indexes.
        /// </summary>
        private string _orgText;
        private bool _bSyntaxError;
        private bool _bVisible = true;
        /// <summary>
        /// When true, ReplaceText collapses bracketed literals and CreateFormatToOriginalMap uses
        /// each replacement's length. ReplaceText sets it false for comment and declaration lines;
        /// apart from the Replace setter nothing sets it true again, so it stays false across
        /// ChangeText.
        /// </summary>
        private bool _bReplace = true;
        /// <summary>
        /// Static, so formatting is serialised across all Line instances on one lock, not per line.
        /// </summary>
        private static object _formatLock = new object();
        private IRapidTextBoxSettings _iRpdTxtSettings;
        private IRapidTextBoxAppearanceInfo _iRpdTxtAppInfo;

        /// <summary>
        /// ReplaceText compares the bracket-and-comma skeleton of a literal with these two strings;
        /// a literal whose skeleton equals either is shown as a single '*'.
        /// </summary>
        private static string _RT_PATTERN = "[[,,],[,,,],[,,,],[,,,,,]]";
        private static string _JT_PATTERN = "[[,,,,,],[,,,,,]]";

        /// <summary>
        /// Null until the first DoFormatting; ChangeText and ClearSelection use it without
        /// formatting first.
        /// </summary>
        private LineFragmentList _lineFragments;
        /// <summary>
        /// One entry per match of RegExReplaceInfoAltPattern in the original text, each holding an
        /// original span, a display span and a Diff that is summed into the display starts of later
        /// entries.
        /// </summary>
        private ModTextRange[] _modifiedTextRanges;
        private int _nTop;
        private bool _bPP;
        private bool _bMP;
        /// <summary>
        /// Two doubly linked chains: every line through Successor and Predecessor, and only shown
        /// lines through the Visible pair; CheckMultiLineText walks the first chain backwards.
        /// </summary>
        private Line _lnSuccessor;
        private Line _lnPredecessor;
        private Line _lnVisibleSuccessor;
        private Line _lnVisiblePredecessor;
        /// <summary>
        /// True when a keyword pattern is configured; it decides whether fragments are split at
        /// keywords or left as one body fragment.
        /// </summary>
        private bool _bKeyWords;
        private bool _bFormatted;
        private LineInfo _info;
        private HiddenRapidArguments _hideArgInfo;

        /// <summary>
        /// Compiled once for all lines: the comment regex matches a '!' preceded only by
        /// whitespace, and the indent regex finds the first non-whitespace character.
        /// </summary>
        static Line()
        {
            _rgxComment = new Regex(@"^\s*!", RegexOptions.Compiled);
            _rgxIndent = new Regex(@"\S", RegexOptions.Compiled);
        }

        /// <summary>
        /// The fragment list is not created here, so DoFormatting must run before anything that
        /// touches fragments; failures during setup go to ExceptionHelp.GenerateException.
        /// </summary>
        public Line(IRapidTextBoxSettings iRpdTxtSettings, IRapidTextBoxAppearanceInfo iRpdTxtAppInfo, string orgText, int orgRow)
        {
            try
            {
                _iRpdTxtSettings = iRpdTxtSettings;
                _iRpdTxtAppInfo = iRpdTxtAppInfo;
                _bKeyWords = !string.IsNullOrEmpty(iRpdTxtSettings.KeyWordPattern);
                _nRowNumber = orgRow;
                _orgText = orgText;
                _fText = _orgText;
                IsHiddenArgumentsText = false;
                IsMultiLineText = false;
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "Line", exc);
            }
        }

        public bool Replace
        {
            get { return _bReplace; }
            set { _bReplace = value; }
        }

        public Line VisiblePredecessor
        {
            get { return _lnVisiblePredecessor; }
            set { _lnVisiblePredecessor = value; }
        }

        public Line VisibleSuccessor
        {
            get { return _lnVisibleSuccessor; }
            set { _lnVisibleSuccessor = value; }
        }

        public Line Successor
        {
            get { return _lnSuccessor; }
            set { _lnSuccessor = value; }
        }

        public Line Predecessor
        {
            get { return _lnPredecessor; }
            set { _lnPredecessor = value; }
        }

        public bool MP
        {
            get { return _bMP; }
            set { _bMP = value; }
        }

        public bool PP
        {
            get { return _bPP; }
            set { _bPP = value; }
        }

        public int Top
        {
            get { return _nTop; }
            set { _nTop = value; }
        }

        public int RowNumber
        {
            get { return _nRowNumber; }
        }

        public string FormatText
        {
            get { return _fText; }
        }

        public string OriginalText
        {
            get { return _orgText; }
        }

        public bool Visible
        {
            get { return _bVisible; }
            set { _bVisible = value; }
        }

        public LineFragmentList Fragments
        {
            get { return _lineFragments; }
        }

        public bool SyntaxError
        {
            get { return _bSyntaxError; }
            set { _bSyntaxError = value; }
        }

        /// <summary>
        /// Every character counts as one TokenSizeInfo.Width, so 10 display characters at width 7.5
        /// give 75; the display text is measured, so expanded tabs and '*' replacements change the
        /// result.
        /// </summary>
        public int Width
        {
            get
            {
                int width = 0;
                try
                {
                    width = (int)Math.Round(_iRpdTxtAppInfo.TokenSizeInfo.Width * _fText.Length, 0);
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "get_Width", exc);
                }
                return width;
            }
        }

        /// <summary>
        /// The leading whitespace of the original text, up to its first non-whitespace character;
        /// for an empty or all-whitespace line the match fails, its Index is 0 and the result is
        /// empty.
        /// </summary>
        public string Indent
        {
            get
            {
                string indent = string.Empty;
                try
                {
                    Match m = _rgxIndent.Match(_orgText);
                    return (_orgText.Substring(0, m.Index));
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "get_Indent", exc);
                }
                return indent;
            }
        }

        /// <summary>
        /// Built from this line on first read and kept until ChangeText clears it;
        /// CheckMultiLineText reads the cached _info of predecessors directly, so a predecessor
        /// whose Info was never read has none.
        /// </summary>
        public LineInfo Info
        {
            get
            {
                if (_info == null)
                {
                    _info = new LineInfo(this);
                }
                return _info;
            }
        }

        /// <summary>
        /// Set by HiddenArgumentsText once argument values were removed from the display text;
        /// SelectTextRange, GetTextRange and GetColumn then correct columns by the hidden lengths.
        /// </summary>
        private bool IsHiddenArgumentsText
        { get; set; }
        /// <summary>
        /// True when this line continues an instruction that an earlier line started, as found by
        /// CheckMultiLineText.
        /// </summary>
        private bool IsMultiLineText
        { get; set; }
        private string MultiLineInstructionName
        { get; set; }
        /// <summary>
        /// Position among the mandatory arguments, reset at the start of HiddenArgumentsText and
        /// advanced by GetArgumentText only when a mandatory name was found.
        /// </summary>
        private int mandatoryArgIndex;

        public bool IsComment
        { get; private set; }
      
        public bool IsDeclaration
        { get; private set; }
        
        /// <summary>
        /// Number of arguments that earlier lines of the same statement already used, so that
        /// mandatory names on a continuation line are looked up after them.
        /// </summary>
        private int PreviousArgumentCount
        { get; set; }

        /// <summary>
        /// Created on first use and discarded by ChangeText, so positions recorded for the old text
        /// go with it.
        /// </summary>
        private HiddenRapidArguments HiddenRapidArgumentsInfo
        {
            get {
                if (_hideArgInfo == null)
                {
                    _hideArgInfo = new HiddenRapidArguments();
                }
                
                return _hideArgInfo; 
            }
        }


        /// <summary>
        /// Walks back over predecessors until a comment, a declaration or a line containing ';',
        /// which ends the previous statement. Lines passed on the way count their arguments plus
        /// one, because on a continuation line the first token is itself an argument. Example: an
        /// instruction line with 2 arguments, then a line with a first token and 1 argument, then
        /// this line gives 2 + 2 = 4.
        /// </summary>
        public bool CheckMultiLineText()
        {
            bool isMultiLine = false;
            try
            {
                PreviousArgumentCount = 0;
                for (Line predLine = _lnPredecessor; (predLine != null); predLine = predLine._lnPredecessor)
                {
                    if (predLine.IsComment || predLine.IsDeclaration || predLine._orgText.IndexOf(";") != -1)
                    {
                        break;
                    }

                    // Predecessors with no parsed info or no first token add nothing but do not
                    // stop the walk.
                    if (predLine._info != null && !string.IsNullOrEmpty(predLine._info.FirstToken))
                    {
                        // A first token that IsHiddenArguments recognises ends the walk as a
                        // match; its line counts no extra one, because that token is the
                        // instruction name.
                        if (HiddenRapidArgumentsInfo.IsHiddenArguments(predLine._info.FirstToken))
                        {
                            PreviousArgumentCount += predLine._info.Arguments.Count;
                            MultiLineInstructionName = predLine._info.FirstToken;
                            isMultiLine = true;
                            break;
                        }
                        else
                            PreviousArgumentCount += predLine._info.Arguments.Count + 1;
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "CheckMultiLineText", exc);
            }
            return isMultiLine;
        }

        

        /// <summary>
        /// Resets the formatting state and what was derived from the old text; the next
        /// DoFormatting rebuilds display text, fragments, the column map, the line info and the
        /// hidden arguments. Fragments must already exist.
        /// </summary>
        public void ChangeText(string text)
        {
            _orgText = text;
            _fText = text;
            _bFormatted = false;
            _lineFragments.Clear();
            _modifiedTextRanges = null;
            _info = null;
            _hideArgInfo = null;
            // The flags are cleared because the next ReplaceText and HiddenArgumentsText set them
            // only when the new text calls for it.
            IsHiddenArgumentsText = IsMultiLineText = IsComment = IsDeclaration = false;
        }

        /// <summary>
        /// ReplaceText runs first because it sets IsComment and IsDeclaration, which keep comment
        /// and declaration lines out of argument hiding. Hiding then runs on a line that starts a
        /// hidden-argument instruction or on a continuation line of one, and fragments are built
        /// last from the final display text. Failures in the hiding step are handled inside it, so
        /// the line still gets fragments.
        /// </summary>
        public void DoFormatting()
        {
            try
            {
                lock (_formatLock)
                {
                    if (!_bFormatted)
                    {
                        ReplaceText();
                        try
                        {
                            if (!IsComment && !IsDeclaration)
                            {
                                // Hiding is tried only when the feature is present and the parsed
                                // line has at least one argument; reading Info here builds the
                                // line info on first use.
                                if (HiddenRapidArguments.IsHiddenArgumentFeaturePresent && (Info.Arguments.Count > 0))
                                {
                                    if (HiddenRapidArgumentsInfo.IsHiddenArguments(Info.FirstToken))
                                    {
                                        HiddenArgumentsText();
                                    }
                                    else if (CheckMultiLineText())
                                    {
                                        IsMultiLineText = true;
                                        HiddenArgumentsText();
                                    }


                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            ExceptionHelp.HandleException(this, "DoFormatting - Hide Argument", exc);
                        }

                         // A fresh list rather than Clear, so a list handed out earlier through
                         // Fragments is left as it was.
                         _lineFragments = new LineFragmentList();
                        if (!_bKeyWords)
                        {
                            _lineFragments.Add(new LineFragment(_fText, LineFragmentType.Body));
                        }
                        else
                        {
                            // CheckIfComment adds one fragment for the whole text, typed Comment
                            // or Body, and LookForKeywords then splits it around keyword matches.
                            CheckIfComment();
                            LookForKeywords();
                        }
                        _bFormatted = true;
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "DoFormatting", exc);
            }
        }

        /// <summary>
        /// Replaces all fragments with one Selected fragment over the whole display text; keyword
        /// and comment types are gone until ClearSelection or SelectTextRange rebuilds them.
        /// </summary>
        public void SelectAll()
        {
            try
            {
                if (!_bFormatted)
                {
                    DoFormatting();
                }
                _lineFragments.Clear();
                _lineFragments.Add(new LineFragment(_fText, LineFragmentType.Selected));
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "SelectAll", exc);
            }
        }

        /// <summary>
        /// Rebuilds the unselected fragments from the current display text without reformatting, so
        /// the fragment list must already exist.
        /// </summary>
        public void ClearSelection()
        {
            try
            {
                _lineFragments.Clear();
                if (!_bKeyWords)
                {
                    _lineFragments.Add(new LineFragment(_fText, LineFragmentType.Body));
                }
                else
                {
                    CheckIfComment();
                    LookForKeywords();
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ClearSelection", exc);
            }
        }
        /// <summary>
        /// Takes original columns, inclusive at both ends, maps them to display columns and splits
        /// the display text into up to three fragments: body, selected, body. Example with no
        /// replaced ranges on '  Go p10': (2, 3) gives '  ' as body, 'Go' selected and ' p10' as
        /// body. A negative end selects through the end of the line, and a start beyond the display
        /// text selects nothing.
        /// </summary>
        public void SelectTextRange(int orgSC, int orgEC)
        {
            try
            {
                if (!_bFormatted)
                {
                    DoFormatting();
                }
                int formatSC = OrgColIndexToFormatColIndex(orgSC);
                int formatEC = OrgColIndexToFormatColIndex(orgEC);

                // Hidden-argument corrections apply unless the selection ends on the last original
                // character.
                if (IsHiddenArgumentsText && (orgEC + 1 != OriginalText.Length))
                {
                    // A non-zero count moves both ends left by the same amount, so the selection
                    // keeps its length.
                    int subCount = HiddenRapidArgumentsInfo.AdjustColumnSub(formatSC);

                    if (subCount != 0)
                    {//Selecting Argument Value alone
                        formatSC = (formatSC - subCount);
                        formatEC = (formatEC - subCount);
                    }
                    else if (IsMultiLineText)
                    {//Selecting Multiline Argument Value
                        try
                        {
                            int argIndex = 0;
                            if (HiddenRapidArgumentsInfo.IsMultilineAdjustRequired(ref argIndex))
                            {
                                // On a continuation line the selection is recomputed from the
                                // argument value alone: commas become spaces, the leading spaces
                                // give the start and the trimmed length gives the end. Example: '
                                // p10,' becomes ' p10 ', so the start is 1 and the end is 1 + 3 -
                                // 1 = 3.
                                string argText = _info.Arguments[argIndex - 1].Value;
                                if (argText.IndexOf(',') > -1)
                                {
                                    argText = argText.Replace(',', ' ');
                                }

                                int len = argText.Length;
                                char[] charToTrim = new char[1];
                                charToTrim[0] = ' ';
                                formatSC = len - argText.TrimStart(charToTrim).Length;
                                
                                formatEC = argText.Trim().Length + formatSC - 1;
                            }
                        }
                        catch (Exception exc)
                        {
                            ExceptionHelp.HandleException(this, "Multiline Adjustment", exc);
                        }
                    }
                   
                }

                // Fragments are rebuilt from scratch; the keyword split afterwards leaves the
                // Selected fragment whole.
                _lineFragments.Clear();
                if (formatSC > _fText.Length)
                {
                    _lineFragments.Add(new LineFragment(_fText, LineFragmentType.Body));
                }
                else
                {
                    if (formatSC > 0)
                    {
                        _lineFragments.Add(new LineFragment(_fText.Substring(0, formatSC), LineFragmentType.Body));
                    }
                    if ((orgEC < 0) || (formatEC >= _fText.Length))
                    {
                        _lineFragments.Add(new LineFragment(_fText.Substring(formatSC), LineFragmentType.Selected));
                    }
                    else
                    {
                        if (formatEC < 0)
                        {
                            _lineFragments.Add(new LineFragment(_fText, LineFragmentType.Body));
                        }
                        else
                        {
                            _lineFragments.Add(new LineFragment(_fText.Substring(formatSC, (formatEC - formatSC + 1)), LineFragmentType.Selected));
                            _lineFragments.Add(new LineFragment(_fText.Substring(formatEC + 1), LineFragmentType.Body));
                        }
                    }
                }

                if (_bKeyWords)
                {
                    LookForKeywords();
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "SelectTextRange", exc);
            }
        }

        /// <summary>
        /// Returns the text between two inclusive columns, either of the display text, with the
        /// columns given as original positions and then mapped, or of the original text. A start
        /// outside the text or an end at or past its length raises ArgumentOutOfRangeException into
        /// the handler, and an end that is negative or before the start returns everything from the
        /// start. Example on 'abcdef' with formatText false: (1, 3) gives 'bcd' and (2, -1) gives
        /// 'cdef'.
        /// </summary>
        public string GetTextRange(int orgSC, int orgEC, bool formatText)
        {
            string retVal = string.Empty;
            try
            {
                if (formatText)
                {
                    retVal = _fText;
                    orgSC = OrgColIndexToFormatColIndex(orgSC);
                    orgEC = OrgColIndexToFormatColIndex(orgEC);
                }
                else
                {
                    retVal = _orgText;
                }

                if (orgSC >= retVal.Length || orgSC < 0)
                {
                    throw new ArgumentOutOfRangeException("Start column has be larger than zero and less than lenght of text");
                }
                //adjust hiddenarguments for copy of hidden arguments
                if (formatText && IsHiddenArgumentsText)
                {
                    // Copying from the display text of a line with hidden arguments moves the end
                    // left by all removed characters.
                    int subCount = HiddenRapidArgumentsInfo.GetTotalDeletedLength();
                    if (subCount != 0)
                    {//Copy Argument Value alone
                        orgEC = (orgEC - subCount);
                    }
                }

                if (orgEC >= retVal.Length)
                {
                    throw new ArgumentOutOfRangeException("End column has be less than lenght of text");
                }

                if (((orgEC < 0) || (orgEC < orgSC)) || (orgSC < 0))
                {
                    retVal = retVal.Substring(orgSC);
                }
                else
                {
                    retVal = retVal.Substring(orgSC, ((orgEC - orgSC) + 1));
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "GetTextRange", exc);
            }

            return retVal;
        }

        /// <summary>
        /// Converts a mouse x position to a display column and then to an original column. Ranges
        /// ending before the column add their whole Diff; inside a range the offset into it is
        /// added instead, so any display column within a replaced span maps back to that span's
        /// original start, because each FormatStart is OrgStart plus the Diffs of earlier ranges.
        /// Hidden-argument width is added to the display column only after the shift has been
        /// summed. Without hidden arguments, a position on no character gives -1 for both columns.
        /// </summary>
        public ColumnInfo GetColumn(int mouseX)
        {
            ColumnInfo colInfo = new ColumnInfo();

            try
            {
                
                int formatColumn = MouseXToFormatColumnIndex(mouseX);
                if (_modifiedTextRanges == null)
                {
                    CreateFormatToOriginalMap();
                }
                int modDiff = 0;
                for (int i = 0; i < _modifiedTextRanges.Length; i++)
                {
                    if (formatColumn >= (_modifiedTextRanges[i].FormatStart + _modifiedTextRanges[i].FormatLenght))
                    {
                        modDiff += _modifiedTextRanges[i].Diff;
                    }
                    else if ((formatColumn >= _modifiedTextRanges[i].FormatStart) && (formatColumn < (_modifiedTextRanges[i].FormatStart + _modifiedTextRanges[i].FormatLenght)))
                    {
                        modDiff += (formatColumn - _modifiedTextRanges[i].FormatStart);
                    }
                    else
                    {
                        break;
                    }
                }

                //adjust hiddenArguments insertion text

                if (IsHiddenArgumentsText)
                {
                    int adjustWidth = HiddenRapidArgumentsInfo.AdjustColumnAdd(formatColumn);
                    if (adjustWidth > 0)
                    {
                        formatColumn = formatColumn + adjustWidth;
                    }
                }


                colInfo = new ColumnInfo(formatColumn - modDiff, formatColumn);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "GetColumn", exc);
            }

            return colInfo;
        }

        /// <summary>
        /// Adds the Diff of every range that starts before the index: ranges that end before it and
        /// ranges it falls strictly inside. An index equal to a range's OrgStart stops the scan, so
        /// it moves only by earlier ranges; as ranges are in text order, the first range not before
        /// the index ends the loop.
        /// </summary>
        private int OrgColIndexToFormatColIndex(int orgIndex)
        {
            int retVal = -1;
            try
            {
                
                if (_modifiedTextRanges == null)
                {
                    CreateFormatToOriginalMap();
                }

              
                int modDiff = 0;
                for (int i = 0; i < _modifiedTextRanges.Length; i++)
                {
                    if (orgIndex > (_modifiedTextRanges[i].OrgStart + _modifiedTextRanges[i].OrgLenght - 1))
                    {
                        modDiff += _modifiedTextRanges[i].Diff;
                    }
                    else if ((orgIndex > _modifiedTextRanges[i].OrgStart) && (orgIndex <= (_modifiedTextRanges[i].OrgStart + _modifiedTextRanges[i].OrgLenght - 1)))
                    {
                        modDiff += _modifiedTextRanges[i].Diff;
                    }
                    else
                    {
                        break;
                    }
                }
               
                retVal = orgIndex + modDiff;
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "OrgColIndexToFormatColIndex", exc);
            }
            return retVal;
        }

        /// <summary>
        /// Scans the characters of all fragments in order, with pos counting display columns across
        /// fragment boundaries; x is reduced by StartAndEndOffset once per fragment, before that
        /// fragment's characters are tested. Example: Width 8, offset 2, one fragment 'abc' and
        /// mouseX 19 give x 17, which lies in [16, 24), so column 2. An x before the first
        /// character or past the last leaves -1.
        /// </summary>
        private int MouseXToFormatColumnIndex(int mouseX)
        {
            int retVal = -1;
            try
            {
                int x = mouseX;
                int pos = 0;

                foreach (LineFragment fragm in _lineFragments)
                {
                    x -= _iRpdTxtAppInfo.TokenSizeInfo.StartAndEndOffset;
                    

                    for (int i = 0; i < fragm.Text.Length; i++)
                    {
                        if (((x >= (pos * _iRpdTxtAppInfo.TokenSizeInfo.Width))) && (x < ((pos + 1) * _iRpdTxtAppInfo.TokenSizeInfo.Width)))
                        {
                            retVal = pos;
                          break;
                        }
                        pos += 1;
                    }

                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "MouseXToFormatColumnIndex", exc);
            }

            return retVal;
        }

        

        /// <summary>
        /// Finds every match of RegExReplaceInfoAltPattern in the original text and records its
        /// original span and its display span, whose start is the original index plus the Diffs of
        /// earlier matches. A tab's display length runs to the next tab stop from its display
        /// position; any other match takes its replacement's length while _bReplace is set, and
        /// keeps its own length otherwise.
        /// </summary>
        private void CreateFormatToOriginalMap()
        {
            try
            { 
                MatchCollection matchCol = _iRpdTxtSettings.RegExReplaceInfoAltPattern.Matches(_orgText);

                _modifiedTextRanges = new ModTextRange[matchCol.Count];
                // The configured replacements are copied into a longer array with a tab entry
                // appended, so tabs are measured the same way and the settings array itself stays
                // unchanged.
                ReplaceInfo[] tmpRepl = new ReplaceInfo[(_iRpdTxtSettings.ReplaceInfo.Length + 1)];
                _iRpdTxtSettings.ReplaceInfo.CopyTo(tmpRepl, 0);
                tmpRepl[_iRpdTxtSettings.ReplaceInfo.Length] = new ReplaceInfo("\t", string.Empty);

                int totDiff = 0;
                for (int i = 0; i < matchCol.Count; i++)
                {
                    for (int j = 0; j < tmpRepl.Length; j++)
                    {
                        if (tmpRepl[j].Regex.IsMatch(matchCol[i].Value))
                        {
                            int leng = 0;
                            if (tmpRepl[j].Pattern == "\t")
                            {
                                // Example: TabStops 4 and a tab at original index 5 with no
                                // earlier shift give 4 - 5 % 4 = 3 display columns; the running
                                // shift is added because earlier expansions move the tab's display
                                // column.
                                leng = _iRpdTxtSettings.TabStops - ((matchCol[i].Index + totDiff) % _iRpdTxtSettings.TabStops);
                            }
                            else
                             if (_bReplace)
                            {
                                leng = tmpRepl[j].Replacement.Length;
                            }
                            else
                            {
                                leng = matchCol[i].Value.Length;
                            }

                            ModTextRange modTxtRange = new ModTextRange(matchCol[i].Index, matchCol[i].Value.Length, matchCol[i].Index + totDiff, leng);
                            _modifiedTextRanges[i] = modTxtRange;
                            // The running total feeds the display start of every later range,
                            // which GetColumn and OrgColIndexToFormatColIndex rely on.
                            totDiff += modTxtRange.Diff;
                        }
                    }
                }	
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "CreateFormatToOriginalMap", exc);
            }
        }

        /// <summary>
        /// One pass over the display text with two jobs. Up to the first significant character it
        /// classifies the line: '!' makes it a comment, and a first word of 'var', 'local', 'const'
        /// or 'pers', in any case and followed by whitespace, makes it a declaration, and either
        /// stops replacement. Otherwise it collects each bracketed literal's skeleton of '[', ']'
        /// and ',' and replaces a literal matching _RT_PATTERN or _JT_PATTERN with '*'. Tabs are
        /// expanded afterwards even when replacement is off.
        /// </summary>
        private void ReplaceText()
        {
            try
            {
                if (_bReplace)
                {
                    
                    bool isFormatted = false;
                    int start_index = 0;
                    int second_index = 0;
                    int return_index = -1;
                    int comma_count = 0;
                    int open_count = 0;
                    int close_count = 0;
                    bool check = false;
                    bool checkchar = false;
                    int string_index = -1;
                    bool isCommentLine = false;

                    char currentChar;

                    StringBuilder retString = new StringBuilder();
                    StringBuilder toCheck = new StringBuilder();
                    for (int i = 0; i < _fText.Length; i++)
                    {
                        currentChar = _fText[i];
                        if (!check)
                        {
                            // A '!' as the first significant character ends the scan at once;
                            // IsComment then keeps DoFormatting from hiding arguments on this
                            // line.
                            if (currentChar == '!')
                            {
                                _bReplace = false;
                                isCommentLine = true;
                                IsComment = true;
                                break;
                            }
                            else if (currentChar == 'v' || currentChar == 'V')
                            {
                                string_index = 10;
                                checkchar = true;
                                check = true;
                            }
                            else if (currentChar == 'l' || currentChar == 'L')
                            {
                                string_index = 20;
                                checkchar = true;
                                check = true;
                            }
                            else if (currentChar == 'c' || currentChar == 'C')
                            {
                                string_index = 30;
                                checkchar = true;
                                check = true;
                            }
                            else if (currentChar == 'p' || currentChar == 'P')
                            {
                                string_index = 40;
                                checkchar = true;
                                check = true;
                            }
                            else if ((!Char.IsControl(currentChar) && !Char.IsWhiteSpace(currentChar)))
                            {
                                check = true;
                            }
                        }
                        else if (checkchar)
                        {
                            switch (string_index)
                            {
                                case 10:
                                    if (currentChar == 'a' || currentChar == 'A')
                                    {
                                        string_index = 11;
                                    }
                                    else
                                    {
                                        checkchar = false;
                                    }
                                    break;
                                case 11:
                                    if (currentChar == 'r' || currentChar == 'R')
                                    {
                                        string_index = -1;
                                        IsDeclaration = true;
                                    }
                                    else
                                    {
                                        checkchar = false;
                                    }
                                    break;
                                case 20:
                                    if (currentChar == 'o' || currentChar == 'O')
                                    {
                                        string_index = 21;
                                    }
                                    else
                                    {
                                        checkchar = false;
                                    }
                                    break;
                                case 21:
                                    if (currentChar == 'c' || currentChar == 'C')
                                    {
                                        string_index = 22;
                                    }
                                    else
                                    {
                                        checkchar = false;
                                    }
                                    break;
                                case 22:
                                    if (currentChar == 'a' || currentChar == 'A')
                                    {
                                        string_index = 23;
                                    }
                                    else
                                    {
                                        checkchar = false;
                                    }
                                    break;
                                case 23:
                                    if (currentChar == 'l' || currentChar == 'L')
                                    {
                                        string_index = -1;
                                        IsDeclaration = true;
                                    }
                                    else
                                    {
                                        checkchar = false;
                                    }
                                    break;
                                case 30:
                                    if (currentChar == 'o' || currentChar == 'O')
                                    {
                                        string_index = 31;
                                    }
                                    else
                                    {
                                        checkchar = false;
                                    }
                                    break;
                                case 31:
                                    if (currentChar == 'n' || currentChar == 'N')
                                    {
                                        string_index = 32;
                                    }
                                    else
                                    {
                                        checkchar = false;
                                    }
                                    break;
                                case 32:
                                    if (currentChar == 's' || currentChar == 'S')
                                    {
                                        string_index = 33;
                                    }
                                    else
                                    {
                                        checkchar = false;
                                    }
                                    break;
                                case 33:
                                    if (currentChar == 't' || currentChar == 'T')
                                    {
                                        string_index = -1;
                                        IsDeclaration = true;
                                    }
                                    else
                                    {
                                        checkchar = false;
                                    }
                                    break;
                                case 40:
                                    if (currentChar == 'e' || currentChar == 'E')
                                    {
                                        string_index = 41;
                                    }
                                    else
                                    {
                                        checkchar = false;
                                    }
                                    break;
                                case 41:
                                    if (currentChar == 'r' || currentChar == 'R')
                                    {
                                        string_index = 42;
                                    }
                                    else
                                    {
                                        checkchar = false;
                                    }
                                    break;
                                case 42:
                                    if (currentChar == 's' || currentChar == 'S')
                                    {
                                        string_index = -1;
                                        IsDeclaration = true;
                                    }
                                    else
                                    {
                                        checkchar = false;
                                    }
                                    break;
                                default:
                                    // After a full keyword, a following whitespace or control
                                    // character stops replacement for the line. Any other
                                    // character makes it a longer word, not a declaration.
                                    if ((Char.IsControl(currentChar) || Char.IsWhiteSpace(currentChar)))
                                    {
                                        // Reusing isCommentLine ends the loop after this
                                        // character; with _bReplace false,
                                        // CreateFormatToOriginalMap also keeps matched spans at
                                        // their own length.
                                        _bReplace = false;
                                        isCommentLine = true;
                                    }
                                    else
                                    {
                                        checkchar = false;
                                        IsDeclaration = false;
                                    }
                                    break;
                            }

                        }
                        // Runs on the same character that set check, unless a keyword chain is
                        // still being followed.
                        if (check && !checkchar)
                        {

                            // Only '[', ']' and ',' go into toCheck, so '[[1,2],[3]]' becomes
                            // '[[,],[]]'; the outer '[' position and the end of the previous
                            // replacement mark the text to copy around a match.
                            if (currentChar == '[')
                            {
                                open_count++;
                                if (open_count == 1)
                                {
                                    start_index = i;
                                }
                                else if (open_count == 2 && comma_count == 0)
                                {
                                    second_index = i;
                                }
                                else if (open_count == 3 && comma_count == 0)
                                {
                                    open_count = 2;
                                    start_index = second_index;
                                    second_index = i;
                                    toCheck.Remove(0, 1);
                                }
                                toCheck.Append(_fText[i]);
                            }
                            if (open_count > 0)
                            {
                                if (currentChar == ']')
                                {
                                    close_count++;
                                    toCheck.Append(currentChar);
                                }
                                else if (currentChar == ',')
                                {
                                    comma_count++;
                                    toCheck.Append(currentChar);
                                }
                            }
                            // All brackets are closed and a comma was seen, so the group is
                            // complete: a match copies the text since the last replacement up to
                            // the group start and adds '*', and a non-match leaves the group in
                            // place. Example: 'Go [[0,0,0,0,0,0],[9,9,9,9,9,9]], v1' has skeleton
                            // '[[,,,,,],[,,,,,]]' and becomes 'Go *, v1'.
                            if (comma_count > 0 && open_count == close_count)
                            {
                                string toCheckText = toCheck.ToString();
                                if (toCheckText == _RT_PATTERN || toCheckText == _JT_PATTERN)
                                {
                                    retString.Append(_fText, return_index + 1, start_index - return_index - 1);
                                    retString.Append('*');
                                    isFormatted = true;
                                    return_index = i;
                                }
                                comma_count = close_count = open_count = 0;
                                toCheck = new StringBuilder();
                            }
                        }
                        if (isCommentLine)
                        {
                            break;
                        }
                    }

                    // The text after the last replacement is copied only when something was
                    // replaced; otherwise the display text is left as it was.
                    if (isFormatted)
                    {
                        retString.Append(_fText, return_index + 1, _fText.Length - return_index - 1);
                        _fText = retString.ToString();
                    }
                }
                TabText();
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ReplaceText", exc);
            }
        }

        /// <summary>
        /// Expands each tab to spaces up to the next multiple of TabStops, measured in the display
        /// text after earlier tabs were expanded. Example: 'ab\tc' with TabStops 4 has its tab at
        /// 2, gets 4 - 2 % 4 = 2 spaces and becomes 'ab  c', putting 'c' at column 4. A tab already
        /// on a stop takes a full TabStops spaces, and a TabStops of zero makes the modulo throw.
        /// </summary>
        private void TabText()
        {
            try
            {
                int idx = _fText.IndexOf('\t');
                while (idx != -1)
                {
                    int extra = _iRpdTxtSettings.TabStops - (idx % _iRpdTxtSettings.TabStops);
                    for (int i = 0; i < extra; i++)
                    {
                        _fText = _fText.Insert(idx + i + 1, " ");
                    }
                    _fText = _fText.Remove(idx, 1);
                    idx = _fText.IndexOf('\t');
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "TabText", exc);
            }
        }

        
        //true-Hide else false
        private bool GetArgumentText(ArgumentInfo argInfo, ref string strRet )
        {
            bool retVal = false;
            try 
            {
                 ArgumentProperty argProperty = new ArgumentProperty();
                 
                string argName = string.Empty;
                // On a continuation line numbers shift by one, because number 0 is taken by the
                // first token recorded in GetFirstArgumentTextInMultiline.
                argProperty.ArgumentNr = IsMultiLineText ? (argInfo.Number + 1) : argInfo.Number;
                argProperty.Length = argInfo.Value.Length;
                argProperty.StartColumn = argInfo.StartIndex;
                if (argInfo.IsOptional == false)
                {
                    // Continuation lines look up mandatory names after the PreviousArgumentCount
                    // arguments of earlier lines, plus one for this line's first token.
                    argName = HiddenRapidArgumentsInfo.GetMandatoryArgName(IsMultiLineText ? ((mandatoryArgIndex + PreviousArgumentCount) + 1) : mandatoryArgIndex);
                    if (argName != null)
                    {
                        mandatoryArgIndex++;
                    }
                }
                else
                {
                if (argInfo.Number != 0)
                {
                    argName = argInfo.Name;
                    
                }
                else
                {
                    //named argument name
                    if (argInfo.Name == string.Empty)
                    {
                        int argIndex = argInfo.Value.IndexOf('\\');
                        if (argIndex != -1)
                        {
                            // Example: a value ' \Abc' gives 'Abc'.
                            argName = argInfo.Value.Remove(0, argIndex + 1);
                        }
                    }
                    else
                    {
                        argName = argInfo.Name;
                    }
                }
                }
                //check argName is in the list of Hidden Argument if Hide Accordingly
                argProperty.Hidden = false;
                // An empty name, as for an optional argument 0 with no name and no backslash, is
                // never looked up and so stays shown.
                if ((argName != string.Empty) && HiddenRapidArgumentsInfo.IsArgumentHidden(argName))
                {
                    argProperty.Hidden = true;
                    retVal = true;

                }
                else
                {
                    strRet = argInfo.Value;
                }
                HiddenRapidArgumentsInfo.UpdateArgumentProperty(argName, argProperty);

            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "GetArgumentText", exc);
            }
            return retVal;
        }

        /// <summary>
        /// On a continuation line the first token is an argument of the instruction started
        /// earlier, so the name lookup switches to that instruction and takes the mandatory name at
        /// PreviousArgumentCount. The token's span is recorded as argument 0; when shown, the
        /// display text up to the first parsed argument is returned, and when hidden an empty
        /// string is returned, which HiddenArgumentsText reads as hidden.
        /// </summary>
        private string GetFirstArgumentTextInMultiline()
        {
            string firstArg = string.Empty;
            try
            {

                ArgumentProperty argProperty = new ArgumentProperty();
                HiddenRapidArgumentsInfo.SetInstructionName(MultiLineInstructionName);
                //Actually it looks for the first mandatory arg name in the instruction preceding the current line
                string argName = HiddenRapidArgumentsInfo.GetMandatoryArgName(PreviousArgumentCount);
                // Reading Info here builds the line info before _info is used directly below.
                int startindex= Info.Arguments[0].StartIndex;
                argProperty.ArgumentNr = 0;
                argProperty.Length = _info.FirstTokenend;
                argProperty.StartColumn = _info.FirstTokenstart;
                //check argName is in the list of Hidden Argument if Hide Accordingly
                if ((argName != string.Empty) && HiddenRapidArgumentsInfo.IsArgumentHidden(argName))
                {
                    argProperty.Hidden = true;
                }
                else
                {
                    firstArg = FormatText.Remove(startindex, FormatText.Length - startindex);
                    argProperty.Hidden = false;
                }
                //Update Argument property info
                HiddenRapidArgumentsInfo.UpdateArgumentProperty(argName, argProperty);

            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "GetFirstArgumentTextInMultiline", exc);
            }

            return firstArg;
        }
        /// <summary>
        /// Rebuilds the display text from argument values, leaving out hidden ones; lines
        /// containing '&lt;' are left unchanged. Shown values are concatenated as parsed with no
        /// separator added, then one ';' or ',' is appended depending on whether the display text
        /// has a ';'. A normal line keeps its text before the first argument and replaces the rest,
        /// while a continuation line is replaced as a whole, starting from its first-token text.
        /// </summary>
        private void HiddenArgumentsText()
        {
            try
            {
                string strRet = string.Empty;
                bool isFirstArgHidden = false;
                int modifyFirstArgLen=0;

                if (_fText.IndexOf("<") > -1)
                {
                    //Skip RapidInstructions with optional arguements
                    return;
                }

                if (IsMultiLineText)
                {
                    strRet = GetFirstArgumentTextInMultiline();
                    // An empty result means the first token was hidden, and the first comma of the
                    // new text is then blanked below.
                    if (string.IsNullOrEmpty(strRet))
                    {
                        isFirstArgHidden = true;
                    }
                }

                //Get Each Argument Text from Info.Arguments
                mandatoryArgIndex = 0;
                foreach (ArgumentInfo argInfo in Info.Arguments)
                {
                	string argText = string.Empty;
                    if (!GetArgumentText(argInfo, ref argText))
                    {
                        strRet += argText;
                        
                    }
                    else if (argInfo.Number == 0 && !IsMultiLineText)
                    {
                        isFirstArgHidden = true;
                    }
                }
                
                if (_fText.IndexOf(";") > -1)
                {
                    strRet += ";";
                }
                else
                {
                    strRet += ",";
                }

                // The cut is at the first parsed argument's start, so Info needs at least one
                // argument, which DoFormatting checks before calling.
                modifyFirstArgLen = Info.Arguments[0].StartIndex;
                _fText = IsMultiLineText ? strRet : (FormatText.Remove(modifyFirstArgLen, FormatText.Length - modifyFirstArgLen) + strRet);

                if (isFirstArgHidden)
                {
                    //replace first argument value include comma(,) with Space alone to avoid syntax error
                    int index = _fText.IndexOf(',');
                    if (index != -1)
                    {
                        StringBuilder sb = new StringBuilder(_fText);
                        sb[index] = ' ';
                        _fText = sb.ToString();
                    }
                }

                // Set last, so after the '<' return or a failure before this point the column
                // corrections in SelectTextRange, GetTextRange and GetColumn stay off.
                IsHiddenArgumentsText = true;
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "HiddenArgumentsText", exc);
            }
        }

        /// <summary>
        /// Adds exactly one fragment for the whole display text: Comment when it starts with
        /// optional whitespace and '!', otherwise Body; callers clear or replace the list first.
        /// </summary>
        private void CheckIfComment()
        {
            try
            {
                Match m = _rgxComment.Match(_fText);
                if (m.Success)
                {
                    _lineFragments.Add(new LineFragment(_fText, LineFragmentType.Comment));
                }
                else
                {
                    _lineFragments.Add(new LineFragment(_fText, LineFragmentType.Body));
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "CheckIfComment", exc);
            }
        }
        /// <summary>
        /// Rebuilds the fragment list, splitting each fragment that is neither Selected nor Comment
        /// into body and keyword pieces at the keyword matches. Example: if 'IF' and 'THEN' both
        /// match in 'IF a THEN', the result is Keyword 'IF', Body ' a ', Keyword 'THEN' and an
        /// empty Body at the end.
        /// </summary>
        private void LookForKeywords()
        {
            try
            {
                LineFragmentList tmp = _lineFragments;

                _lineFragments = new LineFragmentList();

                for (int i = 0; i < tmp.Count; i++)
                {
                    LineFragment ln = tmp[i];
                    if (ln.Type != LineFragmentType.Selected && ln.Type != LineFragmentType.Comment)
                    {
                        MatchCollection col = _iRpdTxtSettings.RegexKeyWord.Matches(ln.Text);

                        if (col.Count > 0)
                        {
                            LineFragment fragment;
                            for (int j = 0; j < col.Count; j++)
                            {
                                if (j == 0)
                                {
                                    if (col[j].Index > 0)
                                    {
                                        fragment = new LineFragment(ln.Text.Substring(0, col[j].Index), LineFragmentType.Body);
                                        _lineFragments.Add(fragment);
                                    }
                                }
                                else
                                {
                                    if((col[j].Index - col[j-1].Index) > 0)
                                    {
                                        fragment = new LineFragment(ln.Text.Substring(col[j-1].Index + col[j-1].Value.Length,
                                                                                col[j].Index - (col[j-1].Index + col[j-1].Value.Length)),
                                                              LineFragmentType.Body);
                                        _lineFragments.Add(fragment);
                                    }
                                  
                                }

                                fragment = new LineFragment(ln.Text.Substring(col[j].Index, col[j].Value.Length), LineFragmentType.Keyword);
                                _lineFragments.Add(fragment);
                                if (j == (col.Count - 1))
                                {
                                    fragment = new LineFragment(ln.Text.Substring(col[j].Index + col[j].Value.Length), LineFragmentType.Body);
                                    _lineFragments.Add(fragment);
                                }
                            }
                        }
                        else
                        {
                            _lineFragments.Add(ln);
                        }
                    }
                    else
                    {
                        _lineFragments.Add(ln);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "LookForKeywords", exc);
            }
        }
    }
}
