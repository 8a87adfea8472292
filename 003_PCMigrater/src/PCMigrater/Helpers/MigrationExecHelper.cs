using System;

namespace PCMigrater.Helpers
{
    /// <summary>
    /// Export, transfer and import of a migration's store; the behaviour lands with issue #4.
    /// </summary>
    public static class MigrationExecHelper
    {
        /// <summary>
        /// Bytes done so far: exported on the disk path, sent by the old PC, received by the new PC.
        /// </summary>
        public static long sendFileLength;

        public static void DoExport(MigrateInfo info, string store, bool wait)
        {
            throw new NotImplementedException("DoExport: issue #4");
        }

        public static void DoImport(MigrateInfo info, string store)
        {
            throw new NotImplementedException("DoImport: issue #4");
        }

        public static void DoSendFiles(ioChannel.TcpServer server, string store)
        {
            throw new NotImplementedException("DoSendFiles: issue #4");
        }

        public static bool DoReceiveFiles(ioChannel.TcpClient client, string path)
        {
            throw new NotImplementedException("DoReceiveFiles: issue #4");
        }

        public static string GetExportProgress(string store)
        {
            throw new NotImplementedException("GetExportProgress: issue #4");
        }

        public static string GetImportProgress(string store)
        {
            throw new NotImplementedException("GetImportProgress: issue #4");
        }

        public static string GetFileRecvProgress()
        {
            throw new NotImplementedException("GetFileRecvProgress: issue #4");
        }

        public static void DoAbort()
        {
            throw new NotImplementedException("DoAbort: issue #4");
        }

        public static void DoClearStore(string store)
        {
            throw new NotImplementedException("DoClearStore: issue #4");
        }
    }
}
