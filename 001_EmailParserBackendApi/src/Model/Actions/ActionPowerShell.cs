using System;
using EmailParserBackendApi.InternalServices;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace EmailParserBackendApi.Model.Actions
{
    /// <summary>This is an action for running a PowerShell script</summary>
    [Serializable]
    [DataContract]
    public class ActionPowerShell : Action
    {

        /// <summary>A PowerShell scrip that might contain placeholders for variable values</summary>
        [DataMember]
        public string script_content { get; set; }

        /// <summary>Default constructor</summary>
        public ActionPowerShell() { }

        /// <summary>This function is automatically called after the action object has been deserialized</summary>
        protected override void OnDeserializedSpecific()
        {
            if( this.script_content == null)
                this.script_content = "";
        }

        /// <summary>This function is ran when the action should be executed</summary>
        protected override void RunSpecific()
        {
            // Field values are inserted into the script as plain text, with no escaping.
            string script_content_processed = this.ReplacePlaceHoldersWithFieldValues(this.script_content, EmailProcessor.email_being_processed.fields);
            // GetTempFileName creates an empty file to reserve a unique name. It is deleted and
            // ".ps1" is appended because powershell.exe -File only runs files with that extension.
            // This way the file without the extension is not left behind.
            string temp_filename = Path.GetTempFileName();
            File.Delete(temp_filename);
            string script_filename = temp_filename + ".ps1";
            File.WriteAllText(script_filename, script_content_processed);
            System.Diagnostics.Process process_to_run = new Process();
            process_to_run.StartInfo.FileName = "powershell.exe";
            process_to_run.StartInfo.Arguments = "-File \"" + script_filename + "\"";
            // Redirecting output requires UseShellExecute to be false, which is set below.
            process_to_run.StartInfo.RedirectStandardOutput = true;
            process_to_run.StartInfo.RedirectStandardError = true;
            process_to_run.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process_to_run.StartInfo.UseShellExecute = false;
            process_to_run.StartInfo.CreateNoWindow = true;
            // PowerShell 7 writes its messages with terminal colour codes unless NO_COLOR is set.
            process_to_run.StartInfo.EnvironmentVariables["NO_COLOR"] = "1";
            // Standard output and standard error both go to the same message stream, so error
            // lines are not marked as errors.
            process_to_run.OutputDataReceived += (sender, args) =>
            {
                if (args.Data != null)
                    OutputHandler.SendMessage(args.Data);
            };
            process_to_run.ErrorDataReceived += (sender, args) =>
            {
                if (args.Data != null)
                    OutputHandler.SendMessage(args.Data);
            };
            OutputHandler.SendMessage("Starting external executable "+ script_filename);
            bool process_start_succes = process_to_run.Start();
            // Read the output stream first and then wait.
            process_to_run.BeginOutputReadLine();
            process_to_run.BeginErrorReadLine();
            // 300000 ms is 5 minutes. On timeout the process is killed and the run fails.
            if (process_to_run.WaitForExit(300000) == false)
            {
                process_to_run.Kill();
                throw new TimeoutException("run specified executable has run more than 5 minutes. It is automatically shut down");
            }
            // Waits for the output readers to deliver the last lines.
            process_to_run.WaitForExit();
            // The script file is deleted only after the process has exited and its output has been
            // read.
            File.Delete(script_filename);
        }

        /// <summary>
        /// This function needs to return a list that contains all the fields that are added
        /// by the action.
        /// Not implemented for this function, as it is unknown
        /// </summary>
        public override List<string> ActionGetAddedFields()
        {
            return new List<string>();
        }

        /// <summary>This function is called when the action has finished being used as part of all currently found emails in an mailbox folder</summary>
        public override void OnFinishedProcessingABatchOfEmailsSpecific() { }

        /// <summary>This function is called when the action has finished being used as part of the processing of an entire email</summary>
        public override void OnFinishedProcessingAnEmailSpecific() { }

        /// <summary>This function is called by the .Dispose() function dependent on which type the object has.
        /// This Specific type handles any cleanup needed for a specific type</summary>
        protected override void DisposeSpecific() { }
    }
}
