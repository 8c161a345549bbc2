// Stand-in for the pendant's DRAVEVIO.Robotics.Dcl.FileSystem: the controller's file system is
// the folder that CONTROLLER_DIR names, (HOME$) its HOME folder, (INTERNAL$) its INTERNAL folder.
using System;
using System.IO;

namespace DRAVEVIO.Robotics.Dcl
{
    public class FileSystem : IDisposable
    {
        public bool FileExists(string controllerPath)
        {
            return File.Exists(ControllerFolder.Resolve(controllerPath));
        }

        /// <summary>Copies a controller file to a local path, making its folder when missing.</summary>
        public void GetFileUsingPath(string controllerPath, string localPath)
        {
            string folder = Path.GetDirectoryName(localPath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.Copy(ControllerFolder.Resolve(controllerPath), localPath, true);
        }

        public void Dispose()
        {
        }
    }
}
