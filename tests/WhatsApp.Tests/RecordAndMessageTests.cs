using System;
using System.Collections.Generic;
using WhatsApp.Models;
using WhatsApp.Protocols.Messenger;
using Xunit;

namespace WhatsApp.Tests
{
    public class RecordAndMessageTests
    {
        [Fact]
        public void ARecordWrittenUnderOneSerialKeyIsFoundAndReplacedUnderTheOther()
        {
            // The same entry is written once keyed by SerialKey and once by SerialNumber, so the
            // second write has to land on it rather than add another.
            var store = RecordOnceSerializer.RecordOnceSerializerServer.GetWhatsAppSerializerToJsonInstance();
            store.WriteRecordOnceFileInfo_SerialKey(new RecordOnceInfo { SerialKey = "RO1", FindDevice = true });
            store.WriteRecordOnceFileInfo(new RecordOnceInfo { SerialNumber = "RO1", WhatsAppDataBaseSizeReported = true });

            var infos = new List<RecordOnceInfo>();
            store.LoadRecordOnceFileInfos(ref infos);

            // Assert.Single fails if the two writes left two entries for RO1.
            var record = Assert.Single(infos, r => r.SerialNumber == "RO1");
            Assert.Equal("RO1", record.SerialKey);
            Assert.True(record.WhatsAppDataBaseSizeReported);
        }

        [Fact]
        public void TheLicenceCheckIsAnsweredOnlyByTheHostRegisteredForItsToken()
        {
            bool? registered = null;
            // With no host registered, the callback is never invoked, so registered stays null.
            Protocols.Protocols.SendShowRegisterLimitDialogMessage(r => registered = r);
            Assert.Null(registered);

            var host = new object();
            Messenger.Default.Register<Action<bool>>(host, Protocols.Protocols.ShowRegisterLimitDialogToken, answer => answer(true));
            // A handler on a different token answers false and must not be the one reached.
            Messenger.Default.Register<Action<bool>>(host, Protocols.Protocols.HomeConfirmReqToken, answer => answer(false));
            try
            {
                Protocols.Protocols.SendShowRegisterLimitDialogMessage(r => registered = r);
                Assert.True(registered);
            }
            finally
            {
                // Messenger.Default is shared, so the host is removed even when an assertion
                // fails, or later tests would get its answer.
                Messenger.Default.Unregister(host);
            }
            registered = null;
            Protocols.Protocols.SendShowRegisterLimitDialogMessage(r => registered = r);
            Assert.Null(registered);
        }
    }
}
