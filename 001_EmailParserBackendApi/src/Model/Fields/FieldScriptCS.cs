/*
 * Extracts field values by compiling user-written C# in memory and running it on the text.
 * ParseSpecific compiles script and keeps a successful result in compiled_script until
 * OnFinishedProcessingABatchOfEmailsSpecific clears it. GetMatches creates the first exported type
 * whose direct base is ScriptBasedParser and that has a public parameterless constructor, and the
 * strings from its ExtractTextFrom become the values. While parsing, an AssemblyResolve handler
 * looks for requested assemblies among loaded ones and then in referenced_assemblies. Compile
 * errors and other exceptions turn into an Error result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.CodeDom.Compiler;
using MailBee.Mime;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EmailParserBackendApi.Model.Fields
{
    [Serializable]
    [DataContract]
	public class FieldScriptCS : Field
	{
		/// <summary>
		/// This is C# source compiled on first use; a change takes effect only once the cached
		/// assembly has been cleared.
		/// </summary>
		[DataMember]
		public string script;

		/// <summary>
		/// This caches the compiled script and is excluded from serialization; null means the next
		/// parse compiles.
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		private Assembly compiled_script;

		/// <summary>
		/// These are passed to the compiler as extra references and are tried, in order, by the
		/// assembly resolver.
		/// </summary>
		[DataMember]
		public List<string> referenced_assemblies = new List<string>();

		public FieldScriptCS() : base()
		{
		}

    	/// <summary>
    	/// Data contract deserialization skips initializers, so a missing list is recreated here.
    	/// </summary>
    	protected override void OnDeserializedSpecific()
		{
			if (referenced_assemblies == null)
				referenced_assemblies = new List<string>();
		}

		protected override FieldParsingResults ParseSpecific(string source_text, MailBee.Mime.AttachmentCollection attachments)
		{
			FieldParsingResults results = new FieldParsingResults();

			// The resolver stays attached for the whole compile-and-run step and is detached in
			// finally, even on error or early return.
			AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

			try
			{
				if (compiled_script == null)
				{
					compiled_script = CompileScript(script);
				}

				// This path gives an Error result with no message; compiler errors arrive instead
				// as an exception whose text the catch stores.
				if (compiled_script == null)
				{
					results.result_type = FieldParsingResults.ResultType.Error;
					return results; 
				}

				List<string> matches = GetMatches(compiled_script, source_text);

				if (matches != null)
				{
					foreach (string m in matches)
					{
						// Script output has no positions in the source text, so each value carries
						// null for its ranges.
						results.field_values.Add(new FieldParsingResults.TupleOfCapturedTextAndTextRanges(m, null));
					}
				}
				else
				{
					matches = new List<string>();
				}

				if (matches.Count == 0)
				{
					results.result_type = FieldParsingResults.ResultType.NoMatches;
				}
				else if (matches.Count == 1)
				{
					results.result_type = FieldParsingResults.ResultType.SingleMatch;
				}
				else
				{
					results.result_type = FieldParsingResults.ResultType.MultipleMatches;
				}
			}
			catch (System.Exception ex)
			{
				results.result_type = FieldParsingResults.ResultType.Error;
				results.error_message = ex.Message;
			}
			finally
			{
				AppDomain.CurrentDomain.AssemblyResolve -= ResolveAssembly;
			}

			return results;
		}

		/// <summary>
		/// The lookup order is the fixed name prefix, then loaded assemblies, then
		/// referenced_assemblies; null means not found.
		/// </summary>
		public static Assembly MyResolveEventHandler(object sender, ResolveEventArgs args, List<string> referenced_assemblies)
		{
			Assembly[] loaded_assemblies = AppDomain.CurrentDomain.GetAssemblies();

			string s = args.Name.ToUpper().Substring(0, args.Name.IndexOf(","));

			// Requests whose name begins with this fixed prefix are answered with the assembly
			// running this code.
			if (args.Name.StartsWith("scripting_3A1D0904-8EB4-41C8"))
			{
				return Assembly.GetExecutingAssembly();
			}

			foreach (Assembly loaded_assembly in loaded_assemblies)
			{
				// Matching is by prefix, so a request for FOO also accepts an already loaded
				// FOOBAR; the first hit in load order wins.
				if (loaded_assembly.FullName.ToUpper().StartsWith(s))
				{
					return loaded_assembly;
				}
			}

			foreach (string assembly_name in referenced_assemblies)
			{
				// Each referenced file is loaded in turn until one's name fits, so files listed
				// before the match get loaded too.
				Assembly a = Assembly.LoadFrom(assembly_name);

				if (a.FullName.ToUpper().StartsWith(s))
				{
					return a;
				}
			}

			return null;
		}

		private Assembly CompileScript(string code)
		{
			Microsoft.CSharp.CSharpCodeProvider compiler = new Microsoft.CSharp.CSharpCodeProvider();
			CompilerParameters parameters = new CompilerParameters();

			parameters.GenerateExecutable = false;
			// Nothing is written to disk; the assembly lives only in compiled_script.
			parameters.GenerateInMemory = true;

			// The running assembly is referenced so the script can use its types.
			parameters.ReferencedAssemblies.Add(Assembly.GetExecutingAssembly().Location);
			parameters.ReferencedAssemblies.Add("System.dll");
			parameters.ReferencedAssemblies.Add("System.dll");
			parameters.ReferencedAssemblies.Add("System.ServiceModel.dll");
			parameters.ReferencedAssemblies.Add("System.Web.dll");
			parameters.ReferencedAssemblies.Add("System.Net.Http.dll");
			parameters.ReferencedAssemblies.Add("System.Xml.dll");
			parameters.ReferencedAssemblies.Add("System.Xml.Linq.dll");
			// HtmlAgilityPack.dll is expected in the same folder as the running assembly.
			parameters.ReferencedAssemblies.Add(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "HtmlAgilityPack.dll"));

			foreach (string assembly_name in referenced_assemblies)
			{
				parameters.ReferencedAssemblies.Add(assembly_name);
			}

			CompilerResults results = compiler.CompileAssemblyFromSource(parameters, code);

			if (results.Errors.HasErrors == true)
			{
				string error_text = "";

				foreach (CompilerError error in results.Errors)
				{
					error_text = error_text + ".NET source code line " + error.Line.ToString() + ": " + error.ErrorText + "\n";
				}

				throw new System.Exception(error_text);
			}

			return results.CompiledAssembly;
		}

		private List<string> GetMatches(Assembly compiled_script, string source_text)
		{
			List<string> result = new List<string>();

			foreach (Type scriptType in compiled_script.GetExportedTypes())
			{
				// Only types whose direct base class is ScriptBasedParser count, and a type
				// deriving through an intermediate class is skipped. The first qualifying type in
				// GetExportedTypes order is the only one run.
				if (scriptType.BaseType == typeof(EmailParserBackendApi.ScriptingInterface.ScriptBasedParser))
				{
					ConstructorInfo constructor = scriptType.GetConstructor(Type.EmptyTypes);

					if (constructor != null && constructor.IsPublic == true)
					{
						EmailParserBackendApi.ScriptingInterface.ScriptBasedParser found_parser = constructor.Invoke(null) as EmailParserBackendApi.ScriptingInterface.ScriptBasedParser;

						if (found_parser != null)
						{
							try
							{
								// A null return from ExtractTextFrom is treated by ParseSpecific
								// as no matches.
								result = found_parser.ExtractTextFrom(source_text);
							}
							catch 
							{
								throw;
							}
							return result;
						}
					}
				}
			}

			return result;
		}

        public override void OnFinishedProcessingABatchOfEmailsSpecific()
		{
			try
			{
				// Clearing the cache makes the next parse recompile from script.
				compiled_script = null;
			}
			catch
			{
			}
		}

        protected override void DisposeSpecific()
        {
        }

		/// <summary>
		/// This instance wrapper lets the same delegate be added and removed while passing this
		/// field's referenced_assemblies.
		/// </summary>
		private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
		{
			return MyResolveEventHandler(sender, args, referenced_assemblies);
		}
	}
}
