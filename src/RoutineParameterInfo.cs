/*
 * Queries the robot controller's program for routine declaration lines, task names and the task
 * and module that hold each routine. Each query opens its own Controller and disposes it in
 * finally. Task names and routine locations are cached in static fields that all instances share,
 * so after the first successful query of each kind the cached data is used without asking the
 * controller.
 */
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    class RoutineParameterInfo
    {

        /// <summary>
        /// Gets the declaration row of a routine from the Rapid Program
        /// </summary>
        /// <param name="routineName">Routine name to query</param>
        /// <returns>Text of the first row of the routine, containing its name and parameters</returns>
        public string GetRoutineParameterInfo(string routineName)
        {
            DRAVEVIO.Robotics.Controllers.Controller c = null;
            try
            {
                c = new DRAVEVIO.Robotics.Controllers.Controller();
                DRAVEVIO.Robotics.Controllers.RapidDomain.Task[] tasks = c.Rapid.GetTasks();
                // Searches every task, module and routine in turn; the first routine with a
                // matching name wins, even if another task also has one.
                foreach (DRAVEVIO.Robotics.Controllers.RapidDomain.Task task in tasks)
                {
                    Module[] mods = task.GetModules();
                    foreach (Module mod in mods)
                    {
                        DRAVEVIO.Robotics.Controllers.RapidDomain.Routine[] routines = mod.GetRoutines();
                        foreach (DRAVEVIO.Robotics.Controllers.RapidDomain.Routine routine in routines)
                        {
                            if (routine.Name == routineName)
                            {
                                // Asks for the text from the routine's first row to that same row,
                                // which gives only its declaration line.
                                return mod.GetText(new TextRange(routine.TextRange.Begin.Row, routine.TextRange.Begin.Row));
                            }
                        }
                    }
                }
            }
			catch( System.Exception ex )
			{
                Robotics.Dcl.ExceptionHelp.HandleException((string)null, "GetInstructionInfoFromRapidProgram", ex);
			}
            finally
            {
                // Every way out, the early return and errors included, releases the controller.
                if (c != null)
                {
                    c.Dispose();
                }
            }

            // Reached when no routine matches or the query fails; callers test for string.Empty.
            return string.Empty; 
        }
        /// <summary>
        /// Gets all the tasks in the current Rapid data
        /// </summary>
        /// <returns></returns>
        public List<string> GetTasks()
        {
            // Later calls return this same list object without asking the controller.
            if (_listTasks != null)
            {
                return _listTasks;
            }
            else
            {
                // The list is assigned before querying; a failed query drops it below, so the
                // next call asks again.
                _listTasks = new List<string>();
            }

            Controller c = null;
            try
            {
                c = new Controller();
                DRAVEVIO.Robotics.Controllers.RapidDomain.Task[] tasks = c.Rapid.GetTasks();
                for (int i = 0; i < tasks.Length; i++)
                {
                    _listTasks.Add(tasks[i].Name);
                }                
            }
            catch (System.Exception ex)
            {
               Robotics.Dcl.ExceptionHelp.HandleException((string)null, "GetInstructionInfoFromRapidProgram", ex);
               // Whatever names were collected before the failure are still returned to this
               // caller.
               List<string> found = _listTasks;
               _listTasks = null;
               return found;
            }
            finally
            {
                if (c != null)
                {
                    c.Dispose();
                }
            }

            return _listTasks;
        }
        public string GetUrlInfo(string routineName)
        {
            Controller c = null;
            try
            {
                // Once the dictionary exists, its content is final; a failed query drops it below,
                // so the next call asks again.
                if (_dictInstructionDetails != null)
                {
                    // After one full scan, an unknown name returns string.Empty without another
                    // controller query.
                    if (_dictInstructionDetails .ContainsKey(routineName))
                    {                        
                        return _dictInstructionDetails[routineName];
                    }
                    return string.Empty ;
                }
                if (_dictInstructionDetails == null)
                {
                    _dictInstructionDetails = new Dictionary<string, string>();
                }
                c = new Controller();
                DRAVEVIO.Robotics.Controllers.RapidDomain.Task[] tasks = c.Rapid.GetTasks();
                foreach (DRAVEVIO.Robotics.Controllers.RapidDomain.Task task in tasks)
                {
                    Module[] mods = task.GetModules();
                    foreach (Module mod in mods)
                    {
                        DRAVEVIO.Robotics.Controllers.RapidDomain.Routine[] routines = mod.GetRoutines();
                        foreach (DRAVEVIO.Robotics.Controllers.RapidDomain.Routine routine in routines)
                        {
                            // The value has the form "task/module/". For example, task T1 and
                            // module M1 give "T1/M1/", which UpdateInstructionInfo puts between
                            // "RAPID/" and the routine name.
                            string KeyInfo  = task.Name + "/" + mod.Name + "/" ;
                            // When two modules define the same routine name, the first one scanned
                            // keeps the entry.
                            if (  !_dictInstructionDetails.ContainsKey(routine.Name ))
                            {
                                _dictInstructionDetails.Add(routine.Name , KeyInfo ); 
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Robotics.Dcl.ExceptionHelp.HandleException((string)null, "GetUrlInfo", ex);
                _dictInstructionDetails = null;
            }
            finally
            {
                if (c != null)
                {
                    c.Dispose();
                }
            }
            // After a failed scan the dictionary is null, so string.Empty is returned.
            if ( (_dictInstructionDetails !=null)  && _dictInstructionDetails.ContainsKey(routineName))
            {
                return _dictInstructionDetails[routineName];
            }
            return string.Empty;
        }
        /// <summary>
        /// Maps a routine name to its "task/module/" location; shared by all instances.
        /// </summary>
        static Dictionary < string, string > _dictInstructionDetails;
        /// <summary>
        /// Task names cached by GetTasks.
        /// </summary>
        static List<string> _listTasks;
    }
}
