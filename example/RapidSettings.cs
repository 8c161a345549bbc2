/*
 * Holds the options a RapidTextBox reads: RAPID keywords, the inline values shortened to '*', the
 * hidden %%% header, colours, zoom limits, the row buffer size and drawn placeholder button
 * images. Two setters do more than store their value. KeyWordPattern also compiles RegexKeyWord,
 * and ReplaceInfo also compiles RegExReplaceInfoAltPattern, so each regex stays in step with its
 * pattern only while the pattern is set through its property. The constructor fills in every value
 * once, and Placeholder draws each image as a filled, outlined box with a centred label.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Tps.Controls;

namespace RapidViewExample
{
    /// <summary>
    /// The host's settings for RapidTextBox: RAPID keywords, colours, the inline values shortened to
    /// '*', the hidden module header and placeholder images.
    /// </summary>
    public class RapidSettings : IRapidTextBoxSettings
    {
        /// <summary>
        /// Written only by the KeyWordPattern setter, so it always matches the RegexKeyWord built
        /// with it.
        /// </summary>
        private string _keyWordPattern;
        /// <summary>
        /// Written only by the ReplaceInfo setter, so it always matches the combined regex built
        /// from it.
        /// </summary>
        private ReplaceInfo[] _replaceInfo;

        public RapidSettings()
        {
            // The \b on both sides matches whole words only, so TOOL does not colour its TO.
            // Without RegexOptions.IgnoreCase, a lowercase proc is not a keyword.
            KeyWordPattern = @"\b(?:MODULE|ENDMODULE|PROC|ENDPROC|FUNC|ENDFUNC|TRAP|ENDTRAP|LOCAL|VAR|PERS|CONST|IF|THEN|ELSEIF|ELSE|ENDIF|FOR|FROM|TO|STEP|DO|ENDFOR|WHILE|ENDWHILE|TEST|CASE|DEFAULT|ENDTEST|RETURN|AND|OR|XOR|NOT|DIV|MOD|TRUE|FALSE|ERROR|RETRY|TRYNEXT|RAISE|EXIT)\b";
            // An inline robtarget and an inline jointtarget.
            ReplaceInfo = new ReplaceInfo[]
            {
                new ReplaceInfo(@"\[\s*\[[^\[\]]*\]\s*,\s*\[[^\[\]]*\]\s*,\s*\[[^\[\]]*\]\s*,\s*\[[^\[\]]*\]\s*\]", "*"),
                new ReplaceInfo(@"\[\s*\[[^\[\]]*\]\s*,\s*\[[^\[\]]*\]\s*\]", "*"),
            };
            // The %%% header of a module file.
            HiddenTextPattern = @"(?s)%%%.*?%%%[^\n]*\n";
            // In the hidden-text pattern above, (?s) lets .*? run across newlines, and the lazy
            // match stops at the next %%%. It then takes the rest of that row and its newline, so
            // a header of '%%%', two setting rows and '%%%' is matched as four rows.
            HideText = true;
            LineNumbersVisible = true;
            NoTextMessage = "No program text";
            Text = new TextColorInfo { BackColor = Color.White, ForeColor = Color.Black };
            SelectedText = new TextColorInfo { BackColor = Color.RoyalBlue, ForeColor = Color.White };
            DebugPaneColor = Color.Gainsboro;
            SyntaxErrorColor = Color.Red;
            KeyWordColor = Color.Blue;
            CommentColor = Color.Green;
            // The tests show the effect of the numbers below: a tab expands to four spaces and
            // each zoom step changes the font size by 2.
            TabStops = 4;
            ZoomStep = 2;
            MinFontSize = 8;
            MaxFontSize = 24;
            // Program asks for rows in buffers of this size, starting half a buffer above the top
            // row. For example, top row 120 loads rows 70 to 169.
            BufferSize = 100;
            // Vertical buttons are 55 by 50 and the left and right buttons 50 by 55.
            ZoomInImage = Placeholder(55, 50, "+");
            ZoomOutImage = Placeholder(55, 50, "-");
            ScrollUpImage = Placeholder(55, 50, "^");
            ScrollDownImage = Placeholder(55, 50, "v");
            PageUpImage = Placeholder(55, 50, "^^");
            PageDownImage = Placeholder(55, 50, "vv");
            ScrollLeftImage = Placeholder(50, 55, "<");
            ScrollRightImage = Placeholder(50, 55, ">");
            // The pointer images have an empty label, so they are plain boxes in orange and
            // purple. The tests look for these colours in painted bitmaps to find the pointers.
            ProgramPointerImage = Placeholder(14, 14, string.Empty, Color.Orange);
            MotionPointerImage = Placeholder(10, 14, string.Empty, Color.Purple);
        }

        /// <summary>Also builds RegexKeyWord; an empty pattern means no keywords.</summary>
        public string KeyWordPattern
        {
            get { return _keyWordPattern; }
            set
            {
                _keyWordPattern = value;
                // A null or empty pattern leaves RegexKeyWord null rather than building a regex
                // that matches nothing.
                RegexKeyWord = string.IsNullOrEmpty(value) ? null : new Regex(value, RegexOptions.Compiled);
            }
        }

        /// <summary>Also builds RegExReplaceInfoAltPattern: each pattern, then a tab.</summary>
        public ReplaceInfo[] ReplaceInfo
        {
            get { return _replaceInfo; }
            set
            {
                _replaceInfo = value;
                // Each pattern is wrapped in a non-capturing group, so an alternation inside one
                // pattern cannot spill into its neighbours. A null array makes Array.ConvertAll
                // throw.
                string[] patterns = Array.ConvertAll(value, info => "(?:" + info.Pattern + ")");
                // With no patterns the regex is just "\t". With the two defaults it is
                // "(?:robtarget)|(?:jointtarget)|\t", so one scan finds both the inline values and
                // the tabs.
                RegExReplaceInfoAltPattern = new Regex(string.Join("|", patterns) + (patterns.Length > 0 ? "|" : string.Empty) + "\t", RegexOptions.Compiled);
            }
        }

        public Regex RegexKeyWord { get; private set; }
        public Regex RegExReplaceInfoAltPattern { get; private set; }
        public bool HideText { get; set; }
        public bool LineNumbersVisible { get; set; }
        public string HiddenTextPattern { get; set; }
        public string NoTextMessage { get; set; }
        public TextColorInfo Text { get; set; }
        public TextColorInfo SelectedText { get; set; }
        public Color DebugPaneColor { get; set; }
        public Color SyntaxErrorColor { get; set; }
        public Color KeyWordColor { get; set; }
        public Color CommentColor { get; set; }
        public int TabStops { get; set; }
        public Image ZoomInImage { get; set; }
        public Image ZoomOutImage { get; set; }
        public Image ScrollDownImage { get; set; }
        public Image ScrollUpImage { get; set; }
        public Image ScrollLeftImage { get; set; }
        public Image ScrollRightImage { get; set; }
        public Image PageUpImage { get; set; }
        public Image PageDownImage { get; set; }
        public Image MotionPointerImage { get; set; }
        public Image ProgramPointerImage { get; set; }
        public int ZoomStep { get; set; }
        public int MaxFontSize { get; set; }
        public int MinFontSize { get; set; }
        public int BufferSize { get; set; }

        /// <summary>A plain image: a filled box with a label.</summary>
        private static Image Placeholder(int width, int height, string label, Color? fill = null)
        {
            // The bitmap is returned undisposed and is kept by the settings. Only the Graphics and
            // the Font are disposed.
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 12F, FontStyle.Bold))
            {
                g.Clear(fill ?? Color.LightSteelBlue);
                // Using width - 1 and height - 1 keeps the right and bottom edges of the outline
                // inside the bitmap.
                g.DrawRectangle(Pens.DimGray, 0, 0, width - 1, height - 1);
                StringFormat centre = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                // The label is centred both ways in the full image rectangle.
                g.DrawString(label, font, Brushes.Black, new RectangleF(0, 0, width, height), centre);
            }
            return bmp;
        }
    }
}
