using System;
using LoggerLibrary;
using UpdaterLibrary;

namespace Examples
{
    /// <summary>
    /// install &lt;command&gt; &lt;arguments&gt; &lt;workdir&gt;: runs the command as an installer (%WORKING_DIR% in
    /// the arguments becomes workdir) and prints its output, error and exit code.
    /// </summary>
    public static class InstallExample
    {
        public static int Run(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: install <command> <arguments> <workdir>");
                return 2;
            }
            Updater.RunInstaller(args[0], args[1], args[2], false, out string error, out string output, out int exitCode, new Logger("InstallExample"));
            Console.WriteLine("output: " + output);
            Console.WriteLine("error: " + error);
            Console.WriteLine("exit code: " + exitCode);
            return 0;
        }
    }
}
