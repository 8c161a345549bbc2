using System;
using System.Collections;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Records a start tick per id and drops it on Stop; nothing is reported, so it has no effect
    /// on the editor.
    /// </summary>
    public class TimeMeasurer
    {
        private static Hashtable _table;

        static TimeMeasurer()
        {
            _table = new Hashtable();
        }

        public static void Start(string id)
        {
            try
            {
                // Hashtable.Add throws on a duplicate id, and the empty catch ignores it, so a
                // second Start for the same id keeps the first tick.
                _table.Add(id, Environment.TickCount);
            }
            catch { }
        }
        public static void Stop(string id)
        {
            try
            {
                // An id that was never started is not in the table, and Remove then does nothing.
                _table.Remove(id);
            }
            catch { }
        }
      
    }
    
}
