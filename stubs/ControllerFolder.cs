// Part of the stand-ins for the robot controller: its storage is the folder that the
// environment variable CONTROLLER_DIR names.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics
{
    internal static class ControllerFolder
    {
        private static readonly Regex s_device = new Regex(@"^\((\w+)\$\)");
        private static readonly Regex s_module = new Regex(@"^\s*MODULE\s+(\w+)", RegexOptions.Multiline | RegexOptions.IgnoreCase);

        public static string Root
        {
            get { return Environment.GetEnvironmentVariable("CONTROLLER_DIR") ?? string.Empty; }
        }

        /// <summary>A controller path such as (HOME$)/a.xml is the file HOME/a.xml under the root.</summary>
        public static string Resolve(string controllerPath)
        {
            return Path.Combine(Root, s_device.Replace(controllerPath, "$1"));
        }

        public static string RapidFolder
        {
            get { return Path.Combine(Root, "RAPID"); }
        }

        /// <summary>The RAPID files (modules) in a folder.</summary>
        public static string[] RapidFiles(string folder, SearchOption option)
        {
            return Array.FindAll(Directory.GetFiles(folder, "*", option), f => Regex.IsMatch(f, @"\.(mod|modx|sys|sysx)$", RegexOptions.IgnoreCase));
        }

        /// <summary>The name that the MODULE declaration gives, else the file's name.</summary>
        public static string ModuleName(string file)
        {
            Match m = s_module.Match(File.ReadAllText(file));
            return m.Success ? m.Groups[1].Value : Path.GetFileNameWithoutExtension(file);
        }
    }
}
