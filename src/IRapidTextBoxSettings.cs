/*
 * Declares the settings a text box reads: patterns and regular expressions for keywords and hidden
 * text, colors for plain text, selection, comments, syntax errors and the debug pane, images for
 * the zoom, scroll, paging and pointer buttons, and font and buffer limits. TextBuffer reads
 * BufferSize on every access.
 */
using System.Text.RegularExpressions;
using System.Drawing;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    public interface IRapidTextBoxSettings
    {     
        string KeyWordPattern { get; set; }
        bool HideText { get; set; }
        bool LineNumbersVisible { get; set; }

        string HiddenTextPattern { get; set; }
        string NoTextMessage { get; set; }
        ReplaceInfo[] ReplaceInfo { get; set; }
        Regex RegExReplaceInfoAltPattern { get; }
        TextColorInfo Text { get; set; }        
        TextColorInfo SelectedText { get; set; }
        Color DebugPaneColor { get; set; }
        Color SyntaxErrorColor { get; set; }
        Color KeyWordColor { get; set; }
        Color CommentColor { get; set; }
        int TabStops { get; set; }
        Image ZoomInImage { get; set; }
        Image ZoomOutImage { get; set; }
        Image ScrollDownImage { get; set; }
        Image ScrollUpImage { get; set; }        
        Image ScrollLeftImage { get; set; }
        Image ScrollRightImage { get; set; }
        Image PageUpImage { get; set; }
        Image PageDownImage { get; set;}
        Image MotionPointerImage { get; set; }
        Image ProgramPointerImage { get; set; }
        int ZoomStep { get; set; }
        int MaxFontSize { get; set; }
        int MinFontSize { get; set; }
        /// <summary>
        /// Caps how many lines each FillBuffer or AppendBuffer call builds, though each call still
        /// builds at least one.
        /// </summary>
        int BufferSize { get; set; }
        Regex RegexKeyWord { get; }
    }
}
