/*
 * Tests the installer example end to end by running Example.Main on a worker thread with a fresh
 * target folder and answering each message box it opens from the test thread. The constructor
 * saves the default value of the ceappmgr.exe app path key and removes the key. Dispose removes
 * the key again, restores any saved value and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CustomAction;
using Microsoft.Win32;
using Xunit;

public class InstallerTests : IDisposable
{
    const string APP_PATH_KEY = @"Software\microsoft\windows\currentversion\app paths\ceappmgr.exe";
    /// <summary>
    /// The folder name holds a space, so the first test can check that the ini path reaches the
    /// manager as one argument.
    /// </summary>
    private readonly string target = Path.Combine(Path.GetTempPath(), "i Clickr " + Guid.NewGuid().ToString("N").Substring(0, 6));
    private readonly object registered;

    public InstallerTests()
    {
        Directory.CreateDirectory(target);
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(APP_PATH_KEY))
            registered = key == null ? null : key.GetValue(null);
        // Passing false means no error is raised when the key is absent.
        Registry.LocalMachine.DeleteSubKeyTree(APP_PATH_KEY, false);
    }

    public void Dispose()
    {
        Registry.LocalMachine.DeleteSubKeyTree(APP_PATH_KEY, false);
        if (registered != null)
            Register(registered);
        Directory.Delete(target, true);
    }

    private static void Register(object path)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(APP_PATH_KEY))
            key.SetValue(null, path);
    }

    // Runs the example as the installer would and answers its message boxes in turn;
    // returns the texts that they showed.
    private List<string> Commit(params DialogResult[] answers)
    {
        // An exception on the installer thread would not fail the test by itself, so it is kept
        // here and asserted null after the join.
        Exception error = null;
        Thread installer = new Thread(() =>
        {
            try { Example.Main(new[] { "/targ=" + target }); }
            catch (Exception e) { error = e; }
        });
        installer.Start();
        List<string> shown = new List<string>();
        Form last = null;
        foreach (DialogResult answer in answers)
        {
            Form box = null;
            // A box that has just been answered may still be listed in OpenForms, so last is
            // skipped and the next box is awaited.
            Ui.Pump(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != last && f.GetType().Name == "MessageBoxForm")) != null);
            shown.Add(Ui.Field<string>(box, "msgbox_text"));
            // The box belongs to the installer thread, so its DialogResult is set through Invoke
            // on that thread.
            box.Invoke((Action)(() => box.DialogResult = answer));
            last = box;
        }
        Assert.True(installer.Join(10000));
        Assert.Null(error);
        return shown;
    }

    [Fact]
    public void YesRunsTheApplicationManagerWithTheQuotedIni()
    {
        string manager = Path.Combine(target, "ceappmgr.sh");
        // The script writes its argument count and first argument, for example "1|" then the ini
        // path, to args.txt.
        File.WriteAllText(manager, "#!/bin/sh\necho \"$#|$1\" > \"" + target + "/args.txt\"\n");
        Process.Start("chmod", "+x \"" + manager + "\"").WaitForExit();
        Register(manager);
        Assert.StartsWith("Make sure your mobile device is cradled", Commit(DialogResult.Yes).Single());
        Assert.Equal("1|" + target + "\\i-Clickr.ini", File.ReadAllText(Path.Combine(target, "args.txt")).Trim());
    }

    [Theory]
    [InlineData(DialogResult.No, "The installer will not install i-Clickr on your mobile device.")]
    [InlineData(DialogResult.Yes, "This machine does not have ActiveSync installed.  The installer will skip the device installation.")]
    public void WithoutTheManagerOnlyAMessageIsShown(DialogResult answer, string message)
    {
        // Index 1 is the text of the second box, the one answered with OK.
        Assert.Equal(message, Commit(answer, DialogResult.OK)[1]);
    }
}
