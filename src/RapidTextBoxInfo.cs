/*
 * Small value types and event argument classes passed between an editor control and its host. They
 * carry regex replacement rules, navigation and visible-row requests, clicked positions, and the
 * link between columns of the original and the formatted text.
 */
using System;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	public struct ReplaceInfo
	{
		private string        _stPattern;
		private string        _stReplacement;
		private Regex         _rgx;
		
		/// <summary>
		/// The pattern is compiled once here, so an invalid pattern throws ArgumentException when
		/// the struct is built, not when it is first used.
		/// </summary>
		public ReplaceInfo(string pattern,string replacement)   
		{
			_stPattern = pattern;
			_stReplacement = replacement;
    		// Create the Regex object with the pattern set.
			_rgx = new Regex(pattern, RegexOptions.Compiled);
		}

		public string Pattern
		{
			get
			{
				return _stPattern;
			}
		}
		public string Replacement
		{
			get
			{
				return _stReplacement;
			}
		}
		public Regex Regex
		{
			get
			{
				return _rgx;
			}
		}
    
	}

	public class TextNavigationEventArgs:EventArgs
	{
    public int Row;
    public int Column;
    
    public TextNavigationEventArgs( int row, int col )
    { 
      Row = row; Column = col;
    }
	}
	public class TextRequestedEventArgs:EventArgs
	{
    public int         NoOfEditorRows;
    public int         TopMostRow;
    public TextRequestedEventArgs( int nTopMostRow, int nNoOfEditorRows ) 
    {
      TopMostRow     = nTopMostRow;
      NoOfEditorRows = nNoOfEditorRows;
    }
	}
	public class TextPositionClickedEventArgs:EventArgs
	{
		public int			OriginalRow;
		public ColumnInfo	ColumnInfo;
		public TextPositionClickedEventArgs( int orgRow, ColumnInfo cInfo ) 
		{
			OriginalRow          = orgRow;
			ColumnInfo           = cInfo;
		}
	}

	/// <summary>
	/// One text span measured in the original text and again after formatting.
	/// </summary>
	public struct ModTextRange
	{
		private int _oStart;
		private int _oLenght;
		private int _fStart;
		private int _fLenght;
		public ModTextRange(int oStart, int oLenght, int fStart, int fLenght)
		{
			_oStart		= oStart;
			_oLenght	= oLenght;
			_fStart		= fStart;
			_fLenght	= fLenght;
		}
		public  int	OrgStart
		{
			get 
			{
				return _oStart;
			}
		}
		public  int	OrgLenght
		{
			get 
			{
				return _oLenght;
			}
		}
		public  int	FormatStart
		{
			get 
			{
				return _fStart;
			}
		}
		public  int	FormatLenght
		{
			get 
			{
				return _fLenght;
			}
		}
		/// <summary>
		/// How much formatting grew the span. For example, original length 3 formatted to 5 gives
		/// 2, and the value is negative when the span shrank.
		/// </summary>
		public  int Diff
		{
			get
			{
				return _fLenght - _oLenght;
			}
		}
	}
	/// <summary>
	/// Filled by RapidTextBoxAppearanceInfo.UpdateTokenSizeInfo from font measurements.
	/// </summary>
	public struct TokenSizeInfo
	{
		/// <summary>
		/// The part of the first character's width beyond the per-character step.
		/// </summary>
		public int  StartAndEndOffset;
		public float  Width;
		public int  Height;
		
		public TokenSizeInfo(float width,int height,int offset)
		{
			Width              = width;
			Height			  = height;
			StartAndEndOffset = offset;
		}
	}

	/// <summary>
	/// Pairs an index in the original text with an index in the formatted text.
	/// </summary>
	public struct ColumnInfo
	{
		public int OrginalIndex;
		public int FormatIndex;
		public ColumnInfo( int orgIndex, int fIndex)
		{
			OrginalIndex = orgIndex;
			FormatIndex  = fIndex;
		}
	}
}
