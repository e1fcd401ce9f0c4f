/*
 * Stores one subscription backup per id as an XML file, Backup-{id}.xml, in the configured store
 * directory, using the data contract serializer. Loading a missing file gives an empty backup. A
 * read or parse error is passed to the caller, which decides whether to delete the file. Saving
 * logs any error and ignores it, so an existing file stays on disk if the write fails. The static
 * `DeleteAllBackups` removes every backup file in that directory through `Install.Env`, not
 * through the injected file system.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Dazzle.Model;
using Dazzle.BaseClassLibrary.IO;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.Synchronisation
{
    public class SubscriptionBackupProvider : ISubscriptionBackupProvider
    {
        readonly IFile _fileSystem;
        readonly string _backupFileName;

        public SubscriptionBackupProvider(string id)
            : this(new LiveFile(), id)
        {
        }

        public SubscriptionBackupProvider(IFile fileSystem, string id)
        {
            _fileSystem = fileSystem;
            // The id goes into the file name, so each id gets its own file; for example, id "x"
            // maps to Backup-x.xml.
            _backupFileName = Path.Combine(Config.AnthemStoreDirectory, string.Format("Backup-{0}.xml", id));
        }

        public static void DeleteAllBackups()
        {
            foreach (var file in Install.Env.Directory.GetFiles(Config.AnthemStoreDirectory))
            {
                var filename = Utils.FilenameFromPath(file);
                // The prefix and extension match without regard to case.
                if (filename.StartsWith("Backup-", StringComparison.OrdinalIgnoreCase) &&
                    filename.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                    Install.Env.File.Delete(file);
            }
        }
        public SubscriptionBackup NewBackup()
        {
            return new SubscriptionBackup();
        }
        public SubscriptionBackup LoadBackup()
        {
            if (!_fileSystem.Exists(_backupFileName))
                return new SubscriptionBackup();

            var backupFile = DeserializeBackupFileFromDisk();
            // Duplicate ids in the file make the SubscriptionBackup constructor throw.
            return new SubscriptionBackup(backupFile.Subscriptions);

        }

        SubscriptionBackupFile DeserializeBackupFileFromDisk()
        {
            var serializer = new DataContractSerializer(typeof(SubscriptionBackupFile));
            using (var stream = _fileSystem.OpenRead(_backupFileName))
                return (SubscriptionBackupFile)serializer.ReadObject(stream);
        }

        public void DeleteBackup()
        {
            if (_fileSystem.Exists(_backupFileName))
                _fileSystem.Delete(_backupFileName);
        }

        public void SaveBackup(SubscriptionBackup backup)
        {
            var backupFile = new SubscriptionBackupFile()
            {
                Subscriptions = backup.BackupValues
            };
            SerializeBackupFileToDisk(backupFile);
        }

        void SerializeBackupFileToDisk(SubscriptionBackupFile backupFile)
        {
            try
            {
                // The directory is created first so the first save does not fail.
                Install.Env.Directory.CreateDirectory(Path.GetDirectoryName(_backupFileName));
                var serializer = new DataContractSerializer(typeof(SubscriptionBackupFile));
                using (var stream = _fileSystem.Create(_backupFileName))
                {
                    serializer.WriteObject(stream, backupFile);
                }
            }
            catch (Exception ex)
            {
                // Failure is only logged; the in-memory backup stays current while the file may be
                // stale or missing.
                Tracer.DServices.Error(ex, "Error creating sync file (ignore)");
            }
        }

        /// <summary>
        /// The contract and member names decide the XML names, so renaming them stops existing
        /// files from being read.
        /// </summary>
        [DataContract(Name = "DazzleProvider")]
        class SubscriptionBackupFile
        {
            [DataMember(Name = "Subscriptions")]
            public List<ResourceStateBackup> Subscriptions = new List<ResourceStateBackup>();
        }
    }
}
