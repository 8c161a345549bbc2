// Stand-in for the pendant's DRAVEVIO.Robotics.Controllers, the connection to the robot
// controller: tasks are the folders under CONTROLLER_DIR/RAPID, modules the RAPID files in a
// task's folder, routines their PROC, FUNC and TRAP declarations.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Controllers
{
    public class Controller : IDisposable
    {
        private readonly Rapid _rapid = new Rapid();

        public Rapid Rapid
        {
            get { return _rapid; }
        }

        public void Dispose()
        {
        }
    }
}

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    public class Rapid
    {
        public Task[] GetTasks()
        {
            string[] folders = Directory.GetDirectories(ControllerFolder.RapidFolder);
            Array.Sort(folders, StringComparer.Ordinal);
            return Array.ConvertAll(folders, f => new Task(f));
        }
    }

    public class Task
    {
        private readonly string _folder;

        internal Task(string folder)
        {
            _folder = folder;
        }

        public string Name
        {
            get { return Path.GetFileName(_folder); }
        }

        public Module[] GetModules()
        {
            string[] files = ControllerFolder.RapidFiles(_folder, SearchOption.TopDirectoryOnly);
            Array.Sort(files, StringComparer.Ordinal);
            return Array.ConvertAll(files, f => new Module(f));
        }
    }

    public class Module
    {
        private static readonly Regex s_routine = new Regex(@"^\s*(?:LOCAL\s+)?(?:PROC|TRAP|FUNC\s+\w+)\s+(\w+)", RegexOptions.IgnoreCase);
        private readonly string _file;

        internal Module(string file)
        {
            _file = file;
        }

        public string Name
        {
            get { return ControllerFolder.ModuleName(_file); }
        }

        public Routine[] GetRoutines()
        {
            List<Routine> routines = new List<Routine>();
            string[] rows = File.ReadAllLines(_file);
            for (int i = 0; i < rows.Length; i++)
            {
                Match m = s_routine.Match(rows[i]);
                if (m.Success)
                {
                    routines.Add(new Routine(m.Groups[1].Value, new TextRange(i + 1, i + 1)));
                }
            }
            return routines.ToArray();
        }

        /// <summary>The rows of the range, counted from 1, joined with newlines.</summary>
        public string GetText(TextRange range)
        {
            string[] rows = File.ReadAllLines(_file);
            int begin = range.Begin.Row - 1;
            return string.Join("\n", rows, begin, range.End.Row - begin);
        }
    }

    public class Routine
    {
        private readonly string _name;
        private readonly TextRange _range;

        internal Routine(string name, TextRange range)
        {
            _name = name;
            _range = range;
        }

        public string Name
        {
            get { return _name; }
        }

        public TextRange TextRange
        {
            get { return _range; }
        }
    }

    public struct TextPosition
    {
        public int Row;
    }

    public struct TextRange
    {
        public TextPosition Begin;
        public TextPosition End;

        public TextRange(int beginRow, int endRow)
        {
            Begin.Row = beginRow;
            End.Row = endRow;
        }
    }
}
