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
        string root = Path.GetTempPath() + Guid.NewGuid();
        string source, local;
        Process ftp;

        public ProgramTests()
        {
            source = Directory.CreateDirectory(root + "/ftp/1.0").FullName;
            local = Directory.CreateDirectory(root + "/local").FullName;
            File.WriteAllText(source + "/a.txt", "a");
            using (ZipArchive zip = new ZipArchive(File.Create(source + "/Update.Zip"), ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry("sub/b.txt").Open()))
            {
                writer.Write("b");
            }
            Script(local + "/App.exe", "");
            ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -p 2121 -d " + root + "/ftp") { UseShellExecute = false, RedirectStandardError = true });
            ftp.StandardError.ReadLine(); //监听后才写日志
        }

        public void Dispose()
        {
            ftp.Kill();
            ftp.WaitForExit();
            Directory.Delete(root, true);
        }

        //脚本把自己的名称和参数写进log
        void Script(string path, string more)
        {
            File.WriteAllText(path, "#!/bin/sh\necho \"${0##*/} $*\" >> " + root + "/log\n" + more);
            Process.Start("chmod", "+x " + path).WaitForExit();
        }

        void Run(string args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateVersion.exe");
            Process.Start(new ProcessStartInfo("mono", exe + " " + args) { UseShellExecute = false, WorkingDirectory = local }).WaitForExit();
        }

        string Log(int lines)
        {
            for (int i = 0; i < 100 && (!File.Exists(root + "/log") || File.ReadAllLines(root + "/log").Length < lines); i++)
            {
                Thread.Sleep(100);
            }
            return File.ReadAllText(root + "/log");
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
            Assert.Single(Directory.GetFiles(local));
        }
    }
}
