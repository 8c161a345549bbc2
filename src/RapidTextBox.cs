/*
 * Draws a scrollable, zoomable window of program text that the host supplies in pieces. SetText
 * and AppendText load rows into a TextBuffer, HideLines hides or shows rows that match a pattern,
 * and SetLineProperties formats lines, partly on a pool thread. OnPaint works out which lines fit
 * from _nTopMostRow down, links them into a VisibleSuccessor chain, and draws colored fragments, a
 * debug pane with row numbers and pointer images, and overlay buttons into an off-screen bitmap,
 * which it then copies to the screen. Clicks on those buttons scroll, page or zoom; other clicks
 * raise TextPositionClicked for the row and column hit, and TextRequested asks the host for rows
 * the view needs that the buffer lacks. Methods that touch the buffer hold one re-entrant Mutex,
 * while painting, hit-testing and navigation share the top row, the pixel start of the text and
 * the visible-line chain.
 */
using System;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Collections;
using System.Windows.Forms;
using System.Drawing; 
using System.Drawing.Imaging;
using System.Reflection;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Owns the GDI objects it creates and disposes them in Dispose; the font array is built once
	/// per instance and indexed by _nFontIndex, which zooming moves one step at a time.
	/// </summary>
	public class RapidTextBox : TpsControl
	{
		#region Constructors 

		/// <summary>
		/// Order matters here: the bitmap Graphics must exist before UpdateTokenSizeInfo measures
		/// with it, and CreateFontArray must run before the stored font index picks a font. A
		/// stored index outside the array makes the indexing throw, and the catch passes that on.
		/// Text starts at _DEBUG_PANE_WIDTH because the debug pane is visible by default.
		/// </summary>
		public RapidTextBox(IRapidTextBoxSettings iRpdTxtBoxSettings, Size sz)
		{
			try
			{
				_syncMut = new Mutex();
				_iRpdTxtBxSettings = iRpdTxtBoxSettings;
				// Built with IgnoreCase here; HideLines replaces it with a Singleline and
				// Multiline regex only when the settings pattern no longer equals this regex's
				// pattern text.
				_rgxHide = new Regex(_iRpdTxtBxSettings.HiddenTextPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase); 
				_imageAttribute = new ImageAttributes();
				// Pixels of exact magenta become transparent in images drawn with this attribute,
				// which are the pointer images and the overlay buttons.
				_imageAttribute.SetColorKey(Color.Magenta, Color.Magenta);
				Size = sz;
				// The bitmap starts at the given size; OnResize can enlarge it but does not shrink
				// it.
				_bmpOfScreen = new Bitmap(sz.Width, sz.Height);
				_gxBmpOfScreen = Graphics.FromImage(_bmpOfScreen);
				_bgBrush = new SolidBrush(Color.Gray);
				_foreBrush = new SolidBrush(Color.Black);
				_pen = new Pen(Color.Red);
				CreateFontArray();
				_fpUserSettings = new FPUserSysSettings();
				_nFontIndex = _fpUserSettings.RapidEditorFontIndex;
				_rpdAppInfo = new RapidTextBoxAppearanceInfo();
				_rpdAppInfo.Font = _fonts[_nFontIndex];
				_rpdAppInfo.UpdateTokenSizeInfo(_gxBmpOfScreen);
				_txtBuffer = new TextBuffer(_iRpdTxtBxSettings, _rpdAppInfo);
				_lnNoFont = TpsFont.CreateFont("Courier New", 10F, FontStyle.Regular);
				_nLeftMostColumn = _DEBUG_PANE_WIDTH;
				this.Name = "RapidTextBox";
				s_bIsFirstTimeFeatureChecked = false; // so that HideArgument checks the feature for each new box
				HideArgument();
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(this, "RapidTextBox", exc);
			}
		}

		#endregion

		#region Protected methods 

		/// <summary>
		/// The IsDisposed check makes a second call do nothing. Each field is nulled after
		/// disposal, and the Mutex is closed last, after the font array. Any exception is passed to
		/// GenerateException.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (!IsDisposed)
				{
					if(disposing)
					{
						if(_fpUserSettings != null)
						{
							_fpUserSettings.Dispose();
						}
						_fpUserSettings = null;
						if(_lnNoFont != null)
						{
							_lnNoFont.Dispose();
						}
						_lnNoFont = null;
						if(_bmpOfScreen != null)
						{
							_bmpOfScreen.Dispose();
						}
						_bmpOfScreen = null;
						if(_gxBmpOfScreen != null)
						{
							_gxBmpOfScreen.Dispose();
						}
						_gxBmpOfScreen = null;
						if(_bgBrush != null)
						{
							_bgBrush.Dispose();
						}
						_bgBrush = null;
						if(_foreBrush != null)
						{
							_foreBrush.Dispose();
						}
						_foreBrush = null;
						if(_pen != null)
						{
							_pen.Dispose();
						}
						_pen = null;
						if(_imageAttribute != null)
						{
							_imageAttribute.Dispose();
						}
						_imageAttribute = null;
						DisposeFontArray();
						if(_syncMut != null)
						{
							_syncMut.Close();
						}
						_syncMut = null;
					}
					base.Dispose(disposing);
				}
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.GenerateException(this, "Dispose", exc);
			}
		}

		/// <summary>
		/// Places the eight overlay buttons against the edges. With Width 640 and Height 480,
		/// scroll up sits at x 580, page up at 526 and zoom in at 471, all at y 1; their bottom
		/// counterparts sit at y 429, and scroll left and right are centered at y 212. When the
		/// pane is visible, scroll left sits at the fixed minimum pane width, not at the current
		/// pane width.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			try
			{
				// Top buttons sit 1 px below the top edge, bottom buttons 51 px above the bottom
				// edge.
				_destRectScrollUp	= new Rectangle(Width - 60, 1, 55, 50);
				_destRectScrollDown	= new Rectangle(Width - 60, Height - 51, 55, 50);
				_destRectPageUp		= new Rectangle(Width - 110 - 4, 1, 55, 50);
				_destRectPageDown	= new Rectangle(Width - 110 - 4, Height - 51, 55, 50);
				if (_bDebugPaneVisible)
					_destRectScrollLeft	= new Rectangle(_DEBUG_PANE_WIDTH, (Height - 55)/2, 50, 55);
				else
					_destRectScrollLeft	= new Rectangle(0, (Height - 55)/2, 50, 55);
				_destRectScrollRight= new Rectangle(Width - 51, (Height - 55)/2, 50, 55);
				_destRectZoomIn		= new Rectangle(Width - 110 - 55 - 4, 1, 55, 50);
				_destRectZoomOut	= new Rectangle(Width - 110 - 55 - 4, Height - 51, 55, 50);
				_clientRect			= ClientRectangle;
				// The off-screen bitmap grows with the control, so all of it is drawn.
				if(_bmpOfScreen != null && (Width > _bmpOfScreen.Width || Height > _bmpOfScreen.Height))
				{
					// Each dimension takes the larger of the old and new sizes, so a 400x300
					// bitmap resized to 500x200 becomes 500x300. The old Graphics is disposed
					// before its bitmap, and a new one is then made for the new bitmap.
					Bitmap bmp = new Bitmap(Math.Max(Width, _bmpOfScreen.Width), Math.Max(Height, _bmpOfScreen.Height));
					_gxBmpOfScreen.Dispose();
					_bmpOfScreen.Dispose();
					_bmpOfScreen = bmp;
					_gxBmpOfScreen = Graphics.FromImage(_bmpOfScreen);
				}
				base.OnResize(e);
				// Repaints so the moved buttons and the new area are drawn.
				Invalidate();
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.HandleException(this, "OnResize", exc);
			}
		}

		/// <summary>
		/// Left empty so no separate background erase happens; OnPaint fills the whole client area
		/// in the bitmap before it draws.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// While SuspendLayout is in effect nothing is drawn, not even the bitmap copy. Otherwise
		/// the bitmap is cleared to the text back color, the lines and the pane are drawn into it,
		/// and the finished bitmap is copied to the screen once.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				if(!_bSuspendLayout)
				{
					_clientRect = ClientRectangle;
					_bgBrush.Color = _iRpdTxtBxSettings.Text.BackColor;
					_gxBmpOfScreen.FillRectangle(_bgBrush, _clientRect); // Erases the screen and sets the background color
					// Recomputed on each paint because NoOfEditorRows depends on the current
					// height and font.
					SetMaxScrollRow();
					if(!_txtBuffer.Empty)
					{
						int lastCompletedLineRow; 
						// Also rebuilds the VisiblePredecessor and VisibleSuccessor links and each
						// line's Top, which the drawing loop, OnMouseDown and the text properties
						// rely on.
						GetVisibleTextProperties(out _lnFirstVsbl, out _lnLastVsbl, out _nWidestRow, out lastCompletedLineRow);
						// Adds two character widths of margin before SetWaterMarkFlag compares the
						// widest row with the control width.
						_nWidestRow += 2 * (int)_rpdAppInfo.TokenSizeInfo.Width;
						if(_lnLastVsbl != null)
						{
							// The pane grows to fit the last row's number, with _DEBUG_PANE_WIDTH
							// as its minimum. Subtracting the old width and adding the new one
							// keeps the horizontal scroll: if the number measures 40 px, the pane
							// goes from 27 to 40 and the text shifts 13 px right.
							_nLeftMostColumn -= _nDebugPaneWidth;
							int lastRow = _lnLastVsbl.RowNumber;
							_nDebugPaneWidth = (int)Math.Ceiling(_gxBmpOfScreen.MeasureString(lastRow.ToString(), _lnNoFont).Width);
							if(_nDebugPaneWidth <= _DEBUG_PANE_WIDTH)
							{
								_nDebugPaneWidth = _DEBUG_PANE_WIDTH;
							}
							_nLeftMostColumn += _nDebugPaneWidth;
						}
						// Buttons are drawn first, so text drawn afterwards lies over them.
						SetWaterMarkFlag(lastCompletedLineRow);
						DrawWaterMarks();
						// After ScrollRight, _nLeftMostColumn can be below the pane width or
						// negative; text then starts left of the text area, and the pane covers
						// that part later.
						int x = _nLeftMostColumn; // Current X position. Used when drawing a fragment
						int y; // Current Y position. Used when drawing a fragment
						// -1 means no line carrying that pointer was drawn, and its image is then
						// skipped below.
						int ppTop = -1;
						int mpTop = -1;
						int prevRow = -1;
						string str;
						// Draw line fragments of a line one at a time starting with the first visible line
						// and continuing till the last visible line
						for(Line line = _lnFirstVsbl; line != null && !line.Equals(_lnLastVsbl.Successor); line = line.VisibleSuccessor)
						{
							// The loop follows the VisibleSuccessor chain and ends after
							// _lnLastVsbl. When nothing is visible both ends are null, and line !=
							// null stops the loop before _lnLastVsbl.Successor is read. A row
							// number that does not increase means the chain led back to an earlier
							// line, so drawing stops instead of repeating lines or looping
							// forever.
							if(!CheckRowNumber(line.RowNumber, ref prevRow))
							{
								break;
							}
							if(line.Visible)
							{
								// Fragments are read right after formatting, and the list is
								// locked through its SyncRoot while it is enumerated.
								line.DoFormatting();
								y = line.Top;
								if(line.PP) ppTop = y;
								if(line.MP) mpTop = y; 
								lock(line.Fragments.SyncRoot)
								{
									foreach(LineFragment fragment in line.Fragments)
									{
										// Spaces are swapped for '-' because MeasureString leaves
										// trailing spaces out of the width by default; the swap
										// makes a fragment that ends in spaces advance x by its
										// full width.
										SizeF sizeF = _gxBmpOfScreen.MeasureString(fragment.Text.Replace(' ', '-'), _rpdAppInfo.Font);
										int width = (int)Math.Ceiling(sizeF.Width);
										int height = (int)Math.Ceiling(sizeF.Height);
										// Only selected fragments get a filled background
										// rectangle; the other types just pick a foreground color.
										// The background brush color changed here is reset at the
										// start of the next paint.
										if(fragment.Type == LineFragmentType.Selected)
										{
											_foreBrush.Color = _iRpdTxtBxSettings.SelectedText.ForeColor;
											_bgBrush.Color	 = _iRpdTxtBxSettings.SelectedText.BackColor;
											_gxBmpOfScreen.FillRectangle(_bgBrush, x, y, width, height);
										}
										else if(fragment.Type == LineFragmentType.Keyword)
										{
											_foreBrush.Color = _iRpdTxtBxSettings.KeyWordColor;
										}
										else if(fragment.Type == LineFragmentType.Comment)
										{
											_foreBrush.Color = _iRpdTxtBxSettings.CommentColor;
										}
										else
										{
											_foreBrush.Color = _iRpdTxtBxSettings.Text.ForeColor;
										}
										// Fragments longer than 2000 characters are drawn as their
										// first 1990 characters plus " ...", so a 2500-character
										// fragment shows 1994 characters, while x still advances
										// by the width measured for the full text.
										if(fragment.Text.Length > 2000)
										{
											str = fragment.Text.Substring(0, 1990) + " ...";
											_gxBmpOfScreen.DrawString(str, _rpdAppInfo.Font, _foreBrush, x, y);
										}
										else
											_gxBmpOfScreen.DrawString(fragment.Text, _rpdAppInfo.Font, _foreBrush, x, y);
										x += width;
									}
								}
								// Marks the line with two 1-px lines in the syntax error color, 3
								// and 2 px above the row's bottom, from the text start to where
								// the last fragment ended.
								if(line.SyntaxError)
								{
									_pen.Color = _iRpdTxtBxSettings.SyntaxErrorColor;
									_gxBmpOfScreen.DrawLine(_pen, _nLeftMostColumn, y + _rpdAppInfo.TokenSizeInfo.Height - 3, x, y + _rpdAppInfo.TokenSizeInfo.Height - 3);
									_gxBmpOfScreen.DrawLine(_pen, _nLeftMostColumn, y + _rpdAppInfo.TokenSizeInfo.Height - 2, x, y + _rpdAppInfo.TokenSizeInfo.Height - 2);
								}
								// Resets x for the next line; y comes from each line's Top.
								x = _nLeftMostColumn;
							}
						}
						// The pane is painted after the text so it covers text scrolled under it,
						// and it gets a 1-px black line at its right edge.
						if(_bDebugPaneVisible)
						{
							_bgBrush.Color = _iRpdTxtBxSettings.DebugPaneColor;
							_gxBmpOfScreen.FillRectangle(_bgBrush, 0, 0, _nDebugPaneWidth, Height);
							_bgBrush.Color = Color.Black;
							_gxBmpOfScreen.FillRectangle(_bgBrush, _nDebugPaneWidth-1, 0, 1, Height);
							if(_iRpdTxtBxSettings.LineNumbersVisible)
							{
								// Row numbers are centered in their rows: with a row height of 20
								// and a measured number height of 16, each number is drawn 2 px
								// below its line's Top.
								int sy = (int)Math.Round(e.Graphics.MeasureString("1", _lnNoFont).Height, 0);
								prevRow = -1;
								// This pass follows Successor and skips hidden lines by their
								// Visible flag, because only visible lines got a fresh Top in this
								// paint.
								for(Line line = _lnFirstVsbl; line != null && !line.Equals(_lnLastVsbl.Successor); line = line.Successor)
								{
									if(!CheckRowNumber(line.RowNumber, ref prevRow))
									{
										break;
									}
									if(line.Visible)
									{
										_foreBrush.Color = Color.Black;
										_gxBmpOfScreen.DrawString(line.RowNumber.ToString(), _lnNoFont, _foreBrush, 0, line.Top + (_rpdAppInfo.TokenSizeInfo.Height - sy) / 2);
									}
								}
							}
							if(ppTop != -1 && _iRpdTxtBxSettings.ProgramPointerImage != null)
							{
								// The program pointer image goes at x 10 and the motion pointer at
								// x 0, each centered vertically on its row; both land on the same
								// row when one line carries both.
								Rectangle ppRect = new Rectangle(10, ppTop + (_rpdAppInfo.TokenSizeInfo.Height - _iRpdTxtBxSettings.ProgramPointerImage.Height) / 2, _iRpdTxtBxSettings.ProgramPointerImage.Width, _iRpdTxtBxSettings.ProgramPointerImage.Height);
								_gxBmpOfScreen.DrawImage(
									_iRpdTxtBxSettings.ProgramPointerImage, ppRect,
									0, 0, 
									_iRpdTxtBxSettings.ProgramPointerImage.Width,
									_iRpdTxtBxSettings.ProgramPointerImage.Height,
									GraphicsUnit.Pixel,
									_imageAttribute);
							}
							
							if(mpTop != -1 && _iRpdTxtBxSettings.MotionPointerImage != null)
							{
								Rectangle mpRect = new Rectangle(0, mpTop + (_rpdAppInfo.TokenSizeInfo.Height - _iRpdTxtBxSettings.MotionPointerImage.Height) / 2, _iRpdTxtBxSettings.MotionPointerImage.Width, _iRpdTxtBxSettings.MotionPointerImage.Height);
								_gxBmpOfScreen.DrawImage(
									_iRpdTxtBxSettings.MotionPointerImage, mpRect, 
									0, 0,
									_iRpdTxtBxSettings.MotionPointerImage.Width,
									_iRpdTxtBxSettings.MotionPointerImage.Height,
									GraphicsUnit.Pixel,
									_imageAttribute);
							}
						}
					}
					else
					{
						// With an empty buffer, only NoTextMessage is drawn, in TpsFont.Font16 at
						// the text start.
						_foreBrush.Color = _iRpdTxtBxSettings.Text.ForeColor;
						_gxBmpOfScreen.DrawString(_iRpdTxtBxSettings.NoTextMessage, TpsFont.Font16, _foreBrush, _nLeftMostColumn, 0);
					}
					// The whole bitmap is copied at 0,0; after the control shrinks the bitmap is
					// larger than the control, and the excess is clipped.
					e.Graphics.DrawImage(_bmpOfScreen, 0, 0);
				}
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.HandleException(this, "OnPaint", exc);
			}
		}

		/// <summary>
		/// Accepts a row only when it is strictly greater than prevRow, and then stores it.
		/// Starting from -1, rows 1, 2 and 5 pass, while a 3 after 5 is traced and returns false.
		/// </summary>
		private bool CheckRowNumber(int row, ref int prevRow)
		{
			//
			// Check for in increasing order as expected
			//
			if (row > prevRow)
			{
				prevRow = row;
				return true;
			}
			NetTrace.Write("[RapidTextBox] Unexpected row number - #: {0} prev: {1} [{2}]\n", row, prevRow, Environment.TickCount);
			return false;
		}

		/// <summary>
		/// Overlay buttons take priority, so only a click that WaterMarkClicked did not handle is
		/// hit-tested against text. The row is found by counting down the visible chain from the
		/// last paint: with Y 65 and a row height of 20, yIndex is 3, so the fourth visible line is
		/// chosen. The column comes from the x offset relative to the text start, which already
		/// includes horizontal scrolling.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			try
			{
				if(!WaterMarkClicked(e))
				{
					int yIndex = e.Y / _rpdAppInfo.TokenSizeInfo.Height;
					int r; // row
					ColumnInfo cInfo = new ColumnInfo(-1,-1);
					TextPositionClickedEventArgs args = null;
					int currentRowOffset = 0;
					Line clickedLine = _lnFirstVsbl;
					bool bBreakLoop = false;
					while(clickedLine != null && !clickedLine.Equals(_lnLastVsbl.Successor) && !bBreakLoop)
					{
						if(currentRowOffset == yIndex)
						{
							bBreakLoop = true;
							break;
						}
						else
						{
							clickedLine = clickedLine.VisibleSuccessor;
							currentRowOffset++;
						}
					}
					if(clickedLine != null)
					{
						r = clickedLine.RowNumber;
						cInfo = clickedLine.GetColumn(e.X - _nLeftMostColumn);
						args = new TextPositionClickedEventArgs(r, cInfo);
						if (TextPositionClicked != null)
						{
							TextPositionClicked(this, args);
						}
					}
				}
			}
			catch(System.Exception exc)
			{
				ExceptionHelp.HandleException(this, "OnMouseDown", exc);
			}
		}

		#endregion

		#region Public properities 

		/// <summary>
		/// Lower limit used by GoTo, ScrollUp and SetMaxScrollRow; starts at 1.
		/// </summary>
		public int MinScrollRow
		{
			get { return _nMinScrollRow; }
			set { _nMinScrollRow = value; }
		}

		/// <summary>
		/// Written only by the SetMaxScrollRow overloads, which run in SetText, ZoomOut and
		/// OnPaint.
		/// </summary>
		public int MaxScrollRow
		{
			get { return _nMaxScrollRow; } // This is a calculated property (Must not use set accessors)
		}

		/// <summary>
		/// Total row count of the source as passed to SetText, not the number of rows held in the
		/// buffer; it caps the bottom row when scrolling and zooming.
		/// </summary>
		public int TextSourceSize
		{
			get { return _nTextSourceSize; }
		}

		/// <summary>
		/// Setting it moves the text start to the pane's right edge or to 0, which also drops any
		/// horizontal scroll. OnResize places the scroll-left button rectangle, so that button
		/// follows the new state only after the next resize.
		/// </summary>
		public bool DebugPaneVisible
		{
			get { return _bDebugPaneVisible; }

			set
			{
				_bDebugPaneVisible = value;
				if(_bDebugPaneVisible)
				{
					_nLeftMostColumn = _nDebugPaneWidth;
				}
				else
				{
					_nLeftMostColumn = 0;
				}
			}
		}

		/// <summary>
		/// Mask of the buttons allowed to appear; on the paint this setter triggers,
		/// SetWaterMarkFlag ANDs it with the buttons that can currently act.
		/// </summary>
		public WaterMarksFlags WaterMarkFlag
		{
			get { return _wtrMrkFlagPattern; }

			set 
			{
				_wtrMrkFlagPattern = value;
				Invalidate();
			}
		}

		public int BufferSize
		{
			get { return _txtBuffer.BufferSize; }
		}

		/// <summary>
		/// -1 when the buffer has no first line.
		/// </summary>
		public int BufferStartRow 
		{
			get 
			{ 
				if (_txtBuffer.FirstLine != null) 
					return _txtBuffer.FirstLine.RowNumber; 
				else
					return -1;
			}
		}

		/// <summary>
		/// Unlike GoTo, the setter neither clamps the row nor requests missing text; it only
		/// repaints.
		/// </summary>
		public int TopMostRow
		{
			get
			{
				return _nTopMostRow;
			}
			set
			{
				_nTopMostRow = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Converts the pixel offset back to characters relative to the current pane width.
		/// </summary>
		public int LeftMostColumn
		{
			get
			{
				int f = -1;
				try
				{
					// Example: with a 27 px pane, a character width of 10 and _nLeftMostColumn at
					// -23 after scrolling right, the result is (-23 - 27) / 10 = -5. Scrolling
					// right therefore gives negative columns, while GoTo with a column gives
					// positive ones.
					f = (int)Math.Round((_nLeftMostColumn - _nDebugPaneWidth) / _rpdAppInfo.TokenSizeInfo.Width, 0);
				}
				catch(Exception exc)
				{
					ExceptionHelp.GenerateException(this, "get_LeftMostColumn", exc);
				}
				return f;
			}
		}

		/// <summary>
		/// Reading it recomputes the visible lines, which updates _lnFirstVsbl, _lnLastVsbl,
		/// _nWidestRow and the visible-line links as a side effect. It returns the last completed
		/// row from GetVisibleTextProperties when that differs from the last visible row; otherwise
		/// it returns the last visible row, and -1 when nothing is visible.
		/// </summary>
		public int BottonMostRow
		{
			get
			{
				int lastCompletedLineRow = -1;
				int f = -1;
				GetVisibleTextProperties(out _lnFirstVsbl, out _lnLastVsbl, out _nWidestRow, out lastCompletedLineRow);
				if(_lnLastVsbl != null)
				{
					if(_lnLastVsbl.RowNumber != lastCompletedLineRow && lastCompletedLineRow != -1)
					{
						f = lastCompletedLineRow;
					}
					else
					{
						f = _lnLastVsbl.RowNumber;
					}
				}
				else
				{
					f = -1;
				}
				return f;
			}
		} 

		/// <summary>
		/// Counts whole rows only: Height 300 with a row height of 22 gives 13. A zero row height
		/// makes the division throw; that exception goes to GenerateException, and -1 is returned
		/// if that call returns.
		/// </summary>
		public int NoOfEditorRows
		{
			get
			{
				int f = -1;
				try
				{
					f = Height / _rpdAppInfo.TokenSizeInfo.Height;
				}
				catch(Exception exc)
				{
					ExceptionHelp.GenerateException(this, "get_NoOfEditorRows", exc);
				}
				return f;
			}
		}

		/// <summary>
		/// Returns the current zoom font once appearance info exists; setting it changes only the
		/// base control font, not the font that text is drawn with.
		/// </summary>
		public override System.Drawing.Font Font
		{
			get
			{
				if(_rpdAppInfo != null)
					return _rpdAppInfo.Font;
				return base.Font;
			}
			set
			{
				base.Font = value;
			}
		}

		
		#endregion

		#region Private properties 

		/// <summary>
		/// Walks the visible chain from the first visible line and joins the text of Selected
		/// fragments. A single newline separates selected pieces from different lines, however many
		/// lines lie between them: ab on one line, nothing on the next and cd on the third give ab,
		/// one newline, then cd. The walk ends when VisibleSuccessor is null or is the line itself.
		/// </summary>
		private string SelectedText
		{
			get
			{
				string str = string.Empty;
				bool insertNewline = false;
				for(Line line = _lnFirstVsbl; line != null;)
				{
					if(line.Visible)
					{
						line.DoFormatting();
						
						lock(line.Fragments.SyncRoot)
						{
							foreach(LineFragment fragment in line.Fragments)
							{
								if(fragment.Type == LineFragmentType.Selected)
								{
									if(insertNewline)
									{
										str += "\n";
										insertNewline = false;
									}
									str += fragment.Text;
								}
							}
						}
					}
					if(line != line.VisibleSuccessor)
					{
						line = line.VisibleSuccessor;
						if(str.Length > 0)
						{
							insertNewline = true;
						}
					}
					else
					{
						line = null;
					}
				}
				return str;
			}
		}

		/// <summary>
		/// Joins the formatted text of the lines on the visible chain with single newlines,
		/// starting at the first visible line; with an empty buffer it returns NoTextMessage.
		/// </summary>
		private string VisibleText
		{
			get
			{
				StringBuilder buf = new StringBuilder(400); // to insert single line feed
				if(!_txtBuffer.Empty)
				{
					for(Line line = _lnFirstVsbl; line != null;)
					{
						if(line.Visible)
						{
							line.DoFormatting();
							if(buf.Length > 0)
							{
								buf.Append("\n");
							} //if
							buf.Append(line.FormatText);
						}
						// This if statement is to refrain from an infinite loop when the VisibleSuccessor (property) returns null object.
						if (line != line.VisibleSuccessor)
						{
							line = line.VisibleSuccessor;
						}
						else
						{
							line = null;
						}
					}
				}
				else
				{
					buf.Append(_iRpdTxtBxSettings.NoTextMessage);
				}
				return buf.ToString();
			}
		}

		#endregion

		#region Other public methods 

		/// <summary>
		/// Raises TextPositionClicked at raw and formatted column 1 for the first visible-chain
		/// line whose trimmed formatted text starts with text; nothing happens if no line matches.
		/// </summary>
		private void SelectLine(string text)
		{
			Line line = FindLine(text);
			if(line != null)
			{
				ClickLine(line.RowNumber, 1, 1);
			}
		}

		/// <summary>
		/// Looks for the first occurrence of token in both the formatted and the original text; if
		/// the token is only in the formatted text, that index is used for both columns. A null or
		/// empty token, or one not found in the formatted text, raises nothing.
		/// </summary>
		private void SelectToken(string text, string token)
		{
			Line line = FindLine(text);
			if(line != null && token != null && token.Length > 0)
			{
				int fcol; // From formatted version
				int rcol; // From raw version
				if((fcol = line.FormatText.IndexOf(token)) >= 0)
				{
					rcol = line.OriginalText.IndexOf(token);
					if(rcol < 0)
					{
						rcol = fcol;
					} // if
					ClickLine(line.RowNumber, rcol, fcol);
				}
			}
		}

		/// <summary>
		/// Raises the same event as a text click, so selecting by text and clicking with the mouse
		/// reach the same handlers.
		/// </summary>
		private void ClickLine(int row, int rcol, int fcol)
		{
			ColumnInfo cInfo = new ColumnInfo(rcol, fcol);
			TextPositionClickedEventArgs args = new TextPositionClickedEventArgs(row, cInfo);
			if (TextPositionClicked != null)
			{
				TextPositionClicked(this, args);
			}
		}

		/// <summary>
		/// Searches only the lines on the visible chain from the last paint, formatting each before
		/// comparing; returns null when no trimmed formatted text starts with text.
		/// </summary>
		private Line FindLine(string text)
		{
			Line foundline = null;
			for(Line line = _lnFirstVsbl; line != null;)
			{
				if(line.Visible)
				{
					line.DoFormatting();
					if(line.FormatText.Trim().StartsWith(text))
					{
						foundline = line;
						break;
					}
				} // if
				// The if statement is to refrain from an infinite loop when the
				// VisibleSuccessor (property) returns null object.
				if(line != line.VisibleSuccessor)
				{
					line = line.VisibleSuccessor;
				}
				else
				{
					line = null;
				} // else
			} // for
			return foundline;
		}

		/// <summary>
		/// The row must be in the buffer. After the text change only that row is reformatted, and
		/// the screen shows it on the next paint.
		/// </summary>
		public void ReplaceLine(string text, int nRowNumber)
		{
			// The release flag records whether WaitOne succeeded, so finally releases only a mutex
			// that was taken; the locked methods below follow the same pattern.
			bool releaseMut = false;
			try
			{
				releaseMut = SyncRequest();
				Line line = _txtBuffer.GetLine(nRowNumber);
				line.ChangeText(text);
				SetLineProperties(nRowNumber, nRowNumber, false);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "ReplaceLine", exc);
			}
			finally
			{
				SyncRelease(releaseMut);
			}
		}
		
		/// <summary>
		/// Returns false for a row not in the buffer; the return inside try still runs finally, so
		/// the mutex is released.
		/// </summary>
		public bool IsLineVisible(int orgRow)
		{
			bool release = false;
			try
			{
				release = SyncRequest();
				Line line = _txtBuffer.GetLine(orgRow);
				if(line != null)
				{
					return line.Visible;
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "IsLineVisible", exc);
			}
			finally
			{
				SyncRelease(release);
			}
			return false;
		} // IsLineVisible
		
		/// <summary>
		/// Clears both pointer flags but leaves _nPPRow and _nMPRow unchanged.
		/// </summary>
		public void ClearProgramCounters()
		{
			bool release = false;
			try
			{
				release = SyncRequest();
				Line line = _txtBuffer.GetLine(_nPPRow);
				if(line != null)
				{
					line.PP = false;
				}

                line = _txtBuffer.GetLine(_nMPRow);
                if (line != null)
                {
                    line.MP = false;
                }
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "ClearProgramCounters", exc);
			}
			finally
			{
				SyncRelease(release);
			}
		}

		/// <summary>
		/// Clears the flag on the previous pointer row, sets it on rowNo, and stores rowNo even
		/// when that row is not in the buffer. -1 means no pointer. Nothing is repainted here.
		/// </summary>
		public void SetProgramPointer(int rowNo)
		{
			bool release = false;
			try
			{
				release = SyncRequest();
				Line line;
				if(_nPPRow != -1)
				{
					line = _txtBuffer.GetLine(_nPPRow);
					if(line != null)
					{
						line.PP = false;
					} // if
				}
				if(rowNo != -1)
				{
					line = _txtBuffer.GetLine(rowNo);
					if(line != null)
					{
						line.PP = true;
					} // if
				} // if
				_nPPRow = rowNo;
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "SetProgramPointer", exc);
			}
			finally
			{
				SyncRelease(release);
			}
		}
		
		/// <summary>
		/// Shifts only the stored row, without the lock and without touching any line's flag; the
		/// next SetProgramPointer or ClearProgramCounters clears the flag at the shifted row.
		/// Example: a pointer at 10 with steps 3 gives 13.
		/// </summary>
		public void MoveProgramPointer(int steps)
		{
			_nPPRow += steps;
		}
  
		/// <summary>
		/// Same steps as SetProgramPointer, applied to the motion pointer flag.
		/// </summary>
		public void SetMotionPointer(int rowNo)
		{
			bool release = false;
			try
			{
				release = SyncRequest();
				Line line;
				if(_nMPRow != -1)
				{
					line = _txtBuffer.GetLine(_nMPRow);
					if(line != null)
					{
						line.MP = false;
					} // if
				}
				if(rowNo != -1)
				{
					line = _txtBuffer.GetLine(rowNo);
					if(line != null)
					{
						line.MP = true;
					} // if
				} // if
				_nMPRow = rowNo;
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "SetMotionPointer", exc);
			}
			finally
			{
				SyncRelease(release);
			}
		}

		/// <summary>
		/// Same as MoveProgramPointer, applied to the motion pointer row.
		/// </summary>
		public void MoveMotionPointer(int steps)
		{
			_nMPRow += steps;
		}

		public void ClearSyntaxErrors()
		{
			bool release = false;
			try
			{
				release = SyncRequest();
				_txtBuffer.ClearSyntaxErrors();
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "ClearSyntaxErrors", exc);
			}
			finally
			{
				SyncRelease(release);
			}
		}

		public void SetSyntaxError(int nRowNumber)
		{
			bool release = false;
			try
			{
				release = SyncRequest();
				Line line = _txtBuffer.GetLine(nRowNumber);
				if(line != null)
				{
					line.SyntaxError = true;
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "SetSyntaxError", exc);
			}
			finally
			{
				SyncRelease(release);
			}
		}

		/// <summary>
		/// Each SetSyntaxError call takes the mutex again on this thread. This works because a
		/// Mutex can be re-entered by its owner, as long as every wait is matched by a release.
		/// </summary>
		public void SetSyntaxErrors(int[] errorlines)
		{
			bool release = false;
			try
			{
				release = SyncRequest();
				for(int i = 0; i < errorlines.Length; i++)
				{
					SetSyntaxError(errorlines[i]);
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "SetSyntaxErrors", exc);
			} // catch
			finally
			{
				SyncRelease(release);
			} // finally
		}

		/// <summary>
		/// Returns true when the smallest font, at index 0, is in use, so no further zoom out is
		/// possible.
		/// </summary>
		private bool MaxZoomOut()
		{
			bool done = true;
			try
			{
				if(_nFontIndex > 0)
				{
					done = false;
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "MaxZoomOut", exc);
			}
			return done;
		}
		
		/// <summary>
		/// Returns true at the last font index, so no further zoom in is possible.
		/// </summary>
		private bool MaxZoomIn()
		{
			bool done = true;
			try
			{
				if(_nFontIndex < _fonts.Length -1)
				{
					done = false;
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "MaxZoomIn", exc);
			}
			return done;
		}

		/// <summary>
		/// Switches to the next larger font and re-measures the row size; fewer rows fit
		/// afterwards, so no text is requested.
		/// </summary>
		public void ZoomIn()
		{
			try
			{
				if(!MaxZoomIn())
				{
					_rpdAppInfo.Font = _fonts[++_nFontIndex];
					_rpdAppInfo.UpdateTokenSizeInfo(_gxBmpOfScreen);
					Invalidate();
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "ZoomIn", exc);
			}
		}

		/// <summary>
		/// Switches to the next smaller font, re-measures, and recomputes the scroll limit. More
		/// rows now fit: with top row 100 and 20 rows the bottom is 119, capped at the source size.
		/// If either end row is missing from the buffer, the host is asked for text instead of a
		/// repaint.
		/// </summary>
		public void ZoomOut()
		{
			try
			{
				if(!MaxZoomOut())
				{
					_rpdAppInfo.Font = _fonts[--_nFontIndex];
					_rpdAppInfo.UpdateTokenSizeInfo(_gxBmpOfScreen);
					SetMaxScrollRow();
					int viewBottomRow = _nTopMostRow + NoOfEditorRows - 1;
					if(viewBottomRow > _nTextSourceSize)
					{
						viewBottomRow = _nTextSourceSize;
					}
					if(_txtBuffer.LineExist(_nTopMostRow) && _txtBuffer.LineExist(viewBottomRow))
					{
						Invalidate();
					}
					else
					{
						OnTextRequest();
					}
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "ZoomOut", exc);
			}
		}

		/// <summary>
		/// Moves the view to row and, when col is 0 or more, to that column. A row that is in the
		/// buffer is clamped to the min and max scroll rows: with 200 source rows and 20 rows on
		/// screen the max is 181, so GoTo(195) shows rows 181 to 200. If either end row has no
		/// Line, TextRequested is raised for the new top row without a repaint. On success,
		/// TextNavigation reports the new top row and column.
		/// </summary>
		public void GoTo(int row, int col)
		{
			bool doRelease = false;
			int viewBottomRow;
			try
			{
				doRelease = SyncRequest();
				// Taken before _nTopMostRow changes, because it decides the direction of the
				// recursion below.
				bool scrollUp = (row < _nTopMostRow);
				_nTopMostRow = row;
				bool bLine = _txtBuffer.LineExist(_nTopMostRow);
				if(bLine && _nTopMostRow > _nMaxScrollRow)
				{
					_nTopMostRow = _nMaxScrollRow;
				}
				else if(bLine && _nTopMostRow < _nMinScrollRow)
				{
					_nTopMostRow = _nMinScrollRow;
				}
				viewBottomRow = _nTopMostRow + NoOfEditorRows - 1;
				if(viewBottomRow > _nTextSourceSize)
				{
					viewBottomRow = _nTextSourceSize;
				}
				Line topLine = _txtBuffer.GetLine(_nTopMostRow);
				// A row that LineExist reports but that has no Line from GetLine is mapped to the
				// Line returned by GetPrettyPrintPredecessor, and the bottom row is pushed down by
				// the count it returns.
				if(topLine == null && _txtBuffer.LineExist(_nTopMostRow))
				{
					int nOfPrettyPrintLines;
					_txtBuffer.GetPrettyPrintPredecessor(_nTopMostRow, ref topLine, out nOfPrettyPrintLines);
					if(topLine != null)
					{
						_nTopMostRow = topLine.RowNumber;
						if(viewBottomRow < _nTextSourceSize)
						{
							viewBottomRow = _nTopMostRow + NoOfEditorRows + nOfPrettyPrintLines;
							if(viewBottomRow > _nTextSourceSize)
							{
								viewBottomRow = _nTextSourceSize;
							}
						}
					}
				}
				Line lastLine = _txtBuffer.GetLine(viewBottomRow);
				if(topLine != null && lastLine != null)
				{
					if(topLine.Visible)
					{
						if(col >= 0)
						{
							// The column becomes a pixel start: column 5 at 10 px per character
							// gives 50, plus the pane width when the pane is shown.
							if(_bDebugPaneVisible)
								_nLeftMostColumn = (int)Math.Round(col * _rpdAppInfo.TokenSizeInfo.Width, 0) + _nDebugPaneWidth;
							else
								_nLeftMostColumn = (int)Math.Round(col * _rpdAppInfo.TokenSizeInfo.Width, 0);
						}
						Invalidate();
						if (TextNavigation != null)
						{
							TextNavigation(this, new TextNavigationEventArgs(TopMostRow, LeftMostColumn));
						}
					}
					else
					{
						// An invisible top line makes GoTo recurse to the nearest visible
						// neighbour, upward when scrolling up or at the max scroll row, where a
						// row further down would be clamped back, otherwise, or with no visible
						// row above, downward. A neighbour that is also hidden cannot stop the
						// recursion, because GetVisible* is asked for a visible line.
						Line visiblePredecessor = _txtBuffer.GetVisiblePredecessor(topLine.RowNumber);
						if((scrollUp || _nTopMostRow >= _nMaxScrollRow) && visiblePredecessor != null)
						{
							GoTo(visiblePredecessor.RowNumber, col);
						}
						else
						{
							Line visibleSuccessor = _txtBuffer.GetVisibleSuccessor(topLine.RowNumber);
							GoTo(visibleSuccessor.RowNumber, col);
						}
					}
				}
				else
				{
					OnTextRequest();
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "Goto", exc);
			}
			finally
			{
				SyncRelease(doRelease);
			}
		}

		/// <summary>
		/// Hides Control.SuspendLayout and does not call it; it only sets the flag that makes
		/// OnPaint skip drawing.
		/// </summary>
		public void SuspendLayout()
		{
			try
			{
				_bSuspendLayout = true;
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "SuspendLayout", exc);
			}
		}

		/// <summary>
		/// Clears that flag and repaints; it hides Control.ResumeLayout in the same way.
		/// </summary>
		public void ResumeLayout()
		{
			try
			{
				_bSuspendLayout = false;
				Invalidate();
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "ResumeLayout", exc);
			}
		}

		/// <summary>
		/// Moves the text left by _nHorScrollStep characters: 5 characters at 9.6 px each is 48 px.
		/// No limit is applied here; the matching button is shown only while the widest row reaches
		/// past the right edge.
		/// </summary>
		public void ScrollRight()
		{
			try
			{
				_nLeftMostColumn -= (int)Math.Round(_nHorScrollStep * _rpdAppInfo.TokenSizeInfo.Width, 0);
				Invalidate();
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "ScrollRight", exc);
			}
		}

		/// <summary>
		/// Moves the text right by the same step; its button is shown only while the text start is
		/// left of the pane's edge.
		/// </summary>
		public void ScrollLeft()
		{
			try
			{
				_nLeftMostColumn += (int)Math.Round(_nHorScrollStep * _rpdAppInfo.TokenSizeInfo.Width, 0);
				Invalidate();
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "ScrollLeft", exc);
			}
		}

		/// <summary>
		/// Does nothing once Dispose has nulled the mutex. If the row one screen below the new top
		/// is not in the buffer, the host is asked for text first, still with the old top row. When
		/// the new top row has no Line, the view instead moves to the line below the current top,
		/// and GoTo clamps the result.
		/// </summary>
		public void ScrollDown(int nRows)
		{
			bool release = false;
			try
			{
				if(_syncMut != null)
				{
					release = SyncRequest();
					int viewTopRow = _nTopMostRow + nRows;
					if(!_txtBuffer.LineExist(viewTopRow + NoOfEditorRows))
					{
						OnTextRequest();
					}
					Line topLine = _txtBuffer.GetLine(_nTopMostRow);
					if(topLine != null)
						topLine = topLine.Successor;
					if(_txtBuffer.GetLine(viewTopRow) == null && topLine != null)
					{
						viewTopRow = topLine.RowNumber;
					}
					GoTo(viewTopRow, -1);
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "ScrollDown", exc);
			}
			finally
			{
				SyncRelease(release);
			}
		}

		/// <summary>
		/// The new top is at least 1. A missing row triggers a text request; if the row still has
		/// no Line and the min scroll row exists, the view goes to the min scroll row.
		/// </summary>
		public void ScrollUp(int nRows)
		{
			bool release = false;
			try
			{
				release = SyncRequest();
				int viewTopRow = _nTopMostRow - nRows;
				if(viewTopRow <= 0)
				{
					viewTopRow = 1;
				}
				if(!_txtBuffer.LineExist(viewTopRow))
				{
					OnTextRequest();
				}
				if(_txtBuffer.GetLine(viewTopRow) == null && _txtBuffer.LineExist(_nMinScrollRow))
				{
					viewTopRow = _nMinScrollRow;
				}
				GoTo(viewTopRow, -1);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "ScrollUp", exc);
			}
			finally
			{
				SyncRelease(release);
			}
		}

		/// <summary>
		/// Scrolls one row more than fits on screen: Height 300 with 22 px rows scrolls 14 rows.
		/// </summary>
		public void PageDown()
		{
			try
			{
				int rows = Height / _rpdAppInfo.TokenSizeInfo.Height + 1;
				ScrollDown(rows);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "PageDown", exc);
			}
		}

		/// <summary>
		/// Mirror of PageDown, scrolling up by the same count.
		/// </summary>
		public void PageUp()
		{
			try
			{
				int rows = Height / _rpdAppInfo.TokenSizeInfo.Height + 1;
				ScrollUp(rows);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "PageUp", exc);
			}
		}

		/// <summary>
		/// Returns the text from row sr, column sc to row er, column ec, with lines joined by
		/// newlines: the first line from sc to its end (-1), middle lines whole, and the last line
		/// from 0 to ec. bFromFormatText picks formatted or original text. An sr greater than er
		/// gives an empty string. If er lies past the buffer, the middle loop stops at the buffer's
		/// end and the result ends with a newline.
		/// </summary>
		public string GetTextRange(int sr, int sc, int er, int ec, bool bFromFormatText)
		{
			bool doRelease = false;
			StringBuilder buf = new StringBuilder(string.Empty);
			try
			{
				doRelease = SyncRequest();
				Line line;
				if(sr == er)
				{
					line = _txtBuffer.GetLine(sr);
					if(line != null)
					{
						buf.Append(line.GetTextRange(sc, ec, bFromFormatText));
					}
				}
				else if(sr < er)
				{
					line = _txtBuffer.GetLine(sr);
					if(line != null)
					{
						buf.Append(line.GetTextRange(sc, -1, bFromFormatText));
					}
					line = line.Successor;
					for(; line != null && line.RowNumber < er; line = line.Successor)
					{
						buf.Append("\n");
						if(bFromFormatText)
						{
							buf.Append(line.FormatText);
						}
						else
						{
							buf.Append(line.OriginalText);
						}
					}
					buf.Append("\n");
					if(line != null)
					{
						buf.Append(line.GetTextRange(0, ec, bFromFormatText));
					}
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "GetTextRange", exc);
			}
			finally
			{
				SyncRelease(doRelease);
			}
			return buf.ToString();
		}
		
		/// <summary>
		/// Clamps the range to the rows in the buffer, using column 0 or -1 at a clamped end,
		/// clears the old selection, and then selects line by line. Each selected line is stored in
		/// _selLines so ClearSelection can undo it. Returns false when a line rejects its columns
		/// with ArgumentOutOfRangeException; lines selected before that stay selected. No repaint
		/// is made here.
		/// </summary>
		public bool SelectTextRange(int sr, int sc, int er, int ec)
		{
			bool doRelease = false;
			try
			{
				doRelease = SyncRequest();
				if(sr < _txtBuffer.FirstLine.RowNumber)
				{
					sr = _txtBuffer.FirstLine.RowNumber;
					sc = 0;
				}
				if(er > _txtBuffer.LastLine.RowNumber)
				{
					er = _txtBuffer.LastLine.RowNumber;
					ec = -1;
				}
				ClearSelection();
				if(_selLines == null)
				{
					_selLines = new ArrayList();
				}
				Line line = null;
				if(sr == er)
				{
					line = _txtBuffer.GetLine(sr);
					if(line != null)
					{
						try
						{
							line.SelectTextRange(sc, ec);
						}
						catch(Exception exc)
						{
							if(exc is ArgumentOutOfRangeException)
							{
								return false;
							}
							else
							{
								ExceptionHelp.GenerateException(this, "SelectTextRange 1", exc);
							}
						}
						_selLines.Add(line);
					}
				}
				else if(sr < er)
				{
					line = _txtBuffer.GetLine(sr);
					if(line != null)
					{
						try
						{
							line.SelectTextRange(sc, -1);
						}
						catch(Exception exc)
						{
							if(exc is ArgumentOutOfRangeException)
							{
								return false;
							}
							else
							{
								ExceptionHelp.GenerateException(this, "SelectTextRange 2", exc);
							}
						}
						_selLines.Add(line);
					}
					line = line.Successor;
					for(; line != null && line.RowNumber < er; line = line.Successor)
					{
						line.SelectAll();
						_selLines.Add(line);
					}
					if(line != null)
					{
						try
						{
							line.SelectTextRange(0, ec);
						}
						catch(Exception exc)
						{
							if(exc is ArgumentOutOfRangeException)
							{
								return false;
							}
							else
							{
								ExceptionHelp.GenerateException(this, "SelectTextRange 3", exc);
							}
						}
						_selLines.Add(line);
					}
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "SelectTextRange", exc);
			}
			finally
			{
				SyncRelease(doRelease);
			}
			return true;
		}

		/// <summary>
		/// Undoes only the lines recorded by SelectTextRange and then empties the list; it does not
		/// take the mutex.
		/// </summary>
		public void ClearSelection()
		{
			try
			{
				if(_selLines != null)
				{
					for(int i = 0; i < _selLines.Count; i++)
					{
						((Line)_selLines[i]).ClearSelection();
					}
					_selLines.Clear();
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "ClearSelection", exc);
			}
		}

		/// <summary>
		/// Adds text to the buffer at nStartRow, reapplies hiding over the whole buffer text, and
		/// formats from _nStartRow, the start row of the last SetText, to the last line.
		/// </summary>
		public void AppendText(string text, int nStartRow)
		{
			bool release = false;
			try
			{
				release = SyncRequest();
				_txtBuffer.AppendBuffer(text, nStartRow);
				HideLines(_txtBuffer.ToString());
				SetLineProperties(_nStartRow, -1, false);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "AppendText", exc);
			}
			finally
			{
				SyncRelease(release);
			}
		}

		/// <summary>
		/// Replaces the buffer and sets the top row. The buffer is filled before HideLines reads
		/// its text, and every line from the start row to the end is formatted on this thread
		/// before the call returns. The old first and last visible lines and the selection list are
		/// dropped.
		/// </summary>
		public void SetText(string text, int nStartRow, int nTopRow, int nSourceSize, bool bReset, int nPrettyPrintStartRow)
		{
			bool release = false;
			try
			{
				release = SyncRequest();
				// Rows from this one on get Replace set when SetLineProperties formats them.
				_nPrettyPrintStartRow = nPrettyPrintStartRow;
				_nStartRow = nStartRow;
				_nTextSourceSize = nSourceSize;
				_nTopMostRow = nTopRow;
				if(bReset)
				{
					if(_bDebugPaneVisible)
						_nLeftMostColumn = _nDebugPaneWidth;
					else
						_nLeftMostColumn = 0;
				}
				_lnFirstVsbl = _lnLastVsbl = null;
				if(_selLines != null)
				{
					_selLines.Clear();
				}
				_txtBuffer.FillBuffer(text, _nStartRow);
				HideLines(_txtBuffer.ToString());
				SetMaxScrollRow();
				SetLineProperties(_nStartRow, -1, false);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "SetText", exc);
			} // catch
			finally
			{
				SyncRelease(release);
			} // finally
		}

		/// <summary>
		/// Keeps the current top row. Only one screen of rows from the start row is formatted here;
		/// the rest is queued to a pool thread, and unlike ReflectChange this overload does not
		/// wait for it. The scroll limit becomes the start row when the start lies past the usual
		/// limit.
		/// </summary>
		public void SetText(string text, int nStartRow, int nSourceSize, bool bReset)
		{
			bool release = false;
			try
			{
				release = SyncRequest();
				_nStartRow = nStartRow;
				_nTextSourceSize = nSourceSize;
				if(bReset)
				{
					if(_bDebugPaneVisible)
						_nLeftMostColumn = _nDebugPaneWidth;
					else
						_nLeftMostColumn = 0;
				}
				_lnFirstVsbl = _lnLastVsbl = null;
				if(_selLines != null)
				{
					_selLines.Clear();
				}
				_txtBuffer.FillBuffer(text, nStartRow);
				HideLines(_txtBuffer.ToString());
				SetMaxScrollRow(_nStartRow);
				SetLineProperties(_nStartRow, _nStartRow + NoOfEditorRows, true);
			} // try
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "SetText", exc);
			} // catch
			finally
			{
				SyncRelease(release);
			} // finally
		}

		/// <summary>
		/// Formats only the rows currently on screen, then formats the rest of the buffer on a pool
		/// thread. It busy-waits until that thread clears _bBgThreadStarted, so the caller blocks
		/// until every line in the buffer has been formatted. The flag is set only after
		/// SetLineProperties has queued the work item, while the mutex is still held here. The
		/// mutex is re-entrant only for the thread that owns it, so it is released for the pool
		/// thread while this one waits, and taken again for what follows.
		/// </summary>
		public void ReflectChange()
		{
			bool release = false;
			try
			{
				release = SyncRequest();
				SetLineProperties(_nTopMostRow, _nTopMostRow + NoOfEditorRows, true);
				_bBgThreadStarted = true;
				SyncRelease(release);
				release = false;
				// Sleep(0) gives up the rest of the time slice; the loop ends when
				// BackgroundThreadEntry clears the flag.
				while(_bBgThreadStarted)
				{
					Thread.Sleep(0);
				}
				// Taken again so the re-anchoring below runs under the lock like the rest of the
				// method.
				release = SyncRequest();
				// Rows above the top may have been hidden or reformatted by the change. Stepping
				// back to the nearest visible predecessor lets GoTo re-anchor the view on a row
				// that still shows; with none visible above, the view stays on its top row.
				if(_nTopMostRow > 1)
				{
					Line topLine = _txtBuffer.GetVisiblePredecessor(_nTopMostRow);
					GoTo(topLine != null ? topLine.RowNumber : _nTopMostRow, -1);
				}
				else
				{
					Invalidate();
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "ReflectChange", exc);
			}
			finally
			{
				SyncRelease(release);
			}
		}

		/// <summary>
		/// Returns the original text, or an empty string for a row not in the buffer.
		/// </summary>
		public string GetText(int nRowNumber)
		{
			bool release = false;
			string retValue = string.Empty;
			try
			{
				release = SyncRequest();
				Line line = _txtBuffer.GetLine(nRowNumber);
				if(line != null)
				{
					retValue = line.OriginalText;
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "GetText", exc);
			}
			finally
			{
				SyncRelease(release);
			}
			return retValue;
		} // GetText

		/// <summary>
		/// The row must be in the buffer; otherwise the exception goes to GenerateException, and an
		/// empty string is returned if that call returns.
		/// </summary>
		public string GetLineIndent(int nRowNumber)
		{
			bool release = false;
			string retValue = string.Empty;
			try
			{
				release = SyncRequest();
				Line line = _txtBuffer.GetLine(nRowNumber);
				retValue = line.Indent;
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "GetLineIndent", exc);
			}
			finally
			{
				SyncRelease(release);
			}
			return retValue;
		} // GetLineIndent

		/// <summary>
		/// Returns the range from sc to ec of one row, formatted or original; empty for a row not
		/// in the buffer.
		/// </summary>
		public string GetText(int nRowNumber, int sc, int ec, bool formatText)
		{
			bool release = false;
			string retValue = string.Empty;
			try
			{
				release = SyncRequest();
				Line line = _txtBuffer.GetLine(nRowNumber);
				if(line != null)
				{
					retValue = line.GetTextRange(sc,ec,formatText);
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "GetLineIndent", exc);
			}
			finally
			{
				SyncRelease(release);
			}
			return retValue;
		}

		#endregion
		
		#region Private methods 

		/// <summary>
		/// The handler receives the current _nTopMostRow and the number of whole rows on screen.
		/// </summary>
		private void OnTextRequest()
		{
			try
			{
				if (TextRequested != null)
				{
					TextRequested(this, new TextRequestedEventArgs(_nTopMostRow, NoOfEditorRows));
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "OnTextRequest", exc);
			}
		}
		
		/// <summary>
		/// Lets the view scroll down to the start row when the loaded text starts past the usual
		/// limit: with 100 source rows and 20 on screen the usual limit is 81, so a start row of 90
		/// makes 90 the limit.
		/// </summary>
		private void SetMaxScrollRow(int startRow)
		{
			try
			{
				if(startRow > _nTextSourceSize - NoOfEditorRows + 1)
				{
					_nMaxScrollRow = startRow;
				}
				else
				{
					SetMaxScrollRow();
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "SetMaxScrollRow", exc, "int argument");
			}
		}

		/// <summary>
		/// Computes the top row that puts the last source row at the bottom: 100 rows with 20 on
		/// screen gives 81. A row that LineExist reports but that has no Line moves to the row of
		/// the Line from GetPrettyPrintPredecessor, or to the min row when there is none. The
		/// result is raised to at least the min scroll row: 10 rows with 20 on screen gives -9,
		/// which becomes 1.
		/// </summary>
		private void SetMaxScrollRow()
		{
			try
			{
				_nMaxScrollRow = _nTextSourceSize - NoOfEditorRows + 1;
				if(_txtBuffer.GetLine(_nMaxScrollRow) == null && _txtBuffer.LineExist(_nMaxScrollRow))
				{
					int lineDiff = 0;
					Line line = null;
					_txtBuffer.GetPrettyPrintPredecessor(_nMaxScrollRow, ref line, out lineDiff);
					if(line != null)
					{
						_nMaxScrollRow = line.RowNumber;
					}
					else
					{
						_nMaxScrollRow = _nMinScrollRow;
					}
				}
				if(_nMaxScrollRow < _nMinScrollRow)
				{
					_nMaxScrollRow = _nMinScrollRow;
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "SetMaxScrollRow", exc);
			}
		}

		/// <summary>
		/// Starts at the line for _nTopMostRow and walks Successor while y is inside the client
		/// height. Each visible line gets a Top and is linked both ways to the previous visible
		/// line, while the widest line is tracked. Hidden lines take no space. If the top row has
		/// no Line, both line outputs stay null.
		/// </summary>
		private void GetVisibleTextProperties(out Line firstVisible, out Line lastVisible, out int widestRow, 
			out int lastCompletedLineRow)
		{
			firstVisible = lastVisible = null;
			lastCompletedLineRow = -1;
			widestRow = 0;
			int halfOfWidestChar = (int)(_rpdAppInfo.Font.Size / 2F);
			// Step to the visible top line
			try
			{
				if(!_txtBuffer.Empty)
				{
					Line line = _txtBuffer.GetLine(_nTopMostRow);
					for(int currentY = _clientRect.Top; line != null && currentY < _clientRect.Height; line = line.Successor)
					{
						if(line.Visible)
						{
							line.VisiblePredecessor = lastVisible;
							if(line.VisiblePredecessor != null)
							{
								line.VisiblePredecessor.VisibleSuccessor = line;
							}
							if(firstVisible == null)
							{
								firstVisible = line;
							}
							line.Top = currentY;
							widestRow = Math.Max(line.Width, widestRow);
							lastVisible = line;
							// The first line whose Top plus half the font size reaches the bottom
							// counts as cut off, and the row before it becomes the last completed
							// row. With height 290, 22 px rows and a 12-point font, the line at
							// Top 286 gives 292 >= 290, so with rows 1 to 14 shown the result is
							// 13.
							if(lastCompletedLineRow == -1 && currentY + halfOfWidestChar >= _clientRect.Height)
							{
								lastCompletedLineRow = line.RowNumber - 1;
							}
							currentY += _rpdAppInfo.TokenSizeInfo.Height;
						}
					}
					// When no line was cut off, the last visible row counts as completed.
					if(lastCompletedLineRow == -1 && lastVisible != null)
					{
						lastCompletedLineRow = lastVisible.RowNumber;
					}
				}
			}
			catch(GeneralException he)
			{
				// GeneralException goes to ReThrowException; other exceptions go to
				// GenerateException.
				ExceptionHelp.ReThrowException(this, "GetVisibleTextProperties", he);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "GetVisibleTextProperties", exc);
			}
		}

		/// <summary>
		/// The Point carries the range already formatted: X is the start row and Y the end row.
		/// </summary>
		private void StartBackGroundThread(Point p)
		{
			try
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(BackgroundThreadEntry), p);
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "StartBackroundThread", exc);
			} // catch
		}

		/// <summary>
		/// Runs on a thread-pool thread. It formats the rows before and after the range (X = start
		/// row, Y = end row) that the caller already formatted. Clearing _bBgThreadStarted is the
		/// signal ReflectChange waits for. If an exception is thrown before that line, the flag
		/// stays set.
		/// </summary>
		private void BackgroundThreadEntry(object state)
		{
			try
			{
				Point p = (Point)state;
				// Each call takes the control mutex itself. This thread therefore waits here until
				// the thread that started it releases the mutex (ReflectChange does so while it
				// waits for this thread).
				SetLineProperties(_txtBuffer.FirstLine.RowNumber, p.X, false);
				// Both ranges include their end rows, so rows X and Y are formatted a second time.
				SetLineProperties(p.Y, -1, false);
				_bBgThreadStarted = false;
			}
			catch(Exception exc)
			{
				ExceptionHelp.TraceHandledSystemExceptions(this, "BackgroundThreadEntry", exc);
			} // catch
		}
		/// <summary>
		/// Formats rows sr to er inclusive; an er below 0 means up to the buffer's last line.
		/// Before formatting, Replace is set for rows at or after _nPrettyPrintStartRow and cleared
		/// for earlier rows, which overrides what HideLines set. With bStartBgThread, the rest of
		/// the buffer is queued while the mutex is still held, so the pool thread cannot begin
		/// until the outermost holder releases it.
		/// </summary>
		private void SetLineProperties(int sr, int er, bool bStartBgThread)
		{
			bool release = false;
			try
			{
				release = SyncRequest();
				if(er < 0)
				{
					er = _txtBuffer.LastLine.RowNumber;
				}
				Line line = _txtBuffer.GetLine(sr);
				bool bHide = _iRpdTxtBxSettings.HideText;
				for(;line != null && line.RowNumber <= er; line = line.Successor)
				{
					line.Replace = (line.RowNumber >= _nPrettyPrintStartRow);
					line.DoFormatting();
				}
				if(bStartBgThread)
				{
					StartBackGroundThread(new Point(sr, er));
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "SetLineProperties", exc);
			}
			finally
			{
				SyncRelease(release);
			}
		}

		/// <summary>
		/// Blocks with no timeout until this thread owns the mutex. The owning thread can re-enter
		/// it, so nested locked calls work, but each successful wait needs its own ReleaseMutex.
		/// </summary>
		private bool SyncRequest()
		{
			return _syncMut.WaitOne();
		} // SyncRequest()

		/// <summary>
		/// Releases only when the matching SyncRequest succeeded.
		/// </summary>
		private void SyncRelease(bool release)
		{
			if(release)
			{
				_syncMut.ReleaseMutex();
			} // if
		} // SyncRelease()

		/// <summary>
		/// Calls ClearInvisibleLines first, then marks the rows covered by each match of the hide
		/// pattern. A match's first row is the number of newlines before it plus _nStartRow, and it
		/// covers as many rows as it contains newlines: in a\nb\nc\n with start row 10, a match of
		/// b\nc\n at index 2 covers rows 11 and 12. A match with no newline covers no row. Marked
		/// rows become invisible when HideText is set and visible otherwise, and their Replace flag
		/// is cleared.
		/// </summary>
		private void HideLines(string text)
		{
			try
			{
				_txtBuffer.ClearInvisibleLines();
				if(_rgxHide == null || _rgxHide.ToString() != _iRpdTxtBxSettings.HiddenTextPattern)
				{
					_rgxHide = new Regex(_iRpdTxtBxSettings.HiddenTextPattern, RegexOptions.Singleline | RegexOptions.Multiline);
				}

				Match mat = _rgxHide.Match(text);
				ArrayList lines = new ArrayList();
				int firstLine, totalLines, currentLine;
				while(mat.Success)
				{
					firstLine = GetNumberOfLines(text.Substring(0, mat.Index)) + _nStartRow;
					totalLines = GetNumberOfLines(mat.Value);
					for(currentLine = firstLine; currentLine < firstLine + totalLines; currentLine++)
					{
						lines.Add(currentLine);
					}
					mat = mat.NextMatch();
				}
				bool bVisible;
				bVisible = _iRpdTxtBxSettings.HideText;
				Line line;
				for(int i = 0; i < lines.Count; i++)
				{
					line = _txtBuffer.GetLine((int)lines[i]);
					if(line != null)
					{
						line.Visible = !bVisible;
						line.Replace = false;
					} // if
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "HideLines", exc);
			} // catch
		}
	
		/// <summary>
		/// Counts '\n' characters only, so a\nb gives 1 and a lone carriage return is not counted.
		/// </summary>
		private int GetNumberOfLines(string text)
		{
			int retValue = 0;
			try
			{
				int lineCount = 0;
				for(int i = 0; i < text.Length; i++)
				{
					if(text[i] == '\n')
					{
						lineCount++;
					}
				}
				retValue = lineCount;
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "GetNumberOfLines", exc);
			}
			return retValue;
		}

		/// <summary>
		/// Turns a button on only where it can act: zoom while another font size remains; down and
		/// page down while the last completed row is before the end of the source; up and page up
		/// while the top row is greater than the min row; right while the widest row plus margin
		/// extends past the width; left while the text start is left of the pane edge. The result
		/// is ANDed with the allowed pattern.
		/// </summary>
		private void SetWaterMarkFlag(int lastCompletedLineRow)
		{
			try
			{
				WaterMarksFlags flags = WaterMarksFlags.None;
				if(!MaxZoomIn())
				{
					flags = WaterMarksFlags.ZoomIn;
				}
				if(!MaxZoomOut())
				{
					flags |= WaterMarksFlags.ZoomOut;
				}
				if(lastCompletedLineRow < _nTextSourceSize)
				{
					flags |= WaterMarksFlags.ScrollDown | WaterMarksFlags.PageDown;
				}
				if(_nTopMostRow > _nMinScrollRow)
				{
					flags |= WaterMarksFlags.ScrollUp | WaterMarksFlags.PageUp;
				}
				if(_nWidestRow + _nLeftMostColumn > Width)
				{
					flags |= WaterMarksFlags.ScrollRight;
				}
				if(_nLeftMostColumn < _nDebugPaneWidth)
				{
					flags |= WaterMarksFlags.ScrollLeft;
				}
				_wtrMarkFlag = _wtrMrkFlagPattern & flags;
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "SetWaterMarkFlag", exc);
			}
		}

		/// <summary>
		/// Checks the buttons in a fixed order and acts on the first whose rectangle holds the
		/// point and whose flag is on; a click on a button that is not shown falls through to the
		/// text hit-test. After a zoom, the font index is saved to the user settings when the
		/// executing assembly has the name shown, and 5 is saved otherwise.
		/// </summary>
		private bool WaterMarkClicked(MouseEventArgs e)
		{
			try
			{
				if(_destRectPageDown.Contains(e.X, e.Y) && (_wtrMarkFlag & WaterMarksFlags.PageDown) > 0)
				{
					PageDown();
					return true;
				}
				if(_destRectPageUp.Contains(e.X, e.Y) && (_wtrMarkFlag & WaterMarksFlags.PageUp) > 0)
				{
					PageUp();
					return true;
				}
				if(_destRectScrollUp.Contains(e.X, e.Y) && (_wtrMarkFlag & WaterMarksFlags.ScrollUp) > 0)
				{
					ScrollUp(1);
					return true;
				}
				if(_destRectScrollDown.Contains(e.X, e.Y) && ((_wtrMarkFlag & WaterMarksFlags.ScrollDown) > 0))
				{
					ScrollDown(1);
					return true;
				}
				if(_destRectScrollLeft.Contains(e.X, e.Y) && ((_wtrMarkFlag & WaterMarksFlags.ScrollLeft) > 0))
				{
					ScrollLeft();
					return true;
				}
				if(_destRectScrollRight.Contains(e.X, e.Y) && ((_wtrMarkFlag & WaterMarksFlags.ScrollRight) > 0))
				{
					ScrollRight();
					return true;
				}
				if(_destRectZoomIn.Contains(e.X, e.Y) && ((_wtrMarkFlag & WaterMarksFlags.ZoomIn) > 0))
				{
					ZoomIn();
					string str = Assembly.GetExecutingAssembly().GetName().Name;
					if(str == "DRAVEVIO.Robotics.Tps.TpsViewRapid")
					{
						_fpUserSettings.RapidEditorFontIndex = _nFontIndex;
						return true;
					}
					else
					{
						_fpUserSettings.RapidEditorFontIndex = 5;
						return true;
					}
				}
				if(_destRectZoomOut.Contains(e.X, e.Y) && ((_wtrMarkFlag & WaterMarksFlags.ZoomOut) > 0))
				{
					ZoomOut();
					string str = Assembly.GetExecutingAssembly().GetName().Name;
					if(str == "DRAVEVIO.Robotics.Tps.TpsViewRapid")
					{
						_fpUserSettings.RapidEditorFontIndex = _nFontIndex;
						return true;
					}
					else
					{
						_fpUserSettings.RapidEditorFontIndex = 5;
						return true;
					}
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "WaterMarkClicked", exc);
			}
			return false;
		}

		/// <summary>
		/// Draws each enabled button from its settings image into the rectangle OnResize computed.
		/// </summary>
		private void DrawWaterMarks()
		{
			try
			{
				if((_wtrMarkFlag & WaterMarksFlags.ZoomIn) > 0)
				{
					DrawImage(_iRpdTxtBxSettings.ZoomInImage, _destRectZoomIn);
				}
				if((_wtrMarkFlag & WaterMarksFlags.ZoomOut) > 0)
				{
					DrawImage(_iRpdTxtBxSettings.ZoomOutImage, _destRectZoomOut);
				}
				if((_wtrMarkFlag & WaterMarksFlags.ScrollDown) > 0)
				{
					DrawImage(_iRpdTxtBxSettings.ScrollDownImage, _destRectScrollDown);
				}
				if((_wtrMarkFlag & WaterMarksFlags.ScrollUp) > 0)
				{
					DrawImage(_iRpdTxtBxSettings.ScrollUpImage, _destRectScrollUp);
				}
				if((_wtrMarkFlag & WaterMarksFlags.PageDown) > 0)
				{
					DrawImage(_iRpdTxtBxSettings.PageDownImage, _destRectPageDown);
				}
				if((_wtrMarkFlag & WaterMarksFlags.PageUp) > 0)
				{
					DrawImage(_iRpdTxtBxSettings.PageUpImage, _destRectPageUp);
				}
				if((_wtrMarkFlag & WaterMarksFlags.ScrollLeft) > 0)
				{
					DrawImage(_iRpdTxtBxSettings.ScrollLeftImage, _destRectScrollLeft);
				}
				if((_wtrMarkFlag & WaterMarksFlags.ScrollRight) > 0)
				{
					DrawImage(_iRpdTxtBxSettings.ScrollRightImage, _destRectScrollRight);
				}
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "DrawWaterMarks", exc);
			}
		}

		/// <summary>
		/// Scales the whole image into the rectangle using the magenta color key; a null image
		/// draws nothing.
		/// </summary>
		private void DrawImage(Image img, Rectangle destRectangle)
		{
			try
			{
				if(img != null)
				{
					_gxBmpOfScreen.DrawImage(img, destRectangle,
						0, 0, img.Width, img.Height,
						GraphicsUnit.Pixel,
						_imageAttribute);
				} // if
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "DrawImage", exc);
			} // catch
		}

		/// <summary>
		/// Built once per instance. The count comes from ZoomStep, but the sizes grow by _nFontStep
		/// (2): MinFontSize 8, MaxFontSize 20 and ZoomStep 2 give 7 fonts from 8 to 20, while
		/// ZoomStep 4 gives 4 fonts from 8 to 14.
		/// </summary>
		private void CreateFontArray()
		{
			try
			{
				if(_fonts == null)
				{
					int length = (_iRpdTxtBxSettings.MaxFontSize - _iRpdTxtBxSettings.MinFontSize) /
						_iRpdTxtBxSettings.ZoomStep + 1;
					_fonts = new Font[length];
					float size = _iRpdTxtBxSettings.MinFontSize;
					for(int i = 0; i < length; i++)
					{
						_fonts[i] = TpsFont.CreateFont("Courier New", size, FontStyle.Bold);
						size += _nFontStep;
					} // for
				} // if
			}
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "CreateFontArray", exc);
			} // catch
		} // CreateFontArray()

		/// <summary>
		/// Disposes each font and nulls the array, so a later call does nothing.
		/// </summary>
		private void DisposeFontArray()
		{
			try
			{
				if(_fonts != null)
				{
					for(int i = 0; i < _fonts.Length; i++)
					{
						_fonts[i].Dispose();
						_fonts[i] = null;
					}
					_fonts = null;
				} // if
			} // try
			catch(Exception exc)
			{
				ExceptionHelp.GenerateException(this, "DisposeFontArray", exc);
			} // catch
		} // DisposeFontArray

		/// <summary>
		/// Runs the feature check only while the static flag, which all instances share, is false,
		/// and sets the flag so later calls skip the check.
		/// </summary>
		private void HideArgument()
		{
			if(!s_bIsFirstTimeFeatureChecked) // determines if checking has occurred once yet
			{
				s_bIsFirstTimeFeatureChecked = true;
				HiddenRapidArguments.CheckHiddenArgumentFeature();
			}
		}

		#endregion
		#region Event handlers

		/// <summary>
		/// Raised by GoTo after the view moved, with the new top row and LeftMostColumn.
		/// </summary>
		public event TextNavigationEventHandler TextNavigation;
		/// <summary>
		/// Raised by text clicks and by SelectLine and SelectToken, with the row and the raw and
		/// formatted columns.
		/// </summary>
		public event TextPositionClickedHandler TextPositionClicked;
		/// <summary>
		/// Raised when rows the view needs are not in the buffer.
		/// </summary>
		public event TextRequestedHandler TextRequested;
			
		#endregion

		#region Fields 

		// for locking properties (accesses from different threads)
		private Mutex _syncMut; 
		// Double buffering: OnPaint draws into this internal bitmap and then
		// copies the bitmap to the screen.
		private Bitmap _bmpOfScreen;
		/// <summary>
		/// Drawing surface of _bmpOfScreen; OnResize replaces it together with the bitmap.
		/// </summary>
		private Graphics _gxBmpOfScreen;
		private SolidBrush _bgBrush, _foreBrush;
		private Pen _pen;
		/// <summary>
		/// Last client rectangle; GetVisibleTextProperties uses its height to decide how many lines
		/// fit.
		/// </summary>
		private Rectangle _clientRect;
		private TextBuffer _txtBuffer;
		private IRapidTextBoxSettings _iRpdTxtBxSettings;
		private RapidTextBoxAppearanceInfo _rpdAppInfo;
		/// <summary>
		/// First and last lines drawn in the last paint, the two ends of the VisibleSuccessor
		/// chain; null when nothing is visible and after SetText.
		/// </summary>
		private Line _lnFirstVsbl;
		private Line _lnLastVsbl;
		/// <summary>
		/// Lines selected by SelectTextRange, kept so ClearSelection can undo them.
		/// </summary>
		private ArrayList _selLines;
		private Regex _rgxHide;
		/// <summary>
		/// Minimum debug pane width in pixels.
		/// </summary>
		private const int _DEBUG_PANE_WIDTH = 27;
		private bool _bSuspendLayout;
		private int _nMinScrollRow = 1;
		private int _nPPRow = -1; // Program pointer
		private int _nMPRow = -1; // Motion pointer
		private int _nPrettyPrintStartRow;
		private int _nStartRow;
		/// <summary>
		/// First row shown on screen.
		/// </summary>
		private int _nTopMostRow;
		/// <summary>
		/// Pixel x where text drawing starts; it includes the pane width and shifts with horizontal
		/// scrolling.
		/// </summary>
		private int _nLeftMostColumn;
		private int _nTextSourceSize;
		private int _nMaxScrollRow;
		/// <summary>
		/// Widest visible line in pixels, plus two character widths once painted.
		/// </summary>
		private int _nWidestRow;
		private Font [] _fonts; // Stores font of various sizes
		/// <summary>
		/// Index into _fonts of the current zoom level.
		/// </summary>
		private int _nFontIndex;
		private Font _lnNoFont;
		private FPUserSysSettings _fpUserSettings;
		private ImageAttributes _imageAttribute;
		/// <summary>
		/// Size step between neighboring fonts in _fonts.
		/// </summary>
		private int _nFontStep = 2;
		private Rectangle _destRectScrollUp;
		private Rectangle _destRectScrollDown;
		private Rectangle _destRectPageUp;
		private Rectangle _destRectPageDown;
		private Rectangle _destRectScrollLeft;
		private Rectangle _destRectScrollRight;
		private Rectangle _destRectZoomIn;
		private Rectangle _destRectZoomOut;
		/// <summary>
		/// Horizontal scroll step in characters.
		/// </summary>
		private int _nHorScrollStep = 5;
		/// <summary>
		/// Buttons currently drawn and clickable, recomputed in OnPaint when text is shown;
		/// _wtrMrkFlagPattern below is the mask set through WaterMarkFlag.
		/// </summary>
		private WaterMarksFlags _wtrMarkFlag = WaterMarksFlags.All;
		private WaterMarksFlags _wtrMrkFlagPattern = WaterMarksFlags.All;
		private static bool s_bIsFirstTimeFeatureChecked;
		/// <summary>
		/// Current pane width, at least _DEBUG_PANE_WIDTH.
		/// </summary>
		private int _nDebugPaneWidth = _DEBUG_PANE_WIDTH;
		private bool _bDebugPaneVisible = true;
		/// <summary>
		/// Set by ReflectChange and cleared by the pool thread when its formatting ends.
		/// </summary>
		private bool _bBgThreadStarted;
		/// <summary>
		/// One bit per overlay button; All sets all eight.
		/// </summary>
		[Flags] public enum WaterMarksFlags
		{
			None = 0x00,
			ZoomIn = 0x01,
			ZoomOut = 0x02, 
			ScrollDown = 0x04,
			ScrollUp = 0x08,
			ScrollLeft = 0x10,
			ScrollRight = 0x20,
			PageDown = 0x40,
			PageUp = 0x80,
			All = 0xFF
		}
		#endregion
	}
}
