/*
 * Holds the name, path, size and creation time of one backup file, with the size and date turned
 * into display text.
 */
using System;

namespace AlteDex.Services
{
    public class BackupFileInfo
    {
        public string FileName { get; set; }
        public string FullPath { get; set; }
        public long FileSizeBytes { get; set; }
        public DateTime CreatedAt { get; set; }

        public string FormattedSize
        {
            get
            {
                // Below 1024 bytes whole bytes are shown; 1536 bytes gives 1.5 KB with one
                // decimal, and 3,145,728 bytes gives 3.00 MB with two.
                if (FileSizeBytes < 1024) return $"{FileSizeBytes} B";
                if (FileSizeBytes < 1024 * 1024) return $"{(FileSizeBytes / 1024.0):N1} KB";
                return $"{(FileSizeBytes / (1024.0 * 1024.0)):N2} MB";
            }
        }

        public string FormattedDate
        {
            get { return CreatedAt.ToString("dd.MM.yyyy HH:mm:ss"); }
        }
    }
}
