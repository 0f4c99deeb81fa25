/*
 * Takes positional arguments: a process name, then a file name, a source folder and a target
 * folder, then a program path. Each step runs only when there are enough arguments. One argument
 * only waits for or kills the named processes, four add the copy, and five add the restart. The
 * index i moves through the arguments and is shared by all three steps.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Copier
{
    class Program
    {
        static void Main(string[] args)
        {
            int i = 0;
            String fileName;
            String sourceDir;
            String destDir;

            if (args.Length > 0)
            {
                // Index 0 is the process name handed to GetProcessesByName, which matches names
                // without path or extension.
                //kolla ifall ej dött
                foreach (Process item in Process.GetProcessesByName(args[i]))
                    if (!item.WaitForExit(10000))
                    {
                        item.Kill();
                        item.WaitForExit();
                    }
            }

            // With four arguments, indexes 1 to 3 give the file, the source folder and the target
            // folder, and i ends at 4.
            if (args.Length >= 4)
            {
                i++;
                fileName = args[i];
                i++;
                sourceDir = args[i];
                i++;
                destDir = args[i];
                i++;

                string sourceFile = System.IO.Path.Combine(sourceDir, fileName);
                string destFile = System.IO.Path.Combine(destDir, fileName);

                if (Directory.Exists(sourceDir))
                {
                    if (!Directory.Exists(destDir))
                    {
                        Directory.CreateDirectory(destDir);
                    }

                    // Overwrite is true, so an existing target file is replaced; a missing source
                    // folder skips the copy without an error.
                    System.IO.File.Copy(sourceFile, destFile, true);
                }
            }

            if (args.Length >= 5)
            {
                // i is 4 here, because five arguments also ran the block above, so index 4 is the
                // program started with the upgrade flag.
                Process.Start(args[i], "/startupgrade");
            }
        }
    }
}
