/*
 * Launches an external program for the email being processed and copies its standard output and
 * error into the log. The program path and the arguments are first filled in from the email's
 * fields; only the arguments are encoded as a command-line argument. The process then starts
 * hidden with both streams redirected, and the action blocks until it exits. It adds no fields and
 * does nothing per email, per batch or on disposal.
 */
using System;
using EmailParserBackendApi.InternalServices;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace EmailParserBackendApi.Model.Actions
{
[Serializable]
[DataContract]
public class ActionRunExternalProgram : Action
{
// Default Constructor
public ActionRunExternalProgram()
{
}

[DataMember]
public string program_path
{
    get;
    set;
}

[DataMember]
public string parameters
{
    get;
    set;
}

protected override void OnDeserializedSpecific()
{
}

protected override void RunSpecific()
{
    /// Prepare the program starting params
    string filename = ReplacePlaceHoldersWithFieldValues(program_path, InternalServices.EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);
    string arguments = ReplacePlaceHoldersWithFieldValues(parameters, InternalServices.EmailProcessor.email_being_processed.fields, FieldValueEncodeType.CommandLineArgument);

    ProcessStartInfo process_start_info = new ProcessStartInfo(filename, arguments);
    process_start_info.RedirectStandardOutput = true;
    process_start_info.RedirectStandardError = true;
    process_start_info.WindowStyle = ProcessWindowStyle.Hidden;
    // Redirecting the standard streams requires UseShellExecute to be false; otherwise
    // Process.Start throws.
    process_start_info.UseShellExecute = false;

    InternalServices.OutputHandler.SendMessage(
                         "Starting the external program provided and reading the standard output + error into the log:\r\nPath: " + filename + "\r\nParams" + arguments,
                         OutputHandler.MessageType.general);

    /// Start the program and read the output and error streams into the OutputHandler
    Process process = Process.Start(process_start_info);
    System.IO.StreamReader output_stream = process.StandardOutput;
    System.IO.StreamReader error_stream = process.StandardError;
    do
    {
        // Error is read asynchronously while output is read synchronously, so neither pipe can
        // fill up and stall the program while the other is drained.
        System.Threading.Tasks.Task<string> error_task = error_stream.ReadToEndAsync();
        InternalServices.OutputHandler.SendMessage
                                (output_stream.ReadToEnd());
        InternalServices.OutputHandler.SendMessage
                                (error_task.Result);
        // The loop repeats in 200 ms waits until the program has exited.
        process.WaitForExit(200);
    } while (process.HasExited == false);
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
