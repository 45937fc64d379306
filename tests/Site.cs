using System;
using System.CodeDom.Compiler;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.CSharp;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CheckForUpgrade.Tests
{
    // The stand-in update server on the address that App.config names, serving a new folder, and the files the tests put there.
    static class Site
    {
        public const string Url = "http://127.0.0.1:18731/";
        public static readonly string Folder = NewFolder();

        static Site()
        {
            UpdateServer.Program.Start(Folder, Url);
        }
        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }
        public static void Write(string folder, string relative, byte[] data)
        {
            var file = Path.Combine(folder, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, data);
        }
        public static void Serve(string relative, string text)
        {
            Write(Folder, relative, Text(text));
        }
        public static byte[] Text(string text)
        {
            return System.Text.Encoding.UTF8.GetBytes(text);
        }
        public static byte[] Exe(string fileVersion)
        {
            var file = Path.Combine(NewFolder(), "Versioned.dll");
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { OutputAssembly = file }, "[assembly: System.Reflection.AssemblyFileVersion(\"" + fileVersion + "\")]");
            Assert.Empty(result.Errors);
            return File.ReadAllBytes(file);
        }
        public static byte[] Zip(params (string name, byte[] data)[] entries)
        {
            var stream = new MemoryStream();
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var entry in entries)
                {
                    using (var entryStream = archive.CreateEntry(entry.name).Open())
                        entryStream.Write(entry.data, 0, entry.data.Length);
                }
            }
            return stream.ToArray();
        }
        public static string Snapshot(string folder)
        {
            return string.Join("|", Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f).Select(f => f + "=" + Convert.ToBase64String(File.ReadAllBytes(f))));
        }
        public static void SetProduct(string regCode, string folder)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\" + regCode + @"\Settings"))
                key.SetValue("WorkingDirectory", folder);
        }
        public static void ClearRegistry()
        {
            foreach (var regCode in new[] { "POSTTRANONLINE", "PostTran50", "PostTran200", "ZalteNo" })
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + regCode, false);
        }
    }
}
