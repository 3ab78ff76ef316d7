/*
 * Declares loading BackupFileInfo records into a caller-supplied list by reference, plus writing
 * and deleting single records, each returning an int.
 */
using System.Collections.Generic;
using WhatsApp.Models;

namespace WhatsApp.Helper
{
    public interface IWhatsAppSerializerToJson
    {
        int LoadBackupFileInfos(ref List<BackupFileInfo> infos);
        int WriteBackupFileInfo(BackupFileInfo info);
        int DeleteBackupFileInfo(BackupFileInfo info);
    }
}
