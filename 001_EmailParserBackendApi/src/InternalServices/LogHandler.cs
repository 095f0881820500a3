/*
 * Appends text lines to one log file in the user's application-data folder, in a subfolder named
 * after the entry assembly's version, and hands out temporary copies of that file for chunked
 * reading. The static constructor opens the writer and starts a five-second flush timer.
 * WriteToLog, CreateLogSnapshot, GetLogSnapshotChunk, Flush and CloseLog share the writer and the
 * snapshot list under log_lock. Once per 100 writes, WriteToLog runs TrimLogFile, which rewrites
 * the file to cut it back after it reaches 250 MiB. Snapshot ids are returned to callers and
 * CloseLog deletes their files.
 */
using EmailParserBackendApi.Model;
using MailBee.Mime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Timers;

namespace EmailParserBackendApi.InternalServices
{
    public static class LogHandler
    {

        /// <summary>
        /// The path includes the entry assembly's version, so each installed version of the program
        /// writes its own log file.
        /// </summary>
        static readonly String log_file_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/" + "Alvavo" + "/" + System.Reflection.Assembly.GetEntryAssembly().GetName().Version?.ToString() + "/" + "Alvavo_log.txt";
        /// <summary>
        /// 250 * 1024 * 1024 = 262,144,000 bytes; TrimLogFile returns at once while the file is
        /// smaller than this.
        /// </summary>
        const int max_log_file_size_bytes = 1024 * 1024 * 250;
        static StreamWriter log = null;
        /// <summary>
        /// Once set, WriteToLog drops every later line. A failed InitializeLog, a failed retry in
        /// WriteToLog or a failed snapshot delete in CloseLog sets it, and nothing here clears it.
        /// </summary>
        static bool log_error = false;
        static object log_lock = new object();
        /// <summary>
        /// Pairs of snapshot id and temp file path. CreateLogSnapshot adds them,
        /// GetLogSnapshotChunk looks them up and CloseLog deletes their files.
        /// </summary>
        static List<Tuple<int, string>> log_snapshots = new List<Tuple<int, string>>();
        /// <summary>
        /// Counts writes modulo log_flush_freq to decide when WriteToLog calls TrimLogFile;
        /// flushing is done by the timer, not by this counter.
        /// </summary>
        static int log_flush_iterator = 0;
        const int log_flush_freq = 100;
        static System.Timers.Timer log_flush_timer = new System.Timers.Timer();
        
        static LogHandler()
        {
            InitializeLog();
        }

        /// <summary>
        /// Opens the log in append mode, first creating the folder and an empty file if needed,
        /// then starts the flush timer. WriteToLog also calls this to reopen the file after a
        /// failed write. Any failure sets log_error, which silences WriteToLog from then on; the
        /// message is printed only in debug mode.
        /// </summary>
        static void InitializeLog()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(log_file_path));
                if (File.Exists(log_file_path))
                    log = new StreamWriter(log_file_path, append: true);
                else
                {
                    File.WriteAllText(log_file_path, "");
                    log = new StreamWriter(log_file_path, append: true);
                }

                // Repeats every 5 seconds, so buffered lines reach the file without a flush on
                // every write.
                log_flush_timer.Interval = 5000;
                log_flush_timer.AutoReset = true;

                log_flush_timer.Elapsed += LogFlushTimerTaskExecute;


                log_flush_timer.Start();


            }
            catch (Exception e)
            {
                log_error = true;
                if (OutputHandler.is_debug_mode_enabled)
                {
                    Console.WriteLine("Could not intialize log file:" + e.Message, OutputHandler.MessageType.error);
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread every 5 seconds. Exceptions are swallowed, so a closed or failing
        /// writer raises no error from the timer.
        /// </summary>
        private static void LogFlushTimerTaskExecute(object source, ElapsedEventArgs e)
        {
            try
            {
                if((log != null) && (log.BaseStream != null))
                    log?.Flush();
            }
            catch { }
        }

        /// <summary>
        /// Flushes and closes the writer, then deletes every snapshot file made by
        /// CreateLogSnapshot. A failed delete is printed to the console and sets log_error, which
        /// stops all later writes.
        /// </summary>
        public static void CloseLog()
        {
            lock (log_lock)
            {
                try
                {
                    log?.Flush();
                }
                catch { }
                // Like the flush above, Close is skipped when the log never opened.
                log?.Close();                
                foreach(var value in log_snapshots.Select(x => { return x.Item2; }))
                {
                    try
                    {
                        //delete log file snapshots
                        File.Delete(value);
                    }catch(Exception e)
                    {
                        log_error = true;
                        Console.WriteLine("Could not delete log snapshots: " + value + " " + e.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Appends one line under log_lock. If the write throws, the log is reopened once through
        /// InitializeLog and the line is retried. A second failure sets log_error, and every later
        /// call returns at once.
        /// </summary>
        public static void WriteToLog(string s)
        {
            lock (log_lock)
            {
                if (log_error)
                    return;
                // Worked count: starting at 0, the 99th call sets the counter to 99 and trims, the
                // 100th wraps it to 0, and the 199th trims again. Trimming therefore runs once per
                // 100 writes, before the line is written.
                log_flush_iterator = (log_flush_iterator + 1) % log_flush_freq;
                if (log_flush_iterator == (log_flush_freq - 1))
                    TrimLogFile(); // only execute trim log file operation every log_flush_freq log write operations.
                if (log != null && log_error == false)
                {
                    try
                    {
                        log.WriteLine(s);

                    }
                    catch
                    {
                        InitializeLog();
                        try
                        {
                            log.WriteLine(s);
                        }
                        catch (Exception e)
                        {
                            log_error = true;
                            Console.WriteLine("Could not write to log file: " + e.Message);
                        }
                        
                    }
                    
                }
            }
        }

        /// <summary>
        /// Flushes the writer so buffered lines are included, copies the live log to a new temp
        /// file and registers the copy under a random id that is not already in use. A failed copy
        /// removes the temp file and rethrows to the caller. The returned id is the key
        /// GetLogSnapshotChunk expects.
        /// </summary>
        public static int CreateLogSnapshot()
        {
            lock(log_lock)
            {
                int random_id = 0;
                string destination_file_path = Path.GetTempFileName();
                log?.Flush();
                try
                {
                    File.Copy(log_file_path, destination_file_path, overwrite: true);
                }
                catch
                {
                    File.Delete(destination_file_path);
                    throw;
                }
                var local_copy = File.ReadAllText(destination_file_path);
                File.WriteAllText(destination_file_path, local_copy);
                // Seeded from the current millisecond (0 to 999). The loop below draws again until
                // the id differs from every registered snapshot.
                Random ran = new Random(DateTime.Now.Millisecond);
                do
                {
                    random_id = ran.Next();
                } while (log_snapshots.Exists(x => { return (x.Item1 == random_id); }));
                log_snapshots.Add(new Tuple<int, string>(random_id, destination_file_path));
                return random_id;
            }
            
        }

        public static void Flush()
        {
            lock (log_lock)
            {
                try
                {
                    log?.Flush();
                }catch(Exception e)
                {
                    Console.WriteLine("Could not flush log buffer to log file: " + e.Message);
                }
                
            }
        }

        /// <summary>
        /// Returns up to size bytes of a snapshot starting at offset, plus the snapshot's full
        /// length so the caller can tell when it has read everything. Example: for a 1,000-byte
        /// snapshot, offset 900 and size 200 give 100 bytes, offset 1,000 gives 0 bytes, and offset
        /// 1,001 throws.
        /// </summary>
        public static FileChunk GetLogSnapshotChunk(int log_snapshot_id, Int64 offset, Int64 size)
        {
            lock (log_lock) {
                if (!log_snapshots.Exists(x => { return x.Item1 == log_snapshot_id; }))
                    throw new Exception("Snapshot file for log id:" + log_snapshot_id + " does not exist");

                var file_path = log_snapshots.FirstOrDefault(x => { return x.Item1 == log_snapshot_id; }).Item2;

                if (!File.Exists(file_path))
                    throw new Exception("Snapshot file for log id:" + file_path + " does not exist");

                FileInfo file_info = new FileInfo(file_path);
                Int64 total_size = file_info.Length;

                if (offset > total_size)
                    throw new Exception("Invalid params, out of file range.", null);

                // The buffer is sized to the request. A negative size throws here, and a size
                // above int.MaxValue makes Convert.ToInt32 throw below.
                byte[] buffer = new byte[size];

                var fs = File.OpenRead(file_path);

                fs.Seek(offset, SeekOrigin.Begin);


                Int64 bytes_read = fs.Read(buffer, 0, Convert.ToInt32(size));
                fs.Close();

                // Copies only the bytes actually read, so a short read at the end of the file
                // gives a shorter array.
                byte[] return_byte_array = new byte[bytes_read];

                Array.Copy(buffer, 0, return_byte_array, 0, bytes_read);

                return new FileChunk() { chunk_byte_array = return_byte_array, total_file_size = total_size };
            }
        }

        /// <summary>
        /// Called from WriteToLog while log_lock is held. Once the file reaches
        /// max_log_file_size_bytes, it closes the writer, copies the tail of the file to a temp
        /// file, puts that file in place of the log and reopens the writer. Errors are swallowed
        /// and printed only in debug mode.
        /// </summary>
        static private void TrimLogFile()
        {
            try
            {
                const long trim_chunk_size = 10 * 1024 * 1024; // the amount of data to remove and rewrite.

                FileInfo fileInfo = new FileInfo(log_file_path);

                if (fileInfo.Length < max_log_file_size_bytes)
                    return;

                // Skip point chosen so the kept tail is 10 MiB under the limit. Example: a 260 MiB
                // file gives 260 - 250 + 10 = 20 MiB, so about the last 240 MiB are kept.
                long start_byte_counter = fileInfo.Length - max_log_file_size_bytes + trim_chunk_size;

                if (start_byte_counter < 0)
                    return;

                if (OutputHandler.is_debug_mode_enabled)
                {
                    Console.WriteLine("Starting trimming of log file.Current file size is:" + fileInfo.Length.ToString() + " bytes.");
                }

                lock (log_lock)
                {
                    if (log != null)
                        log.Close();
                    string destination_file_path = Path.GetTempFileName();
                    using (StreamReader original_file_reader = new StreamReader(log_file_path))
                    {
                        using (StreamWriter temp_file_writer = new StreamWriter(destination_file_path, append: true))
                        {
                            string line = null;
                            bool first_skip_flag = true;
                            while ((line = original_file_reader.ReadLine()) != null)
                            {
                                // Position belongs to the underlying stream, which the reader's
                                // buffering runs ahead of. The cut therefore falls on a line
                                // boundary near start_byte_counter, not exactly at it.
                                if (original_file_reader.BaseStream.Position > start_byte_counter && first_skip_flag == false)
                                {
                                    // Send only lines after position.
                                    temp_file_writer.WriteLine(line);
                                }
                                if (first_skip_flag) // skip first line in order to make sure no delayed writes messes with our file.
                                    first_skip_flag = false;

                                
                            }

                            temp_file_writer.Write(original_file_reader.ReadToEnd());
                        }
                    }
                    // The writer was closed above so the file can be deleted and replaced. If
                    // anything up to here throws, the writer stays closed, and the next failed
                    // WriteToLog reopens it through InitializeLog.
                    File.Delete(log_file_path);
                    File.Move(destination_file_path, log_file_path);
                    log = new StreamWriter(log_file_path, append: true);
                }

            }
            catch(Exception e)
            {
                if (OutputHandler.is_debug_mode_enabled)
                {
                    Console.WriteLine("Error trimming log file:" + e.Message);
                }
            }
        }
    }
}
