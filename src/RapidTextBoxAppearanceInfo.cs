/*
 * Holds a text box font and derives from GDI+ measurements the width per character, the line
 * height and the edge offset used for token layout.
 */
using System;
using System.Drawing;
using DRAVEVIO.Robotics.Dcl;
namespace DRAVEVIO.Robotics.Tps.Controls
{
	internal class RapidTextBoxAppearanceInfo:IRapidTextBoxAppearanceInfo
	{
		private TokenSizeInfo _tknSize;
		private Font          _font;
		public RapidTextBoxAppearanceInfo()
		{
		}

		public TokenSizeInfo TokenSizeInfo
		{
			get
			{
				return _tknSize;
			}
		}
		public Font Font
		{
			get
			{
				return _font;
			}
			set
			{
				_font = value;

			}
		}
		public void UpdateTokenSizeInfo(Graphics g)
		{
			try
			{
				SizeF  sz1   = g.MeasureString("A",_font);
				SizeF  sz2   = g.MeasureString("AA",_font);
				SizeF  sz3   = g.MeasureString("AAA",_font);

				// The width per character is the step from "AA" to "AAA". The offset is how much
				// one "A" measures beyond that step. For example, widths 10, 17 and 24 give a step
				// of 7 and an offset of 3.
				float fDiff  =  sz3.Width - sz2.Width;
				int   height = (int)sz1.Height;
				int   offset =  (int)(sz1.Width - fDiff);

				_tknSize     = new TokenSizeInfo(fDiff,height,offset);
			}
			catch(Exception ex)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException( this, "UpdateTokenSizeInfo", ex );
			}
		}
	}
}
