// Does the Windows Installer's part for Installer1 and no more: sets its context from the
// command line (/targ=FOLDER), then calls Install and Commit with one saved-state dictionary.
using System.Collections;
using System.Configuration.Install;

namespace CustomAction
{
    public static class Example
    {
        public static void Main(string[] args)
        {
            Installer1 installer = new Installer1();
            // Mono's InstallContext(string, string[]) keeps each argument whole, so /key=value
            // pairs are split here.
            installer.Context = new InstallContext();
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                installer.Context.Parameters[arg.Substring(1, eq - 1)] = arg.Substring(eq + 1);
            }
            IDictionary savedState = new Hashtable();
            installer.Install(savedState);
            installer.Commit(savedState);
        }
    }
}
