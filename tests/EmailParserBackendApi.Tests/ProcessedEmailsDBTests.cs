using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// The processed-emails database (System.Data.SQLite over Debian's libsqlite3 through the
    /// dllmap shipped beside the backend): what EmailProcessor stores for each email, what the
    /// service answers from it, and the size trim.
    /// </summary>
    public class ProcessedEmailsDBTests
    {
        public ProcessedEmailsDBTests()
        {
            TestEnvironment.EnsureInitialized();
        }

        static Api.Service NewService()
        {
            return new Api.Service { settings_not_saved_flag = new ManualResetEvent(false) };
        }

        // An email as EmailProcessor holds it when it stores it: its uid, the $ fields its parsers
        // added, a label, and a Fragment_ field, which is not kept.
        static Email NewEmail(string uid, string total, string label, Email.LabelColor color)
        {
            Email email = new Email();
            email.fields.SetValue(Email.UID_FIELD, uid);
            email.fields.SetValue("$total", total);
            email.fields.SetValues("$items", new List<string> { "pen", "ink" });
            email.fields.SetValue("Fragment_1", "part of the body");
            email.label_text = label;
            email.label_color = color;
            return email;
        }

        [Fact]
        public void StoredEmailsAreAnsweredByTheServiceAndStoringAgainReplacesThem()
        {
            int source_id = new Random().Next(100000, 200000);
            Api.Service service = NewService();

            ProcessedEmailsDB.StoreEmailInfo(source_id, NewEmail("uid-1", "10.50", "paid", Email.LabelColor.Green), "log of the first email");
            ProcessedEmailsDB.StoreEmailInfo(source_id, NewEmail("uid-2", "7.00", "", Email.LabelColor.Default), "log of the second email");

            Assert.True(service.IsEmailProcessed(source_id, "uid-1"));
            Assert.True(service.IsEmailProcessed(source_id, "uid-2"));
            Assert.False(service.IsEmailProcessed(source_id, "uid-3"));
            Assert.False(service.IsEmailProcessed(source_id + 1, "uid-1"));

            Assert.Equal("log of the first email", service.GetEmailLog(source_id, "uid-1"));
            Assert.Equal("", service.GetEmailLog(source_id, "uid-3"));

            List<EmailLabelData> labels = service.GetProcessedEmailLabelData(source_id, new List<string> { "uid-1", "uid-3" });
            Assert.Equal(2, labels.Count);
            Assert.Equal("uid-1", labels[0].uid);
            Assert.Equal("paid", labels[0].label_text);
            Assert.Equal(Email.LabelColor.Green, labels[0].label_color);
            Assert.Equal("uid-3", labels[1].uid);
            Assert.Equal("", labels[1].label_text);
            Assert.Equal(Email.LabelColor.Default, labels[1].label_color);

            // The extra fields come back as Source.GetEmailFromUid merges them: every value, no
            // Fragment_ field.
            FieldValueList fields = ProcessedEmailsDB.GetProcessedEmailAdditionalFields(source_id, "uid-1");
            Assert.Equal("10.50", fields.GetValue("$total"));
            Assert.Equal(new List<string> { "pen", "ink" }, fields.GetValues("$items"));
            Assert.False(fields.ContainsFieldName("Fragment_1"));

            // EmailProcessor stores each email again when it has finished: the row and its fields
            // are replaced, not added to.
            ProcessedEmailsDB.StoreEmailInfo(source_id, NewEmail("uid-1", "11.00", "checked", Email.LabelColor.Red), "final log");
            Assert.Equal("final log", service.GetEmailLog(source_id, "uid-1"));
            Assert.Equal(Email.LabelColor.Red, service.GetProcessedEmailLabelData(source_id, new List<string> { "uid-1" })[0].label_color);
            fields = ProcessedEmailsDB.GetProcessedEmailAdditionalFields(source_id, "uid-1");
            Assert.Equal(new List<string> { "11.00" }, fields.GetValues("$total"));
            Assert.Equal(2, fields.GetValues("$items").Count);

            // The brief list of a mailbox is marked from the database in batches of 50.
            List<BriefEmail> brief = Enumerable.Range(0, 60).Select(i => new BriefEmail { uid = "other-" + i, email_source_id = source_id, is_processed = true }).ToList();
            brief.Insert(55, new BriefEmail { uid = "uid-2", email_source_id = source_id });
            brief.Insert(0, new BriefEmail { uid = "uid-1", email_source_id = source_id });
            ProcessedEmailsDB.UpdateBriefEmailMetaDataFromDatabase(brief);
            Assert.Equal(new[] { "uid-1", "uid-2" }, brief.Where(b => b.is_processed).Select(b => b.uid).ToArray());
            Assert.Equal("checked", brief[0].label_text);
            Assert.Equal(Email.LabelColor.Red, brief[0].label_color);
        }

        [Fact]
        public void AFileOverTheLimitIsTrimmedFromTheOldRowsOnlyAndVacuumed()
        {
            int source_id = new Random().Next(200000, 300000);
            Email email = NewEmail("kept", "1", "", Email.LabelColor.Default);
            // The first call creates the database file and the processed_emails_old table.
            ProcessedEmailsDB.StoreEmailInfo(source_id, email, "log");
            string db_file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Alvavo", System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(), "ProcessedEmailsDB.sqlite");

            // 200 old rows of 560 KiB each: about 109 MiB of used pages, over the 100 MiB limit.
            string big_log = new string('x', 560 * 1024);
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + db_file + ";Version=3;"))
            {
                connection.Open();
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand insert_old = new SQLiteCommand("INSERT INTO processed_emails_old(email_id,log) VALUES(@id,@log)", connection))
                using (SQLiteCommand insert_field = new SQLiteCommand("INSERT INTO additional_fields(email_id,field_name,field_value) VALUES(@id,'f','v')", connection))
                {
                    for (int i = 0; i < 200; i++)
                    {
                        insert_old.Parameters.Clear();
                        insert_old.Parameters.Add(new SQLiteParameter("@id", "old_" + i));
                        insert_old.Parameters.Add(new SQLiteParameter("@log", big_log));
                        insert_old.ExecuteNonQuery();
                        insert_field.Parameters.Clear();
                        insert_field.Parameters.Add(new SQLiteParameter("@id", "old_" + i));
                        insert_field.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
            Assert.True(new FileInfo(db_file).Length > 100 * 1024 * 1024);

            // One in every 11 stores runs the trim check.
            for (int i = 0; i < 11; i++)
                ProcessedEmailsDB.StoreEmailInfo(source_id, email, "log " + i);

            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + db_file + ";Version=3;"))
            {
                connection.Open();
                // Blocks of 100 rows go until the file is under 75 MiB or only 100 old rows are left:
                // one block here, then VACUUM gives the pages back.
                List<string> old_ids = new List<string>();
                using (SQLiteCommand command = new SQLiteCommand("SELECT email_id FROM processed_emails_old", connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        old_ids.Add(reader.GetString(0));
                Assert.Equal(100, old_ids.Count);
                Assert.True(new FileInfo(db_file).Length < 75L * 1024 * 1024);

                // The fields of the deleted rows went with them; the others stay.
                List<string> field_ids = new List<string>();
                using (SQLiteCommand command = new SQLiteCommand("SELECT email_id FROM additional_fields WHERE email_id LIKE 'old_%'", connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        field_ids.Add(reader.GetString(0));
                Assert.Equal(old_ids.OrderBy(x => x), field_ids.OrderBy(x => x));

                // Leave a small file for the other tests.
                new SQLiteCommand("DELETE FROM processed_emails_old", connection).ExecuteNonQuery();
                new SQLiteCommand("DELETE FROM additional_fields WHERE email_id LIKE 'old_%'", connection).ExecuteNonQuery();
                new SQLiteCommand("VACUUM", connection).ExecuteNonQuery();
            }

            // The trim never touches the processed emails themselves.
            Assert.True(ProcessedEmailsDB.IsEmailProcessed(source_id, "kept"));
            Assert.Equal("log 10", ProcessedEmailsDB.GetProcessedEmailLog(source_id, "kept"));
        }
    }
}
