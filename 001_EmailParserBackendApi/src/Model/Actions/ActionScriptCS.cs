/*
 * Compiles a user-supplied C# script in memory and runs each exported class that derives directly
 * from ScriptBasedAction against the email being processed. The compiled assembly is cached in
 * compiled_script until a batch ends. An AssemblyResolve handler, hooked on each run and unhooked
 * on dispose, helps the runtime find the script's referenced assemblies. Each script instance
 * receives the email as a System.Net.Mail message plus a collection of its fields. The fields the
 * script leaves behind replace the email's fields, and values that were not there before are
 * logged as injected. ActionGetAddedFields scans the script text for the field names it writes.
 */
using System;
using EmailParserBackendApi.InternalServices;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Xml.Serialization;

namespace EmailParserBackendApi.Model.Actions
{
[Serializable]
[DataContract]
public class ActionScriptCS : Action
{
public ActionScriptCS() { }

[DataMember]
public string script { get; set; } = "";

/// <summary>
/// Each entry is passed to the compiler as a reference. In the resolver it is also passed to
/// Assembly.LoadFrom, so there it is treated as a file path.
/// </summary>
[DataMember]
public List<string> referenced_assemblies { get; set; } = new List<string>();

/// <summary>
/// Not serialized. Holds the compiled script between runs within one batch.
/// </summary>
[XmlIgnore, IgnoreDataMember]
private Assembly compiled_script = null;

protected override void OnDeserializedSpecific()
{
    // Null values from deserialization are replaced by the same defaults the initializers give.
    if (referenced_assemblies == null) { referenced_assemblies = new List<string>(); }
    if (script == null) { script = ""; }
}

/// <summary>
/// Resolves a failed bind by short name. It looks first among the assemblies already loaded in the
/// domain, then among the configured referenced assemblies. It returns null when nothing matches,
/// so the bind fails as it would have without the handler.
/// </summary>
public static Assembly MyResolveEventHandler(object sender, ResolveEventArgs args, List<string> referenced_assemblies)
{
    // This handler is called only when the common language runtime tries to bind to the assembly and fails.
    //Retrieve the list of referenced assemblies in an array of Assembly.
    Assembly[] currentAssmblies = AppDomain.CurrentDomain.GetAssemblies();

    // Get the Name of the AssemblyName. For instance, in "AngleSharp, Version=0.1.0.0, Culture=neutral", this returns "AngleSharp"
    int comma_position = args.Name.IndexOf(",");
    // The name is upper-cased so the prefix checks below ignore case. When the name has no comma,
    // the whole name is used.
    string shortName = comma_position >= 0 ? args.Name.ToUpper().Substring(0, comma_position) : args.Name.ToUpper();

    // By default Request.CreateResponse is expected to be in the same dll as EmailParserBackendApi
    if (args.Name.StartsWith("System.Net.Http.Formatting")) { return Assembly.GetExecutingAssembly(); }

    // If an assembly with a shortName already exists, then use it immediately
    foreach (Assembly assembly in currentAssmblies)
    {
        // Prefix match on the upper-cased full name, for example short name ANGLESHARP against
        // "ANGLESHARP, VERSION=...".
        if (assembly.FullName.ToUpper().StartsWith(shortName))
        {
            return assembly;
        }
    }

    // If an assembly with a shortName has been provided in the list of assemblies to be loaded, then use it
    foreach (string referenced_assmeblly in referenced_assemblies)
    {
        // Loads each configured file in turn until one matches. Files loaded before the match stay
        // loaded, because assemblies cannot be unloaded from an AppDomain.
        Assembly assembly_matched = Assembly.LoadFrom(referenced_assmeblly);      
        if (assembly_matched.FullName.ToUpper().StartsWith(shortName))
        {
            return assembly_matched;
        }
    }
    return null;
}

protected override void RunSpecific()
{
    // Compiled lazily on the first run of a batch. Compile errors throw from here and are not
    // caught in this method.
    if (compiled_script == null)
    {
        compiled_script = CompileToAssembly(script);
    }

    // Event fires when Assembly.Load() fails. 
    AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(MyNeededResolveEventHandler);
    // Removing the handler first keeps at most one subscription for this instance. This works
    // because delegates to the same instance method compare equal.
    AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(MyNeededResolveEventHandler);

    foreach (Type potentialType in compiled_script.GetExportedTypes())
    {
        // Exclude structs and interfaces, only looking for classes with a base type ScriptBasedAction that can be instantiated
        if (potentialType.BaseType == typeof(ScriptingInterface.ScriptBasedAction))
        {
            // Only a public parameterless constructor is used; types without one are skipped.
            var potentialConstructor = potentialType.GetConstructor(Type.EmptyTypes);
            if (potentialConstructor != null && potentialConstructor.IsPublic)
            {
                var objectInstance = potentialConstructor.Invoke(null) as ScriptingInterface.ScriptBasedAction;
                // The script gets the email being processed (an email made only of fields has no message).
                System.Net.Mail.MailMessage email_for_script = InternalServices.ItemsStore.ConvertToSystemNetMailMessage(InternalServices.EmailProcessor.email_being_processed.mailbee_email ?? new MailBee.Mime.MailMessage());
                if (objectInstance != null)
                {
                    try
                    {
                        // Gives the script the email object itself, in addition to the copies
                        // passed to Run.
                        objectInstance.run_with_the_fields_from_this_email = InternalServices.EmailProcessor.email_being_processed;
                        // A copy taken before Run, so the values the script adds can be found
                        // afterwards.
                        NameValueCollection original_fields = new NameValueCollection(
                            InternalServices.EmailProcessor.email_being_processed.fields.ToNameValueCollection());
                        var fields_for_script = InternalServices.EmailProcessor.email_being_processed.fields.ToNameValueCollection();
                        objectInstance.Run(email_for_script, fields_for_script);

                        // The email's fields become whatever the script left in the collection, so
                        // values the script removed are gone as well.
                        InternalServices.EmailProcessor.email_being_processed.fields = new FieldValueList(fields_for_script);

                        // Now insert the injected fields:
                        FieldValueList injected_fields = new FieldValueList(NewlyInjectedFields(fields_for_script, original_fields));
                        // The table of injected fields is logged only when the script added
                        // something.
                        if (injected_fields.GetFieldNames().Count > 0)
                        {
                            InternalServices.OutputHandler.SendMessage
                                ("", OutputHandler.MessageType.general);
                            InternalServices.OutputHandler.SendMessage
                                ("Step 2: Newly Injected Fields by this ScriptCS: ", OutputHandler.MessageType.general);
                            InternalServices.OutputHandler.SendMessage
                                ("", OutputHandler.MessageType.table_extracted_fields, injected_fields, null, InternalServices.EmailProcessor.email_being_processed);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing script is only logged as an error, and the loop moves on to
                        // the next matching type.
                        InternalServices.OutputHandler.SendMessage(
                            e.Message, OutputHandler.MessageType.error);
                    }
                }
            }
        }
    }
}

/// <summary>
/// Lists values present after the script ran but not before; removed values are ignored. For
/// example, before Name=[a] and after Name=[a,b], City=[x] gives Name=b and City=x.
/// </summary>
private NameValueCollection NewlyInjectedFields(NameValueCollection after, NameValueCollection before)
{
    NameValueCollection injected_fields = new NameValueCollection();
    foreach (string key in after.Keys)
    {
        // A key that was unknown before the run contributes all of its values.
        if (before.GetValues(key) == null)
        {
            foreach (string value in after.GetValues(key))
            {
                injected_fields.Add(key, value);
            }
            continue;
        }

        foreach (string value in after.GetValues(key))
        {
            // A key that existed before contributes only the values it did not already have.
            if (new List<string>(before.GetValues(key)).Exists(x => x == value) == false)
            {
                injected_fields.Add(key, value);
            }
        }
    }
    return injected_fields;
}

private Assembly CompileToAssembly(string script)
{
    // The provider is disposed when compilation ends. The assembly is produced in memory rather
    // than written out as an executable.
    using (Microsoft.CSharp.CSharpCodeProvider c = new Microsoft.CSharp.CSharpCodeProvider())
    {
        System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters();

        cp.GenerateExecutable = false;
        cp.GenerateInMemory = true;
      
        // Referencing the running assembly lets the script use ScriptBasedAction and the other
        // types of this program.
        cp.ReferencedAssemblies.Add(Assembly.GetExecutingAssembly().Location);

        cp.ReferencedAssemblies.Add("System.dll");
        cp.ReferencedAssemblies.Add("System.Core.dll");
        // These three and System.IO.dll are facades, found in the runtime's Facades folder.
        cp.CompilerOptions = "-lib:\"" + System.IO.Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), "Facades") + "\"";
        cp.ReferencedAssemblies.Add("System.Linq.dll");
        cp.ReferencedAssemblies.Add("System.Text.RegularExpressions.dll");
        cp.ReferencedAssemblies.Add("System.IO.dll");
        cp.ReferencedAssemblies.Add("System.Collections.Specialized.dll");


        /// Add Assemblies referenced by each action
        if (referenced_assemblies != null)
        {
            // The action's own references are added after the fixed set. A missing one shows up as
            // a compile error.
            foreach (string an_assembly in referenced_assemblies)
            {
                cp.ReferencedAssemblies.Add(an_assembly);
            }
        }
        System.CodeDom.Compiler.CompilerResults cr = c.CompileAssemblyFromSource(cp, script);
        if (cr.Errors.HasErrors)
        {
            string ErrorMessage = "Error Compiling Expression: ";
            // All errors are joined into one message with their line numbers. CS1503 errors also
            // get a hint about missing references.
            foreach (System.CodeDom.Compiler.CompilerError ce in cr.Errors)
            {
                ErrorMessage += "Line: " + ce.Line.ToString() + ": " + ce.ErrorText + Environment.NewLine;
                if (ce.ErrorNumber.Equals("CS1503"))
                {
                    ErrorMessage += "Hint: The error 'CS1503' is typically caused when a referenced assemblies is missing. Every referenced assembly must be defined in the Field/Script explicitly.";
                }
            }
            throw new Exception(ErrorMessage);
        }
        return cr.CompiledAssembly;
    }
}
/// <summary>
/// Instance wrapper that lets the static resolver see this action's referenced assemblies. Being an
/// instance method also lets the -= in RunSpecific and DisposeSpecific match the earlier +=.
/// </summary>
private Assembly MyNeededResolveEventHandler(object sender, ResolveEventArgs args)
{
    return MyResolveEventHandler(sender, args, this.referenced_assemblies);
}

public override List<string> ActionGetAddedFields()
{
    List<string> fields_written_in_the_script = new List<string>();

    // Matches field names used as indexers on run_with_the_fields_from_this_email.fields, written
    // either as a plain quoted literal or in a multi-quote form. Case is ignored in the
    // surrounding text.
    string pattern = @"run_with_the_fields_from_this_email\.fields\s*\[\s*((""(?<fieldname>[^""]*?)"")|((""""){2}(?<fieldname>\S+)(\r\n)*""""{2}))\s*\]";

    Regex rg = new Regex(pattern, RegexOptions.IgnoreCase);

    Match n = rg.Match(this.script);
    while (n.Success)
    {
        string fieldname = n.Groups["fieldname"].Value;
        // Duplicates are dropped with a case-sensitive comparison, keeping the order in which
        // names first appear. For example, two writes to "Total" yield one entry.
        if (fields_written_in_the_script.Exists(x => x == fieldname) == false)
        {
            fields_written_in_the_script.Add(fieldname);
        }
        n = n.NextMatch();
    }

    return fields_written_in_the_script;
}

public override void OnFinishedProcessingABatchOfEmailsSpecific()
{
    try
    {
        // Dropping the cache makes the next batch compile the current script again.
        this.compiled_script = null;
    }
    catch { }
}

public override void OnFinishedProcessingAnEmailSpecific()
{
}
protected override void DisposeSpecific()
{
    // Unhooks the resolver so the domain stops calling into this action after disposal.
    AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(MyNeededResolveEventHandler);
}
}
}
