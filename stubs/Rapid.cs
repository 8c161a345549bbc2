// Stand-in for the pendant's DRAVEVIO.Robotics.Dcl.Rapid symbol search on the robot controller:
// it reads the RAPID files under CONTROLLER_DIR/RAPID.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public enum SymbolType
    {
        None,
        Instruction
    }

    public struct SearchPropertiesLimited
    {
        public SymbolType Types;

        public static void ResetSearchProperties(out SearchPropertiesLimited properties)
        {
            properties = new SearchPropertiesLimited();
        }
    }

    public class RobSymbolDynamic
    {
        public string Name;
        /// <summary>1 for a required parameter, 0 for an optional one.</summary>
        public int Prop2;
    }

    public class InstructionParameter
    {
        public string Name;
        public bool Required;
        public string DataType;
    }

    public class InstructionInfo
    {
        public string Name;
        public InstructionParameter[] Parameters;
    }

    public class Rapid : IDisposable
    {
        /// <summary>
        /// Finds the instruction (PROC) that the URL names: RAPID/name in every RAPID file,
        /// RAPID/task/name in the task's modules, RAPID/task/#SYS/name in that folder's files,
        /// RAPID/task/module/name in that module. Returns its parameters last first; throws when
        /// the URL names no routine.
        /// </summary>
        public RobSymbolDynamic[] SearchSymbolsAndGetProperties(SearchPropertiesLimited properties, string scope, string pattern, string url)
        {
            string[] parts = url.Split('/');
            string name = parts[parts.Length - 1];
            string folder = Path.Combine(ControllerFolder.RapidFolder, string.Join("/", parts, 1, parts.Length - 2));
            string[] files;
            if (parts.Length == 2)
            {
                files = ControllerFolder.RapidFiles(folder, SearchOption.AllDirectories);
            }
            else if (Directory.Exists(folder))
            {
                files = ControllerFolder.RapidFiles(folder, SearchOption.TopDirectoryOnly);
            }
            else
            {
                files = Array.FindAll(ControllerFolder.RapidFiles(Path.GetDirectoryName(folder), SearchOption.TopDirectoryOnly),
                    f => ControllerFolder.ModuleName(f) == parts[parts.Length - 2]);
            }
            Regex declaration = new Regex(@"\bPROC\s+" + Regex.Escape(name) + @"\s*\(([^)]*)\)", RegexOptions.IgnoreCase);
            for (int i = 0; i < files.Length && properties.Types == SymbolType.Instruction; i++)
            {
                Match m = declaration.Match(File.ReadAllText(files[i]));
                if (m.Success)
                {
                    return Parameters(m.Groups[1].Value);
                }
            }
            throw new ArgumentException("No instruction found at " + url);
        }

        /// <summary>
        /// "robtarget ToPoint, \switch Conc | \num T, PERS tooldata Tool{*}" gives Tool, T, Conc,
        /// ToPoint; those written with a backslash are optional.
        /// </summary>
        private static RobSymbolDynamic[] Parameters(string list)
        {
            List<RobSymbolDynamic> symbols = new List<RobSymbolDynamic>();
            foreach (string parameter in list.Split(',', '|'))
            {
                string text = Regex.Replace(parameter, @"\{[^}]*\}", string.Empty).Trim();
                if (text.Length == 0)
                {
                    continue;
                }
                string[] words = text.TrimStart('\\').Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                RobSymbolDynamic symbol = new RobSymbolDynamic();
                symbol.Name = words[words.Length - 1];
                symbol.Prop2 = text.StartsWith("\\") ? 0 : 1;
                symbols.Insert(0, symbol);
            }
            return symbols.ToArray();
        }

        public void Dispose()
        {
        }
    }
}
