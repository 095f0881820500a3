/*
 * Keeps parsed emails in memory, keyed by source id and email UID, so they can be returned again
 * without fetching and parsing them a second time. Two dictionaries share the same keys: one holds
 * the emails and the other holds the last time each one was saved or read. Every method updates
 * the two together under one lock. Entries leave the cache by count when saving, and by age and by
 * total estimated size in a timer callback that runs every 55 seconds.
 */
using EmailParserBackendApi.Include;
using EmailParserBackendApi.Model;
using MailBee.Mime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace EmailParserBackendApi.InternalServices
{
    public static class EmailCache
    {
        /// <summary>
        /// Keys look like "3|abc" for source id 3 and UID "abc"; each key here is expected to also
        /// exist in CachedEmailsTimeStamps.
        /// </summary>
        private static Dictionary<string, Email> CachedEmails = new Dictionary<string, Email>();

        /// <summary>
        /// Holds the last save or read time per key; the oldest value is evicted first under the
        /// count limit, and values older than five minutes are dropped by the maintenance pass.
        /// </summary>
        private static Dictionary<string, DateTime> CachedEmailsTimeStamps = new Dictionary<string, DateTime>();
        private const uint MAX_CACHED_EMAILS_COUNT = 20;

        private const long MAX_CACHED_EMAILS_RAM_SIZE = 1024 * 1024 * 100; // 100MiB

        /// <summary>
        /// Kept in a static field so the timer stays referenced and keeps firing.
        /// </summary>
        private static Timer cache_maintenance_timer;

        private static object static_semaphore = new object();

        static EmailCache()
        {
            // Fires 55 seconds after the class is first used, then every 55 seconds on a
            // thread-pool thread. A thread's name can only be set once, hence the null check.
            cache_maintenance_timer = new Timer((s) =>
            {
                if (Thread.CurrentThread.Name == null)
                    Thread.CurrentThread.Name = "EmailCache cache maintenance thread";
                DeleteOldCachedEmailsAndDeleteOldEntriesIfAllowedMemorySizeExceeded();
            }, null, 55000, 55000);

            static_semaphore = new object();
        }

        /// <summary>
        /// Trims the oldest entries while more than 20 are cached, then stores or replaces the
        /// email with the current time. Because trimming runs before the insert, the count can
        /// settle at 21.
        /// </summary>
        public static void SaveToCache(int email_source_id, string email_uid, Email email)
        {
            lock (static_semaphore)
            {
                while (CachedEmails.Count > MAX_CACHED_EMAILS_COUNT)
                {
                    var entry_to_delete = CachedEmailsTimeStamps.OrderBy(kv => kv.Value).First();

                    bool removed = CachedEmails.Remove(entry_to_delete.Key);
                    CachedEmailsTimeStamps.Remove(entry_to_delete.Key);
                }

                string key = email_source_id + "|" + email_uid;

                // Overwrites the entry and refreshes its time here, because Add would throw on an
                // existing key.
                if (CachedEmails.ContainsKey(key) && CachedEmailsTimeStamps.ContainsKey(key))
                {
                    CachedEmails[key] = email;
                    CachedEmailsTimeStamps[key] = DateTime.Now;
                }
                else
                {
                    CachedEmails.Add(key, email);
                    CachedEmailsTimeStamps.Add(key, DateTime.Now);
                }
            }
        }

        /// <summary>
        /// Checks only the email dictionary and leaves the timestamp alone, so asking does not keep
        /// an entry alive.
        /// </summary>
        public static bool IsCached(int email_source_id, string email_uid)
        {
            bool result;

            lock (static_semaphore)
            {
                string key = email_source_id + "|" + email_uid;

                result = CachedEmails.ContainsKey(key);
            }

            return result;
        }


        /// <summary>
        /// Refreshing the timestamp on a hit delays both the count-based and the age-based eviction
        /// of that entry; an unknown key gives null.
        /// </summary>
        public static Email GetFromCache(int email_source_id, string email_uid)
        {
            lock (static_semaphore)
            {
                string key = email_source_id + "|" + email_uid;

                if (CachedEmails.ContainsKey(key))
                {

                    if (CachedEmailsTimeStamps.ContainsKey(key))
                    {
                        CachedEmailsTimeStamps[key] = DateTime.Now;
                        return CachedEmails[key];
                    }
                }

                return null;
            }
        }


        public static void ClearCache()
        {
            lock (static_semaphore)
            {
                try
                {
                    CachedEmails.Clear();
                    CachedEmailsTimeStamps.Clear();
                }
                catch { }
            }
        }

        /// <summary>
        /// First drops entries not saved or read for more than five minutes. Then, if the estimated
        /// total still exceeds 100 MiB, it removes entries in dictionary enumeration order until
        /// the excess is covered. Each step has its own catch, so an exception skips only the rest
        /// of that step.
        /// </summary>
        public static void DeleteOldCachedEmailsAndDeleteOldEntriesIfAllowedMemorySizeExceeded()
        {
            TimeSpan max_entry_time_to_live_on_cache = TimeSpan.FromMinutes(5);

            lock (static_semaphore)
            {
                try
                {
                    // ToList copies the entries so that removing them during the loop is allowed.
                    foreach (var entry in CachedEmailsTimeStamps.ToList())
                    {
                        if (DateTime.Now - entry.Value > max_entry_time_to_live_on_cache)
                        {
                            Email email_to_clean_resources = CachedEmails[entry.Key];

                            bool removed = CachedEmailsTimeStamps.Remove(entry.Key);
                            removed = CachedEmails.Remove(entry.Key);
                        }
                    }
                }
                catch { }

                /* We need to respect the allowed RAM size */

                try
                {
                    long[] cachedEmailSizes = new long[CachedEmails.Count];
                    long totalSize = 0;
                    for (int i = 0; i < CachedEmails.Count; i++)
                    {
                        long size = CalcEmailSize(CachedEmails.ElementAt(i).Value);
                        totalSize += size;
                        cachedEmailSizes[i] = size;  // Store size
                    }

                    // For example, a total of 110 MiB gives an excess of 10 MiB, and entries are
                    // removed until the sizes subtracted reach it or the cache is empty.
                    if (totalSize > MAX_CACHED_EMAILS_RAM_SIZE)
                    {
                        // Determine how much we need to remove
                        long excess = totalSize - MAX_CACHED_EMAILS_RAM_SIZE;
                        int j = 0;

                        while (excess > 0 && CachedEmails.Count > 0)
                        {
                            // Remove first one
                            string firstKey = CachedEmails.ElementAt(0).Key;
                            bool removed = CachedEmails.Remove(firstKey);
                            removed = CachedEmailsTimeStamps.Remove(firstKey);
                            excess -= cachedEmailSizes[j];
                            j++;
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Estimates the memory of one email as the MailBee message size plus the byte size of its
        /// parsed fields; a null email or a null part counts as zero.
        /// </summary>
        private static long CalcEmailSize(Email email)
        {
            if (email == null) return 0;
            long size = 0;
            if (email.mailbee_email != null)
                size += email.mailbee_email.Size;
            if (email.fields != null)
                size += email.fields.GetSizeInBytes();
            return size;
        }
    }
}
