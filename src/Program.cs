/*
 * Updates an installed application in one of two modes, chosen by the number of arguments. With
 * fewer than three arguments, it looks up the installed RetailGraph product through WMI,
 * uninstalls it with msiexec from its cached package, runs Retailgraph.msi passively into the
 * local folder, and then starts RetailGraph.exe. With more arguments, it fetches a version's files
 * either over FTP through GlobalConnection or by copying them from a folder, extracts any zip
 * among them into the local folder, and then starts the named executable if it exists.
 */
using System;
using System.Collections.Generic;
using SystemClass;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.Management;

namespace UpdateVersion
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                string _FtpPath = "";
                string _LocalPath = "";

                // Paths given as arguments need a trailing separator, because file names are
                // appended to them directly.
                if (args.Length > 0)
                {
                    _FtpPath = args[0];
                    _LocalPath = args[1];
                }
                else
                {
                    // With no arguments, the startup folder is both the installer source and the
                    // install target, so Retailgraph.msi is expected next to this program.
                    _FtpPath = Application.StartupPath + Path.DirectorySeparatorChar;
                    _LocalPath = Application.StartupPath + Path.DirectorySeparatorChar;
                }

                //根据程序名称获取PackageCache路径
                ManagementObjectSearcher query = new ManagementObjectSearcher("select PackageCache from Win32_Product where Caption='RetailGraph'");
                ManagementObjectCollection col = query.Get();    //get unistallstring    

                // Only the first match is examined; when no product matches, the slot stays null
                // and the uninstall is skipped.
                ManagementBaseObject[] arrMgmtObjs = new ManagementBaseObject[2];
                col.CopyTo(arrMgmtObjs, 0); //I used col.copyto, to copy all the properties in a single string, if you only want certain property then you directly select it from col  

                if (arrMgmtObjs[0] != null && arrMgmtObjs[0]["PackageCache"] != null)
                {
                    //卸载程序
                    string cacheStr = arrMgmtObjs[0]["PackageCache"].ToString();
                    // The /x switch uninstalls using the cached MSI; the path is quoted so spaces
                    // survive.
                    var procDelete = Process.Start("msiexec", "/x \"" + cacheStr + "\"");
                    // Waiting here makes the new install start only after the uninstall has
                    // finished, polling every 250 ms while pumping messages.
                    while (!procDelete.HasExited)
                    {
                        Application.DoEvents();
                        Thread.Sleep(250);
                    }
                }

                //调用安装文件
                string strArguments = "/passive TARGETDIR=\"" + _LocalPath + "\"";
                var procInstall = Process.Start(_FtpPath + "Retailgraph.msi", strArguments);
                while (!procInstall.HasExited)
                {
                    Application.DoEvents();
                    Thread.Sleep(250);
                }

                // The program is started without waiting, so the updater exits right after.
                Process.Start(_LocalPath + "RetailGraph.exe");
            }
            else
            {
                string _FtpPath = "";
                string _LocalPath = "";
                string _ExeName = "";
                string _VersionNo = "";
                bool _IsConnect = false;
                bool _IsProcessZip = false;
                string strZipName = "";
                if (args.Length > 0)
                {
                    _FtpPath = args[0];
                    _LocalPath = args[1];
                    _ExeName = args[2];
                    _VersionNo = args[3];
                    // The fifth argument picks FTP download when true and a folder copy otherwise;
                    // Convert.ToBoolean accepts "true" or "false" in any case.
                    _IsConnect = Convert.ToBoolean(args[4]);
                }

                if (_IsConnect)
                {
                    string[]  _FileList = GlobalConnection.GetFtpFileList(_VersionNo, "", "");

                    if (_FileList != null)
                    {
                        foreach (string file in _FileList)
                        {
                            GlobalConnection.DownloadFile(file, _LocalPath, "", "", _FtpPath);

                            // A name ending in .zip in any case marks the batch for extraction; if
                            // several match, the last one is used.
                            if (file.EndsWith(".Zip", StringComparison.OrdinalIgnoreCase))
                            {
                                _IsProcessZip = true;
                                // The zip is opened from where it was downloaded, which is the
                                // local folder plus its name.
                                strZipName = _LocalPath + file;
                            }
                        }

                        if (_IsProcessZip)
                        {
                            // Extraction runs once, after every file has been fetched.
                            C1.C1Zip.C1ZipFile c1Zip = new C1.C1Zip.C1ZipFile(strZipName);
                            c1Zip.Entries.ExtractFolder(_LocalPath);
                        }
                    }
                    
                }
                else
                {
                    string[] _FileList = Directory.GetFiles(_FtpPath);
                    if (_FileList != null)
                    {
                        foreach (string file in _FileList)
                        {
                            // Passing true makes each copy overwrite an existing file of the same
                            // name.
                            File.Copy(file, _LocalPath + "\\" + file.Substring(file.LastIndexOf("\\")), true);
                            if (file.EndsWith(".Zip", StringComparison.OrdinalIgnoreCase))
                            {
                                _IsProcessZip = true;
                                // In this branch the zip is read from the source folder, not from
                                // the copy.
                                strZipName = file;
                            }
                        }

                        if (_IsProcessZip)
                        {
                            C1.C1Zip.C1ZipFile c1Zip = new C1.C1Zip.C1ZipFile(strZipName);
                            c1Zip.Entries.ExtractFolder(_LocalPath);
                        }
                    }
                }
                // The executable name is passed without its extension, so ".exe" is appended here.
                if (File.Exists(_LocalPath + _ExeName + ".exe"))
                {
                    Process.Start(_LocalPath + _ExeName + ".exe");
                }
            }
        }
    }
}
