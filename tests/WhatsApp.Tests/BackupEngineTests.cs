using System.Collections.Generic;
using System.IO;
using NSAndroidWhatsAppBackupAndRestore;
using Xunit;

namespace WhatsApp.Tests
{
    public class BackupEngineTests
    {
        private readonly string _config = Phone.NewConfigFolder();
        private readonly string _backupFolder;

        public BackupEngineTests()
        {
            _backupFolder = Path.Combine(_config, "WhatsAppBackup");
        }

        private AndroidWhatsAppBackupAndRestore NewEngine(string extra = "")
        {
            var phone = new Phone(_config, "SER1", extra: extra);
            phone.Put("data/app/com.whatsapp/base.apk", "original app");
            phone.Put("data/data/com.whatsapp/databases/msgstore.db", "messages");
            phone.Put("data/data/com.whatsapp/databases/wa.db", "contacts");
            return new AndroidWhatsAppBackupAndRestore(Phone.Connect(_config));
        }

        [Fact]
        public void BackupRunsTheStagesInOrderAndLeavesTheDatabaseAndTheOriginalApp()
        {
            var engine = NewEngine();
            var events = new List<string>();
            engine.OperationAdvanceEvent += (s, stage) => events.Add(stage.ToString());
            engine.OperationEvent += (s, note) => events.Add(note.ToString());

            Assert.Equal(BackupRestoreErrorType.ERROR_BACKUP_COMPLETE, engine.BackupWhatsApp(_backupFolder));

            Assert.Equal(new[] { "CheckCurrentApkOperatorType", "BackupCurrentApkOperatorType", "InstallLowApkOperatorType", "BackupAppOperatorType",
                "BackupConfirm", "BackupEnd", "InstallOriginAndroidAppOperatorType" }, events);
            Assert.Equal("messages", File.ReadAllText(Path.Combine(_backupFolder, "SER1", "apps", "com.whatsapp", "db", "msgstore.db")));
            Assert.Equal("original app", File.ReadAllText(Path.Combine(_config, "devices", "SER1", "data", "app", "com.whatsapp", "base.apk")));
        }

        [Fact]
        public void APhoneWithoutWhatsAppFailsTheCheckAndStopsWhenToldTo()
        {
            new Phone(_config, "SER1");
            var engine = new AndroidWhatsAppBackupAndRestore(Phone.Connect(_config));
            var failures = new List<(CLIOperatorType, BackupRestoreErrorType)>();
            engine.OperationFailedEvent += (s, stage, error) => { failures.Add((stage, error)); engine.Stop(); };

            Assert.Equal(BackupRestoreErrorType.ERROR_STOP_OPERATOR, engine.BackupWhatsApp(_backupFolder));
            Assert.Equal(new[] { (CLIOperatorType.CheckCurrentApkOperatorType, BackupRestoreErrorType.ERROR_PACKAGE_NOT_EXIST) }, failures);
        }

        [Fact]
        public void ARefusedInstallIsRetriedOnceThePhoneAllowsIt()
        {
            var engine = NewEngine(", \"InstallRestricted\": true");
            var failures = new List<(CLIOperatorType, BackupRestoreErrorType)>();
            engine.OperationFailedEvent += (s, stage, error) =>
            {
                failures.Add((stage, error));
                new Phone(_config, "SER1");
                Assert.Equal(0, engine.RetryAfterFailed());
            };

            Assert.Equal(BackupRestoreErrorType.ERROR_BACKUP_COMPLETE, engine.BackupWhatsApp(_backupFolder));
            Assert.Equal(new[] { (CLIOperatorType.InstallLowApkOperatorType, BackupRestoreErrorType.ERROR_ADB_INSTALL_FAILED_USER_RESTRICTED) }, failures);
        }

        [Fact]
        public void AWrongBackupPasswordIsAskedForAgainUntilItIsRight()
        {
            var engine = NewEngine(", \"BackupPassword\": \"secret\"");
            var retries = new List<bool>();
            engine.RequestBackupPasswordEvent += (s, isErrorRetry, setPassword) =>
            {
                retries.Add(isErrorRetry);
                Assert.Equal(0, setPassword(isErrorRetry ? "secret" : "wrong"));
            };

            Assert.Equal(BackupRestoreErrorType.ERROR_BACKUP_COMPLETE, engine.BackupWhatsApp(_backupFolder));
            Assert.Equal(new[] { false, true }, retries);
            Assert.True(File.Exists(Path.Combine(_backupFolder, "SER1", "apps", "com.whatsapp", "db", "msgstore.db")));
        }

        [Theory]
        [InlineData(CLIOperatorType.InstallLowApkOperatorType)]
        [InlineData(CLIOperatorType.InstallOriginAndroidAppOperatorType)]
        public void StopBackupWhatsAppEndsTheRunPuttingTheOriginalAppBackAndAnswersOutsideARequestAreRefused(CLIOperatorType stopAt)
        {
            var engine = NewEngine();
            Assert.NotEqual(0, engine.RetryAfterFailed());
            engine.OperationAdvanceEvent += (s, stage) =>
            {
                if (stage == stopAt)
                {
                    engine.StopBackupWhatsApp();
                }
            };

            Assert.Equal(BackupRestoreErrorType.ERROR_STOP_OPERATOR, engine.BackupWhatsApp(_backupFolder));
            Assert.Equal(stopAt == CLIOperatorType.InstallOriginAndroidAppOperatorType, Directory.Exists(Path.Combine(_backupFolder, "SER1", "apps")));
            Assert.Equal("original app", File.ReadAllText(Path.Combine(_config, "devices", "SER1", "data", "app", "com.whatsapp", "base.apk")));
        }

        [Fact]
        public void APhoneThatGoesOfflineIsWaitedForAndTheRunGoesOnWithTheDeviceHandedBack()
        {
            var engine = NewEngine();
            engine.OperationAdvanceEvent += (s, stage) =>
            {
                if (stage == CLIOperatorType.InstallLowApkOperatorType)
                {
                    new Phone(_config, "SER1", "Offline_Connect");
                }
            };
            int waits = 0;
            engine.RequestDeviceRebootCompleteEvent += (s, reconnected) =>
            {
                waits++;
                new Phone(_config, "SER1");
                Assert.Equal(0, reconnected(Phone.Connect(_config)));
            };

            Assert.Equal(BackupRestoreErrorType.ERROR_BACKUP_COMPLETE, engine.BackupWhatsApp(_backupFolder));
            Assert.Equal(1, waits);
        }
    }
}
