/*
 * Tests for Host.exe: each copies the host, the plug-in DLL and the template into a fresh
 * temporary folder, runs the host there and compares its output. Between runs a test edits the
 * template, its timestamp or the folder, then checks when the proxy DLL exists, is reused or is
 * rebuilt. Tests that expect failure call the overload with exitCode; the other overload asserts
 * success.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class HostTests
    {
        const string Values = " CH_DE_Fahrbahn_V2020 73f800fe7c654f7a99c909f6eff9653e 13.0.613.0";
        const string ProxyDll = "73f800fe7c654f7a99c909f6eff9653e_Proxy.dll";
        /// <summary>
        /// Expected output: one line per method, in the order Host.cs invokes them, each followed
        /// by Values and a newline.
        /// </summary>
        const string Output = "GetLogicalNames" + Values + "\nGetInputParameters" + Values + "\nGetOutputParameters" + Values + "\nDraw" + Values + "\n";

        // A new folder holding Host.exe, the plug-in's DLL and the template, as the host's folder would.
        static string NewFolder()
        {
            // A new Guid name for each test keeps a proxy built by one test from being found by
            // another.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            foreach (string file in new string[] { "Host.exe", "CH_DE_Fahrbahn_V2020.dll", "ProxyDllTemplate.tpl" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
            return folder;
        }

        // Runs Host.exe under mono as a new process; returns its standard output, or its error output when it fails.
        static string Run(string folder, out int exitCode)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "Host.exe");
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                // On failure the error output is returned, so a test can look for the exception
                // text in it.
                return exitCode == 0 ? output : error;
            }
        }

        static string Run(string folder)
        {
            int exitCode;
            string output = Run(folder, out exitCode);
            // Asserting a zero exit code here means a failing run stops the test at once.
            Assert.Equal(0, exitCode);
            return output;
        }

        [Fact]
        public void HostCallsTheFourMethodsThroughTheCompiledProxy()
        {
            string folder = NewFolder();
            Assert.Equal(Output, Run(folder));
            Assert.True(File.Exists(Path.Combine(folder, ProxyDll)));
            // Without the template the DLL already built is still loaded.
            File.Delete(Path.Combine(folder, "ProxyDllTemplate.tpl"));
            Assert.Equal(Output, Run(folder));
        }

        [Fact]
        public void ProxyIsRebuiltOnlyWhenTheTemplateIsNewer()
        {
            string folder = NewFolder();
            Run(folder);
            string template = Path.Combine(folder, "ProxyDllTemplate.tpl");
            DateTime built = File.GetLastWriteTime(Path.Combine(folder, ProxyDll));
            File.WriteAllText(template, File.ReadAllText(template).Replace("%Version_Proxy%", "%Version_Proxy% changed"));
            // The template is changed but dated before the proxy, so the next run must still give
            // the unchanged output.
            File.SetLastWriteTime(template, built.AddMinutes(-1));
            Assert.Equal(Output, Run(folder));
            File.SetLastWriteTime(template, built.AddMinutes(1));
            // Now dated after the proxy, the template must be used again, so every line ends in "
            // changed".
            Assert.Equal(Output.Replace("\n", " changed\n"), Run(folder));
        }

        [Fact]
        public void FailedCompileLeavesNoProxyAndTheNextRunRebuildsIt()
        {
            string folder = NewFolder();
            Run(folder);
            string template = Path.Combine(folder, "ProxyDllTemplate.tpl");
            string good = File.ReadAllText(template);
            File.WriteAllText(template, good + "not C#");
            // Invalid C# with a future date forces a rebuild that cannot compile.
            File.SetLastWriteTime(template, DateTime.Now.AddMinutes(1));
            int exitCode;
            Assert.Contains("System.ApplicationException: Failed to compile assembly from source!", Run(folder, out exitCode));
            Assert.NotEqual(0, exitCode);
            Assert.False(File.Exists(Path.Combine(folder, ProxyDll)));
            // Rewriting the good text also refreshes its date, and with no proxy left the next run
            // builds it again.
            File.WriteAllText(template, good);
            Assert.Equal(Output, Run(folder));
        }
    }
}
