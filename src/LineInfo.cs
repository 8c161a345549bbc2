/*
 * Splits one line of program text into a leading keyword and a list of argument substrings, and
 * describes each argument. LineInfo computes its values lazily and caches them: FirstToken finds
 * the first identifier and records where it ends, the delimiter scan starts there, and argument
 * extraction cuts the text between successive delimiters. Arguments reads FirstToken before
 * Delimiters, so the token end is set before the scan relies on it. ArgumentInfo then trims each
 * raw slice and works out whether it is optional and what its name is.
 */
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    class LineInfo
    {
        /// <summary>
        /// The order of these characters is fixed: _counters is read by CharIndex, which names
        /// each character's index.
        /// </summary>
        private static char[] _characters = new char[] { '"', '(', ')', '[', ']', '{', '}' };
        private Line _line;

        /// <summary>
        /// Both lists stay null until first requested, then are kept for the life of the instance.
        /// </summary>
        private List<ArgumentInfo> _arguments;
        private List<int> _delimiters;
        private string _token;

        /// <summary>
        /// Stay -1 until FindToken runs, and also for comment or declaration lines, where no token
        /// is searched.
        /// </summary>
        private int _tokenstart = -1;
        private int _tokenend = -1;

        /// <summary>
        /// Running counts of each character in _characters, in the same order, updated by IsMatch
        /// during the delimiter scan.
        /// </summary>
        private int[] _counters = new int[_characters.Length];

        public LineInfo(Line line)
        {
            _line = line;
        }

        public int FirstTokenstart
        {
            get { return _tokenstart; }
            set { _tokenstart = value; }
        }
        public int FirstTokenend
        {
            get { return _tokenend; }
            set { _tokenend = value; }
        }

        /// <summary>
        /// Number is the argument's zero-based position, taken from the list count before the add.
        /// </summary>
        void AddArgument(string value, int index)
        {
            var info = new ArgumentInfo
            {
                Value = value,
                StartIndex = index,
                Number = _arguments.Count
            };

            _arguments.Add(info);
        }

        /// <summary>
        /// Scans from the end of the first token; if FirstToken has not run yet, _tokenend is -1
        /// and the scan covers the whole line.
        /// </summary>
        private List<int> GetDelimiters()
        {
            if (_delimiters == null)
            {
                _delimiters = FindArgumentDelimiters(_line.FormatText, _tokenend);
            }
            return _delimiters;
        }

        private List<int> Delimiters
        {
            get { return GetDelimiters(); }
        }

        private List<ArgumentInfo> GetArguments()
        {
            if (_arguments == null)
            {
                _arguments = new List<ArgumentInfo>();

                // FirstToken is evaluated before Delimiters here, so _tokenend is already set when
                // the scan begins. Comment and declaration lines get an empty list.
                if (!_line.IsComment && 
                    !_line.IsDeclaration && 
                    !String.IsNullOrEmpty(FirstToken))
                {
                    ExtractArguments(_line.FormatText, _tokenend, this.Delimiters);
                }
            }
            return _arguments;
        }

        public List<ArgumentInfo> Arguments
        {
            get { return GetArguments(); }
        }

        /// <summary>
        /// Comment lines yield "!", declaration lines an empty token, other lines the first run of
        /// letters, digits or underscores.
        /// </summary>
        private string GetFirstToken()
        {
            if (_token == null)
            {
                if (_line.IsComment)
                {
                    _token = @"!";
                }
                else if (_line.IsDeclaration)
                {
                    _token = String.Empty;
                }
                else
                {
                    _token = FindToken(_line.FormatText, out _tokenstart, out _tokenend);
                }
            }
            return _token;
        }

        public string FirstToken
        {
            get { return GetFirstToken(); }
        }

        /// <summary>
        /// Counts the character if it is one of _characters and reports whether it was counted; a
        /// true result makes the caller skip the delimiter check.
        /// </summary>
        private bool IsMatch(char check)
        {
            bool match = false;
            for (int i = 0; i < _characters.Length; ++i)
            {
                char c = _characters[i];
                if (c == check)
                {
                    // Inside an open string only quotation marks are counted, so brackets in
                    // quoted text leave the balance alone; the method then returns false for them.
                    if (IsString() && c != _characters[(int)CharIndex.QuotationMark])
                        break;
                    _counters[i]++;
                    match = true;
                    break;
                }
            }
            return match;
        }

        private void ResetCounters()
        {
            for(int i = 0; i < _counters.Length; ++i)
            {
                _counters[i] = 0;
            }
        }

        private bool IsString()
        {
            return (_counters[(int)CharIndex.QuotationMark] % 2) != 0;
        }

        private bool IsWhiteSpace(string s, int start, int end)
        {
            for (int i = start; i < end; ++i)
            {
                if(!Char.IsWhiteSpace(s[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Example: in "p1, [1,2]" the comma inside the brackets is seen while one '[' and no ']'
        /// have been counted, so it is not a split point.
        /// </summary>
        private bool IsArgumentDelimiter()
        {
            bool delimiter = true;

            // do not split a line with unmatched brackets
            delimiter = _counters[(int)CharIndex.LeftBracket] == _counters[(int)CharIndex.RightBracket];
            if( delimiter) delimiter = _counters[(int)CharIndex.LeftParanthesis] == _counters[(int)CharIndex.RightParanthesis];
            if( delimiter) delimiter = _counters[(int)CharIndex.LeftCurly] == _counters[(int)CharIndex.RightCurly];

            // do not split match of quotation marks
            if( delimiter) delimiter = (_counters[(int)CharIndex.QuotationMark] % 2) == 0;

            return delimiter;
        }

        /// <summary>
        /// Each argument starts at the previous cut point and ends before the next delimiter, so
        /// its Value keeps the leading delimiter. For "MoveL p1, v100;" the token ends at 5 and the
        /// delimiters are 8 and 14, giving " p1" at 5 and ", v100" at 8. Text after the last
        /// delimiter is not added.
        /// </summary>
        private void ExtractArguments(String data, int start, List<int> delimiters)
        {
            int index = start;
            int length = data.Length;

            if(_arguments == null)
                _arguments = new List<ArgumentInfo>();

            // Extract arguments.
            if (start < length && delimiters.Count > 0)
            {
                for (int i = 0; i < delimiters.Count; ++i)
                {
                    int index2 = delimiters[i];
                    if (index2 > index)
                    {
                        // Whitespace-only slices produce no argument but still advance the cut
                        // point.
                        if (!IsWhiteSpace(data, index, index2))
                        {
                            String val = data.Substring( index, index2 - index);
                            AddArgument( val, index);
                        }
                        index = index2;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first run of letters, digits or underscores, with start as its first index
        /// and end as the index just past it. If the run reaches the end of the string, end stays
        /// -1 and an empty token is returned: "Stop" yields "".
        /// </summary>
        private string FindToken(string data, out int start, out int end)
        {
            String token = String.Empty;
            start = -1;
            end = -1;

            for (int i = 0; i < data.Length; ++i)
            {
                char c = data[i];
                if (Char.IsLetterOrDigit(c) || c == '_')
                {
                    if (start == -1)
                        start = i;
                }
                else if (start > -1)
                {
                    end = i;
                    break;
                }
            }

            if (end > start && start > -1)
            {
                token = data.Substring(start, end - start);
            }
            return token;
        }

        /// <summary>
        /// Returns the positions of ',', ';' and '\' that lie outside quotes and where the bracket
        /// counts from start are balanced.
        /// </summary>
        private List<int> FindArgumentDelimiters(string line, int start)
        {
            List<int> delimiters = new List<int>();
            int prev = -1;

            if (start < 0)
                start = 0;

            for (int i = start; i < line.Length; ++i)
            {
                char c = line[i];
                bool isMatch = IsMatch(c);

                if (isMatch == false)
                {
                    // if not a string, then check for a delimiter
                    switch (c)
                    {
                        case ',':
                        case ';':
                        case '\\':
                            if (IsArgumentDelimiter())
                            {
                                bool ignore = false;
                                // A backslash right after a comma, with only whitespace between,
                                // is not a separate cut: for ", \title" the slice from the comma
                                // trims to ",", so the comma and the optional argument form one
                                // slice.
                                if( c == '\\' && prev > 0 && (line[prev] == ','))
                                {
                                    // argument { \diff:double | \pos:dp6 }, \title:string "" ;
                                    string space = line.Substring( prev, i - prev).TrimEnd();
                                    if( space.Length == 1)
                                    {
                                        ignore = true;
                                    }
                                }

                                if( !ignore) delimiters.Add(i);
                                // prev moves to every accepted delimiter, ignored backslashes
                                // included.
                                prev = i;
                            }
                            break;
                    }
                }
            }
            return delimiters;
        }
    }

    /// <summary>
    /// Describes one argument slice; Value includes any leading delimiter and whitespace, and
    /// StartIndex is its column in the line text.
    /// </summary>
    class ArgumentInfo
    {
        public string Value;
        public int Number;
        public int StartIndex;

        private string _valueF;
        private string _name;

        public ArgumentInfo()
        {
        }

        public override string ToString()
        {
            return String.Format("'{0}'  arg: {1}  column: {2}  length: {3}", Value, FormatValue, StartIndex, Value.Length);
        }

        /// <summary>
        /// Cached on first read; if Value is only whitespace and commas, no start is found, the
        /// result is null and the scan repeats on every read.
        /// </summary>
        public string FormatValue
        {
            get
            {
                if( _valueF == null)
                {
                    // strip off leading whitespace and commas
                    for( int i = 0; i < Value.Length; ++i)
                    {
                        if( Char.IsWhiteSpace(Value, i) == false &&
                            Value[i] != ',')
                        {
                            _valueF = Value.Substring(i);
                            break;
                        }
                    }
                }
                return _valueF;
            }
        }

        /// <summary>
        /// A trimmed argument that starts with '\' counts as optional, which is why a backslash
        /// delimiter stays at the start of its slice.
        /// </summary>
        public bool IsOptional
        {
            get
            {
                if (String.IsNullOrEmpty(FormatValue)) 
                    return false;
                return FormatValue[0] == '\\';
            }
        }

        /// <summary>
        /// Takes the text between the leading '\' and the first ':' or '?', such as "AbsDepTime"
        /// from the example below. Non-optional arguments, or those with neither character, get an
        /// empty name.
        /// </summary>
        public string Name
        {
            get
            {
                if( _name == null)
                {
                    _name = String.Empty;

                    if (IsOptional)
                    {
                        // '\AbsDepTime:double | \RelDepTime:double'
                        for(int i = 0; i < FormatValue.Length; ++i)
                        {
                            char c = FormatValue[i];
                            if(c == ':' || c == '?')
                            {
                                // skip past the '\' at 0
                                if( i <= 1)
                                    break;

                                _name = FormatValue.Substring(1, i - 1);
                                break;
                            }
                        }
                    }
                }
                return _name;
            }
        }
    }
}
