using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace EmailParserBackendApi.Model.Actions
{
[Serializable]
[DataContract]
public class ActionRunShellCommand : Action
{
// Default Constructor
public ActionRunShellCommand()
{
}

[DataMember]
public string shell_command
{
    get;
    set;
}

protected override void OnDeserializedSpecific()
{
}

/// <summary>
/// Every field value is quoted before substitution, so each placeholder expands to one bash word.
/// </summary>
protected override void RunSpecific()
{
    /// Prepare the program starting params
    FieldValueList fields = InternalServices.EmailProcessor.email_being_processed.fields;
    FieldValueList quoted_fields = new FieldValueList();
    foreach (string field_name in fields.GetFieldNames())
    {
        foreach (string value in fields.GetValues(field_name))
        {
            quoted_fields.AddValue(field_name, QuoteForBash(value));
        }
    }
    string arguments = ReplacePlaceHoldersWithFieldValues(shell_command, quoted_fields, FieldValueEncodeType.None);

    Process process = new Process();
    process.StartInfo.FileName = "/bin/bash";
    // The whole command sits inside a double-quoted -c argument, which is why QuoteForBash also
    // escapes double quotes.
    process.StartInfo.Arguments = "-c \"" + arguments + "\"";
    process.StartInfo.RedirectStandardOutput = true;
    process.StartInfo.RedirectStandardError = true;
    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

    process.StartInfo.UseShellExecute = false;
    process.StartInfo.CreateNoWindow = true;
    process.OutputDataReceived += (object sender, DataReceivedEventArgs e) =>
    {
        // A null Data marks the end of the stream and is not logged.
        if (e.Data != null) { InternalServices.OutputHandler.SendMessage(e.Data); }
    };
    process.ErrorDataReceived += (object sender, DataReceivedEventArgs e) =>
    {
        if (e.Data != null) { InternalServices.OutputHandler.SendMessage(e.Data); }
    };

    InternalServices.OutputHandler.SendMessage(
                         "Starting the external program provided and reading the standard output + error into the log:\r\nPath: " + arguments);

    bool processStarted = process.Start();
    process.BeginOutputReadLine();
    process.BeginErrorReadLine();
    // Past five minutes the process is killed and a TimeoutException is thrown.
    if (!process.WaitForExit(5 * 60 * 1000)) // 5 minutes in milliseconds
    {
        process.Kill(); // Forcefully close the process
        throw new TimeoutException("Timeout while waiting for:");
    }
    // Waits for the output readers to deliver the last lines.
    process.WaitForExit();
}

// Each field value becomes one single-quoted bash word; quotes and the backslashes before them
// are escaped because the whole command is passed to bash inside a double-quoted argument.
private static string QuoteForBash(string value)
{
    // Example: it's becomes 'it'\''s'.
    string quoted = "'" + (value ?? "").Replace("'", "'\\''") + "'";
    // Example: a"b becomes 'a\"b'. Backslashes directly before a double quote are doubled, so a\"b
    // becomes 'a\\\"b'.
    return Regex.Replace(quoted, @"(\\*)""", m => m.Groups[1].Value + m.Groups[1].Value + "\\\"");
}

public override List<string> ActionGetAddedFields()
{
    // By definition this action should not add any field.
    return new List<string>();
}
public override void OnFinishedProcessingABatchOfEmailsSpecific()
{
}
public override void OnFinishedProcessingAnEmailSpecific()
{
}
protected override void DisposeSpecific()
{
}
}
}
