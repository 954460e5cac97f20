/*
 * Appends each command bundle to a file in the program's base directory and reports the outcome as
 * a TransactionResultMessage rather than throwing. The write is synchronous, so the Task returned
 * has already completed. A static lock orders appends from all instances in the process.
 */
using Selnovik.HidDevice.Shared.Domain;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Selnovik.HidDevice.Shared
{
    /// <summary>
    /// Keeps the diagnostics of command bundles in a file beside the program, one JSON object a line.
    /// </summary>
    public class DiagnosticsFileRepository : IDiagnosticsRepository<TransactionResultMessage, DiagnosticDevice, CommandBundle>
    {
        public const string FILE_NAME = "Diagnostics.jsonl";

        /// <summary>
        /// Static, so it is shared by every instance: two saves in this process cannot interleave
        /// their lines. It does nothing for other processes writing the same file.
        /// </summary>
        private static readonly object FileLock = new object();

        public Task<TransactionResultMessage> SaveCommandBundle(CommandBundle commandBundle)
        {
            try
            {
                lock (FileLock)
                {
                    // AppendAllText creates the file when it is missing. JsonSerializer writes
                    // unindented output by default, so the object stays on one line, and the
                    // appended newline ends that line.
                    File.AppendAllText(Path.Combine(AppContext.BaseDirectory, FILE_NAME), JsonSerializer.Serialize(commandBundle) + Environment.NewLine);
                }

                return Task.FromResult(new TransactionResultMessage(TransactionResult.Success));
            }
            catch (Exception exception)
            {
                // Any exception, from serialising or from the file system, becomes an Error result
                // carrying the exception text, so callers must check TransactionResult instead of
                // catching.
                return Task.FromResult(new TransactionResultMessage(TransactionResult.Error, $"{exception}"));
            }
        }

        public Task<TransactionResultMessage> DeleteHidDevice(int id)
        {
            throw new NotImplementedException();
        }

        public Task<DiagnosticDevice> GetHidDevice(string name)
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<DiagnosticDevice>> GetHidDevices()
        {
            throw new NotImplementedException();
        }

        public Task<TransactionResultMessage> SaveHidDevice(DiagnosticDevice hidDevice)
        {
            throw new NotImplementedException();
        }

        public Task<TransactionResultMessage> UpdateHidDevice(DiagnosticDevice hidDevice)
        {
            throw new NotImplementedException();
        }

        public Task<TransactionResultMessage> ReInitializeDatabase()
        {
            throw new NotImplementedException();
        }
    }
}
