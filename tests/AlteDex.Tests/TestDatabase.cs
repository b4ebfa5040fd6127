using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlteDex.Tests
{
    /// <summary>
    /// DatabaseService birinchi marta ishlatilishidan oldin ma'lumotlar papkasini vaqtinchalik papkaga yo'naltiradi
    /// (Linuxda ApplicationData = XDG_CONFIG_HOME), foydalanuvchining haqiqiy bazasiga tegilmaydi.
    /// </summary>
    internal static class TestDatabase
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "altedex-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void PointDataFolderAtTemp()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
        }
    }
}
