/*
 * Checks settings-backed state in DatabaseService and related services: terminal activation,
 * tenant context round trips, database backup and restore, and saving receipt templates. These
 * tests write shared settings.
 */
using System.IO;
using AlteDex.Models;
using AlteDex.Services;
using Xunit;

namespace AlteDex.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void Terminal_ActivateAndDeactivate()
        {
            // Activation stores the API key and terminal id as settings. Deactivation empties the
            // key, and IsActivated follows.
            DatabaseService.ActivateTerminal("ACT-100", "token-100", "Test Restoran", "Test Filial", "Kassa #2");
            Assert.True(DatabaseService.IsActivated());
            Assert.Equal("token-100", DatabaseService.GetSetting("ApiKey"));
            Assert.Equal("Kassa #2", DatabaseService.GetSetting("TerminalId"));

            DatabaseService.DeactivateTerminal();
            Assert.False(DatabaseService.IsActivated());
            Assert.Equal("", DatabaseService.GetSetting("ApiKey"));
        }

        [Fact]
        public void TenantContext_SaveToSettingsThenLoadFromSettings()
        {
            // The current context is loaded first and saved back at the end, so other tests see
            // the settings unchanged.
            var original = new TenantContext();
            original.LoadFromSettings();

            new TenantContext
            {
                TenantId = "tenant_test", TenantName = "Test Restoran", BranchId = "branch_2", BranchName = "Yunusobod filiali",
                TerminalId = "Kassa #3", LocalApiPort = 9090, ApiKey = "key-test", CloudApiUrl = "http://localhost:5000"
            }.SaveToSettings();
            var loaded = new TenantContext();
            loaded.LoadFromSettings();

            Assert.Equal(("tenant_test", "Test Restoran", "branch_2", "Yunusobod filiali", "Kassa #3"),
                (loaded.TenantId, loaded.TenantName, loaded.BranchId, loaded.BranchName, loaded.TerminalId));
            Assert.Equal((9090, "key-test", "http://localhost:5000"), (loaded.LocalApiPort, loaded.ApiKey, loaded.CloudApiUrl));
            original.SaveToSettings();
        }

        [Fact]
        public void Backup_IsListedRestoresOldDataAndCanBeOpened()
        {
            DatabaseService.SetSetting("TestBackupMarker", "before");
            // The marker is set before the backup and changed after it. Reading the earlier value
            // back proves the restore replaced the live data.
            string path = DatabaseService.BackupDatabase();
            Assert.Contains(DatabaseService.GetBackupFiles(), f => f.FullPath == path);

            DatabaseService.SetSetting("TestBackupMarker", "after");
            Assert.True(DatabaseService.RestoreDatabase(path));
            Assert.Equal("before", DatabaseService.GetSetting("TestBackupMarker"));

            Assert.True(DatabaseService.TestDatabaseConnection(path));
            // A missing file fails both the connection check and the restore, which return false
            // rather than throw.
            string missing = Path.Combine(TestDatabase.Folder, "missing.db");
            Assert.False(DatabaseService.TestDatabaseConnection(missing));
            Assert.False(DatabaseService.RestoreDatabase(missing));
        }

        [Fact]
        public void ReceiptTemplates_SaveGetAndResetToDefaults()
        {
            var kitchen = ReceiptTemplateSettings.CreateDefaultKitchen();
            kitchen.HeaderTitle = "TEST OSHXONA";
            kitchen.ShowItemNotes = false;
            ReceiptTemplateService.SaveKitchenTemplate(kitchen);
            var precheck = ReceiptTemplateSettings.CreateDefaultPreCheck();
            // A pre-check template saved with TemplateType KITCHEN is read back as PRECHECK.
            precheck.TemplateType = "KITCHEN";
            precheck.PaperWidth = 58;
            ReceiptTemplateService.SavePreCheckTemplate(precheck);

            var k = ReceiptTemplateService.GetKitchenTemplate();
            Assert.Equal(("TEST OSHXONA", false, "KITCHEN"), (k.HeaderTitle, k.ShowItemNotes, k.TemplateType));
            var p = ReceiptTemplateService.GetPreCheckTemplate();
            Assert.Equal((58, "PRECHECK"), (p.PaperWidth, p.TemplateType));
            // Saving the kitchen template queues a ReceiptTemplateUpdated sync event whose payload
            // carries the header text.
            Assert.Contains(DatabaseService.GetPendingSyncEvents(100000), e => e.EventType == "ReceiptTemplateUpdated" && e.PayloadJson.Contains("TEST OSHXONA"));

            // ResetToDefaults both returns the default template and stores it. The next Get
            // therefore sees the default header, and the pre-check width returns to 80.
            Assert.Equal("OBTETRO OSHXONA", ReceiptTemplateService.ResetToDefaults("KITCHEN").HeaderTitle);
            Assert.Equal("OBTETRO OSHXONA", ReceiptTemplateService.GetKitchenTemplate().HeaderTitle);
            ReceiptTemplateService.ResetToDefaults("PRECHECK");
            Assert.Equal(80, ReceiptTemplateService.GetPreCheckTemplate().PaperWidth);
        }
    }
}
