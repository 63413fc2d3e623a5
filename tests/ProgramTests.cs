/*
 * Runs UpdateVersion.exe under mono, end to end, against a temp folder tree and a pyftpdlib FTP
 * server on port 2121 started for each test. The constructor builds version 1.0 with a.txt and an
 * Update.Zip holding sub/b.txt, plus a shell script App.exe in the local folder. Every script made
 * by Script appends its own name and arguments to one log file, so tests assert on that log.
 * Dispose stops the server and deletes the tree and the Win32_Product.txt file that the WMI stub
 * reads.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Xunit;

namespace UpdateVersion.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// These fields are static, so all tests share one root; each constructor rebuilds it and
        /// each Dispose deletes it.
        /// </summary>
        static string bin = AppDomain.CurrentDomain.BaseDirectory + "/", root = Path.GetTempPath() + Guid.NewGuid();
        static string source = root + "/ftp/1.0", local = root + "/local", log = root + "/log";
        Process ftp;

        public ProgramTests()
        {
            Directory.CreateDirectory(source);
            Directory.CreateDirectory(local);
            File.WriteAllText(source + "/a.txt", "a");
            Directory.CreateDirectory(root + "/zip/sub");
            File.WriteAllText(root + "/zip/sub/b.txt", "b");
            ZipFile.CreateFromDirectory(root + "/zip", source + "/Update.Zip");
            Script(local + "/App.exe", "");
            ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -p 2121 -d " + root + "/ftp") { UseShellExecute = false, RedirectStandardError = true });
            ftp.StandardError.ReadLine(); //等服务器监听
        }

        public void Dispose()
        {
            ftp.Kill();
            ftp.WaitForExit();
            Directory.Delete(root, true);
            File.Delete(bin + "Win32_Product.txt");
        }

        void Script(string path, string more)
        {
            File.WriteAllText(path, "#!/bin/sh\necho \"${0##*/} $*\" >> " + log + "\n" + more);
            Process.Start("chmod", "+x " + path).WaitForExit();
        }

        void Run(string args)
        {
            Process.Start(new ProcessStartInfo("mono", bin + "UpdateVersion.exe " + args) { UseShellExecute = false, WorkingDirectory = root }).WaitForExit();
        }

        string Log(int lines)
        {
            // Waits up to ten seconds for the log to reach the given line count, because launched
            // programs may write after Run returns. On timeout it returns whatever the log holds.
            SpinWait.SpinUntil(() => File.Exists(log) && File.ReadAllLines(log).Length >= lines, 10000);
            return File.ReadAllText(log);
        }

        void AssertUpdated()
        {
            Assert.Equal("a", File.ReadAllText(local + "/a.txt"));
            Assert.Equal("b", File.ReadAllText(local + "/sub/b.txt"));
            Assert.Equal("App.exe \n", Log(1));
        }

        [Fact]
        public void UpdatesFromFtp()
        {
            Run("ftp://localhost:2121/1.0/ " + local + "\\\\ App 1.0 true");
            AssertUpdated();
        }

        [Fact]
        public void UpdatesFromFolder()
        {
            Run(source + "\\\\ " + local + "\\\\ App 1.0 false");
            AssertUpdated();
        }

        [Fact]
        public void StartsProgramWhenFtpHasNoSuchVersion()
        {
            Run("ftp://localhost:2121/9.9/ " + local + "\\\\ App 9.9 true");
            Assert.Equal("App.exe \n", Log(1));
            // Only App.exe is left in the local folder, so nothing was downloaded for the missing
            // version.
            Assert.Single(Directory.GetFiles(local));
        }

        [Fact]
        public void Reinstalls()
        {
            string exe = "RetailGraph.exe";
            Script(root + "/msiexec", "");
            // The fake installer copies the msiexec script to its second argument with
            // "TARGETDIR=" stripped, plus the exe name. For example, TARGETDIR=<local>/ gives
            // <local>/RetailGraph.exe, which logs its own start.
            Script(source + "/Retailgraph.msi", "cp " + root + "/msiexec ${2#TARGETDIR=}" + exe);
            // One product line whose Caption is RetailGraph, so the stub searcher returns it with
            // its PackageCache path.
            File.WriteAllText(bin + "Win32_Product.txt", "Caption=" + Path.GetFileNameWithoutExtension(exe) + "|PackageCache=" + root + "/cache.msi");
            Run(source + "/ " + local + "/");
            // The expected order is: uninstall of the cached package, passive install into the
            // local folder, then start of the copied program.
            Assert.Equal("msiexec /x " + root + "/cache.msi\nRetailgraph.msi /passive TARGETDIR=" + local + "/\n" + exe + " \n", Log(3));
        }
    }
}
