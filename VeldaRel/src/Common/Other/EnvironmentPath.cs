/*
 * Finds the folder that holds the executing assembly and caches it as a forward-slash path ending
 * in "/".
 */
using System.Reflection;

namespace VeldaRel.Common.Other
{
    public class EnvironmentPath
    {
        private static string _folderPath;
        public static string AssemblyPath
        {
            get
            {
                // The path is built on first read and reused after that.
                if (string.IsNullOrWhiteSpace(_folderPath))
                {
                    _folderPath = GetAssemblyPath();
                }
                return _folderPath;
            }
        }

        private static string GetAssemblyPath()
        {
            string assemblyPath = Assembly.GetExecutingAssembly().CodeBase;
            assemblyPath = assemblyPath.Substring(8, assemblyPath.Length - 8); // 8是file:///这正好8个字符  
            string[] temp = assemblyPath.Split('/');
            var folderPath = "";
            for (int i = 0; i < temp.Length - 1; i++)
            {
                folderPath = folderPath + temp[i] + "/";
            }
            return folderPath;
        }
    }
}
