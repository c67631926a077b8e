namespace VALMETRA.ArianaService
{
    public class ArianaInfo
    {
        /// <summary>
        /// Reads the version of the assembly holding this class.
        /// </summary>
        public static System.Version Version
        {
            get
            {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                return assembly.GetName().Version;
            }
        }

        public static string Path
        {
            get
            {
                var modules = System.Diagnostics.Process.GetCurrentProcess().Modules;
                // Module 0 is the process's main executable, so this is the folder of the running
                // program rather than of this assembly. Forward slashes are normalised so the last
                // separator always marks the folder.
                var path = modules[0].FileName.Replace('/', System.IO.Path.DirectorySeparatorChar);
                return path.Substring(0, path.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
            }
        }

        public static string ConfigPath
        {
            get { return System.IO.Path.Combine(Path, "Arianaservice.cfg"); }
        }

        public static string LogPath
        {
            get { return System.IO.Path.Combine(Path, "Log"); }
        }
    }
}
