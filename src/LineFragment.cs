/*
 * Holds the typed pieces a line is split into for drawing, each a text with a LineFragmentType.
 * The list locks Add and Clear on one sync object, but its other members, indexing and enumeration
 * included, take no lock. Because Add and Clear hide rather than override the base methods, calls
 * made through a List<LineFragment> reference skip the lock.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// A value type: a fragment read from the list is a copy, so setting Text or Type on it leaves
	/// the stored entry unchanged.
	/// </summary>
	internal struct LineFragment
	{
		private string _text;
		private LineFragmentType _type;

		public LineFragment(string text, LineFragmentType type)
		{
			_text = text;
			_type = type;
		}
		
		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
			}
		}
		
		public LineFragmentType Type
		{
			get
			{
				return _type;
			}
			set 
			{
                _type = value;
			}
		}
	}
    /// <summary>
    /// Represents a collection of LineFragment objects that can
    /// be individually accessed by index. It gives support for multi-threaded
    /// </summary>
    internal class LineFragmentList : List<LineFragment>
    {
        private object _syncRootObj = null;
        
        public object SyncRoot
        {
            get
            {
                // Taken from the base collection's ICollection.SyncRoot on first use; if that
                // throws, a private object is used instead and the failure is traced.
                if (_syncRootObj == null)
                {
                    try
                    {
                        _syncRootObj = ((System.Collections.ICollection)this).SyncRoot;
                    }
                    catch (Exception exc)
                    {
                        _syncRootObj = new object();
                        ExceptionHelp.TraceHandledSystemExceptions(this, "SyncRoot", exc, new string[] { " Failed to get SyncRoot object. Own object created! " });
                    }

                }
                return _syncRootObj;
            }
        }

        public new void Add(LineFragment item)
        {
            try
            {
                lock(SyncRoot)
                {
                    base.Add(item);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.ReThrowException(this,"Add",exc);
            }
        }

        public new void Clear()
        {
            try
            {
                lock (SyncRoot)
                {
                    base.Clear();
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.ReThrowException(this, "Clear", exc);
            }
        }
    }

}
