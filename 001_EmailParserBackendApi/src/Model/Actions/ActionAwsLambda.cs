/*
 * Runs an email rule step by invoking an AWS Lambda function with the current email's fields as
 * JSON, then copies the key/value pairs it returns back into that email as fields. When
 * run_js_script is set, the function belongs to this action and is named from the prefix plus the
 * action id. Before invoking it, RunSpecific asks GetLambdaFunctionStatus whether it is missing or
 * stale, then either creates it (finding or creating an IAM role first) or uploads the new code
 * and description. A function is stale when the SHA-256 of js_script differs from the hash stored
 * in its description at the last deploy. Otherwise the user-chosen function_name is invoked as it
 * is.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Amazon;
using Amazon.Lambda;
using Amazon.Runtime;
using Newtonsoft.Json;
using Amazon.Lambda.Model;
using System.Threading;
using Amazon.IdentityManagement;
using System.Linq;
using EmailParserBackendApi.InternalServices;
using Amazon.IdentityManagement.Model;
using System.IO;
using System.Security.Cryptography;
using System.IO.Pipes;
using System.IO.Compression;
using Newtonsoft.Json.Linq;

namespace EmailParserBackendApi.Model.Actions
{
    [Serializable]
    [DataContract]
    public class ActionAwsLambda : Action
    {
        /// <summary>
        /// Used with the secret key to build the BasicAWSCredentials for every Lambda and IAM
        /// client here; if either is empty or whitespace, RunSpecific and GetAvailableFunctions
        /// throw before any call is made.
        /// </summary>
        [DataMember]
        public string aws_account_access_key { get; set; } = "";
        [DataMember]
        public string aws_account_secret_key { get; set; } = "";
        /// <summary>
        /// System name handed to RegionEndpoint.GetBySystemName, for example "us-east-1"; names the
        /// SDK does not know come back with DisplayName "Unknown" and are rejected.
        /// </summary>
        [DataMember]
        public string aws_region { get; set; } = "";
        /// <summary>
        /// Only read when run_js_script is false; it then must be non-blank and is invoked without
        /// any deploy step.
        /// </summary>
        [DataMember]
        public string function_name { get; set; } = "";
        /// <summary>
        /// True means js_script is deployed to, and run from, a function owned by this action
        /// rather than function_name.
        /// </summary>
        [DataMember]
        public bool run_js_script { get; set; } = true;
        /// <summary>
        /// Packaged as index.js; since the handler is set to index.handler, the script must export
        /// a function named handler.
        /// </summary>
        [DataMember]
        public string js_script { get; set; } = "";

        /// <summary>
        /// Name prefix of the functions the action owns, and the markers of its description. The
        /// script marker is 8 characters long: the hash follows it.
        /// </summary>
        private const string g_LambdaFunctionPrefix = "ep_rule_";
        /// <summary>
        /// Descriptions are built as "Action: &lt;rule name&gt; Script:&lt;hash&gt;", so a rule
        /// named "Invoices" gives "Action: Invoices Script:" followed by the base64 hash.
        /// </summary>
        private const string g_LambdaFunctionPropertyAction = "Action: ";
        /// <summary>
        /// GetHashFromDescription searches for the last occurrence, so a rule name that itself
        /// contains " Script:" still yields the hash.
        /// </summary>
        private const string g_LambdaFunctionPropertyScript = " Script:";

        public ActionAwsLambda() : base()
        {

        }

        /// <summary>
        /// Order is: validate settings, deploy or refresh the owned function if needed, invoke it
        /// synchronously, parse the JSON object it returns, then write the resulting fields into
        /// the email being processed.
        /// </summary>
        protected override void RunSpecific()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(aws_account_access_key) || string.IsNullOrWhiteSpace(aws_account_secret_key))
                    throw new Exception("You must fill Aws account CONFIGURATION");

                if (string.IsNullOrWhiteSpace(aws_region))
                    throw new Exception("You must choose an Aws region");

                // A function name is only required when no script is deployed, since the owned
                // function's name is derived from the id.
                if (!run_js_script)
                {
                    if (string.IsNullOrWhiteSpace(function_name))
                        throw new Exception(@"You must choose an Aws lambda function and you did not choose any");
                }

                // First Run the script to create, update, etc if we need to
                string lambdaFunctionName;
                if (run_js_script)
                {
                    // DO_NOTHING has no case, so an up-to-date function is invoked straight away
                    // without touching IAM or the code.
                    switch (GetLambdaFunctionStatus())
                    {
                        case LambdaEditLogic.CREATE_FUNCTION:
                            // First check if we have a Role and if not create that
                            Role lambdaRole = GetDefaultRoleForLambda();
                            // The role is only looked up on the create path; updates keep whatever
                            // role the existing function already has.
                            if (lambdaRole == null)
                            {
                                // Create it
                                EmailParserBackendApi.InternalServices.OutputHandler.SendMessage($"No role, creating one...", OutputHandler.MessageType.general);

                                // SetupDefaultRoleForLambda repeats the lookup, so it still
                                // returns the existing role if one appeared in between.
                                lambdaRole = SetupDefaultRoleForLambda();

                                // Wait 15 seconds for the role to be usable by ALS.
                                Thread.Sleep(15000);
                            }

                            OutputHandler.SendMessage($"Creating BE api AWS Lambda function for script owned by this rule (id={id}).", OutputHandler.MessageType.general);

                            // Returns only after the new function has left the Pending state, so
                            // the invoke below does not hit a function that is still being
                            // created.
                            CreateLambdaFunctionForThisAction(lambdaRole);

                            break;

                        case LambdaEditLogic.UPDATE_FUNCTION:
                            OutputHandler.SendMessage($"Updating Aws Lambda function for script owned by rule (id={id}).", OutputHandler.MessageType.general);

                            // Uploads the new zip and then rewrites the description with the new
                            // hash, so the next run sees the function as current.
                            UpdateLambdaFunctionForThisAction();

                            break;
                    }

                    // The script has been edited and probably created as well so get the function name that we
                    // need to actually call to see it work
                    lambdaFunctionName = g_LambdaFunctionPrefix + this.id.ToString();

                }
                else lambdaFunctionName = function_name;

                // The region is checked again here because the non-script path reaches this point
                // without any earlier AWS call.
                RegionEndpoint awsRegionEndpoint = RegionEndpoint.GetBySystemName(aws_region);
                if (awsRegionEndpoint.DisplayName.Equals("Unknown"))
                    throw new Exception("Unknown Aws region name " + aws_region);

                AWSCredentials awsCredentials = new BasicAWSCredentials(aws_account_access_key, aws_account_secret_key);
                InvokeResponse invokeResponse;
                // The client is disposed once Invoke returns; the response and its payload stream
                // stay usable afterwards.
                using (AmazonLambdaClient lambdaClient = new AmazonLambdaClient(awsCredentials, awsRegionEndpoint))
                {
                    OutputHandler.SendMessage($"Calling Aws Lambda function {lambdaFunctionName}", OutputHandler.MessageType.general);

                    // Call the function with the current email
                    InvokeRequest invokeRequest = new InvokeRequest();
                    invokeRequest.FunctionName = lambdaFunctionName;
                    // RequestResponse waits for the function to finish and return its result;
                    // LogType.Tail asks Lambda to include the end of the execution log,
                    // base64-encoded, in LogResult.
                    invokeRequest.InvocationType = InvocationType.RequestResponse;
                    invokeRequest.LogType = LogType.Tail;
                    // The request body is the current email's fields serialized as a JSON string,
                    // which the handler receives as its event.
                    invokeRequest.Payload = EmailProcessor.email_being_processed.fields.GetAsJsonString();
                    invokeResponse = lambdaClient.Invoke(invokeRequest);
                }

                // Show logs if we have any
                if (invokeResponse.LogResult != null)
                {
                    // LogResult is base64 text, so it is decoded to bytes and shown as UTF-8.
                    byte[] bytes = Convert.FromBase64String(invokeResponse.LogResult);
                    OutputHandler.SendMessage($"{Encoding.UTF8.GetString(bytes)}", OutputHandler.MessageType.general);
                }

                // Now get the payload, user should return fields in some way from the JS script
                Dictionary<string, object> payload = null;
                string _payload_result = "";
                // A parse failure does not abort the action: payload stays null, no fields are
                // added, and the empty field table is still shown below.
                try
                {
                    _payload_result = Encoding.UTF8.GetString(invokeResponse.Payload.ToArray());
                    // Only a top-level JSON object fits a Dictionary, so a returned array, string
                    // or number throws here and is reported in the catch.
                    payload = JsonConvert.DeserializeObject<Dictionary<string, object>>(_payload_result);
                }
                catch (Exception)
                {
                    OutputHandler.SendMessage($"Lambda returned something we do not expect!", OutputHandler.MessageType.error);
                    OutputHandler.SendMessage($"Lambda functons have to return a JSON string that we can use to inject fields from", OutputHandler.MessageType.error);
                    OutputHandler.SendMessage($", example - return {{ \"first_name\":\"somedude\", \"message\":\"hello there\"}} to create 2 new fields", OutputHandler.MessageType.error);
                    // An empty payload string means the function returned nothing usable, which
                    // gets its own message instead of an echo of the data.
                    if (string.IsNullOrEmpty(_payload_result))
                        OutputHandler.SendMessage($"Nothing was returned from this function. Check your function for errors!", OutputHandler.MessageType.error);
                    else
                    {
                        OutputHandler.SendMessage($"Lambda functon returned this data as the payload instead - ", OutputHandler.MessageType.error);
                        OutputHandler.SendMessage($"{_payload_result}", OutputHandler.MessageType.error);
                    }
                }

                // Turn the payload into something we can use
                FieldValueList fields = new FieldValueList();
                if (payload != null)
                {
                    foreach (string key in payload.Keys)
                    {
                        object value = payload[key];

                        // Json.NET gives strings as string, integers as long and arrays as JArray;
                        // values that match no branch here, such as floats, booleans, nested
                        // objects or null, add nothing for their key.
                        if (value is string)
                            fields.AddValue(key, value as string);
                        else if (value is int)
                            fields.AddValue(key, ((int)value).ToString());
                        else if (value is long)
                            fields.AddValue(key, ((long)value).ToString());
                        else if (value is string[])
                            fields.AddValues(key, new List<string>(value as string[]));
                        else if(value is JArray)
                        {
                            JArray jArray = value as JArray;
                            foreach(var objValue in jArray)
                                fields.AddValue(key, objValue.ToString());
                        }
                    }
                }

                // Release the payload stream
                invokeResponse.Payload.Dispose();

                // Now save the fields back into the email that we are running against
                foreach (var fieldName in fields.GetFieldNames())
                    EmailProcessor.email_being_processed.fields.SetValues(fieldName, fields.GetValues(fieldName));

                // Show the fields extracted
                OutputHandler.SendMessage("Saving output from Aws lambda as the following field values", OutputHandler.MessageType.general);
                // Renders the fields taken from the payload as a table, alongside the email they
                // were saved into.
                OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields, fields, null, EmailProcessor.email_being_processed);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Result of comparing the owned function's stored script hash with js_script, and the step
        /// RunSpecific takes for each case.
        /// </summary>
        enum LambdaEditLogic
        {
            DO_NOTHING,
            CREATE_FUNCTION,
            UPDATE_FUNCTION
        }

        /// <summary>
        /// Lists every function in the region, then picks CREATE_FUNCTION when none has the owned
        /// name, DO_NOTHING when it exists and its description hash equals the hash of js_script,
        /// and UPDATE_FUNCTION otherwise.
        /// </summary>
        LambdaEditLogic GetLambdaFunctionStatus()
        {
            List<LambdaFunctionInfo> functions = GetAvailableFunctions();

            // See if we have a function created, if not, create it
            string functionName = g_LambdaFunctionPrefix + this.id.ToString();
            if (!functions.Exists(delegate (LambdaFunctionInfo info)
            {
                return info.name.Equals(functionName);
            }))
                return LambdaEditLogic.CREATE_FUNCTION;

            // If we made up to here, the lambda function exists. The question then is - is it up to date?
            // We have two ways to do this
            // 1. Upon create, add the script have to the description of the function and
            //    then if they are different, we know we need to update
            // 2. Always recreate every time (just do a number one)

            string js_script_has = "";
            // The value compared against the description is the base64 SHA-256 of the script; a
            // blank script is compared as a fixed text instead.
            if (!string.IsNullOrWhiteSpace(js_script))
                js_script_has = GetSha256HashAsString(js_script);
            else
                js_script_has = "js_script was empty";
            if (functions.Exists(delegate (LambdaFunctionInfo info)
            {
                // The name test is repeated so that the hash comparison is made only against the
                // owned function's description.
                return info.name.Equals(functionName) && GetHashFromDescription(info.description).Equals(js_script_has);
            }))
                return LambdaEditLogic.DO_NOTHING;

            return LambdaEditLogic.UPDATE_FUNCTION;
        }

        /// <summary>
        /// Builds the zip, creates the function with the given role's ARN and a description that
        /// carries the script hash, then blocks until Lambda reports it is no longer Pending.
        /// </summary>
        void CreateLambdaFunctionForThisAction(Role lamdaV2Role)
        {
            // First create a Zip file with the javascript in it
            MemoryStream zipMemoryBuffer = CreateLambdaFunctionZipPackage();

            // Now set each param for the function we want to create
            CreateFunctionRequest createFunctionRequest = new CreateFunctionRequest();
            var code = new FunctionCode();
            createFunctionRequest.FunctionName = g_LambdaFunctionPrefix + this.id.ToString();
            createFunctionRequest.Description = GetFunctionDescription();
            createFunctionRequest.Runtime = Runtime.Nodejs;
            createFunctionRequest.PackageType = PackageType.Zip;
            createFunctionRequest.Code = new FunctionCode();
            createFunctionRequest.Code.ZipFile = zipMemoryBuffer;
            // The role passed in comes from GetDefaultRoleForLambda or SetupDefaultRoleForLambda,
            // so it trusts the Lambda service.
            createFunctionRequest.Role = lamdaV2Role.Arn;
            createFunctionRequest.Runtime = Runtime.Nodejs12X;
            // The file name index.js inside the zip and the exported handler name together make up
            // this value.
            createFunctionRequest.Handler = "index.handler";

            // Connect the client to the region and credentials we want

            RegionEndpoint awsRegionEndpoint = RegionEndpoint.GetBySystemName(aws_region);
            if (awsRegionEndpoint.DisplayName.Equals("Unknown"))
                throw new Exception("Unknown Aws region name " + aws_region);

            AWSCredentials awsCredentials = new BasicAWSCredentials(aws_account_access_key, aws_account_secret_key);
            using (AmazonLambdaClient awsLamdaClient = new AmazonLambdaClient(awsCredentials, awsRegionEndpoint))
            {
                awsLamdaClient.CreateFunction(createFunctionRequest);

                // A new function cannot be invoked until it leaves the pending state
                GetFunctionConfigurationRequest getFunctionConfigurationRequest = new GetFunctionConfigurationRequest();
                getFunctionConfigurationRequest.FunctionName = createFunctionRequest.FunctionName;
                // Polls once per second; the loop ends as soon as State is anything other than
                // Pending, whether Active or Failed.
                while (awsLamdaClient.GetFunctionConfiguration(getFunctionConfigurationRequest).State == State.Pending)
                    Thread.Sleep(1000);
            }

            // The zip buffer is released only after CreateFunction has read it.
            zipMemoryBuffer.Dispose();
        }

        /// <summary>
        /// Returns the role named EmailParserBackendApiLambdaRole from the ListRoles pages, or
        /// null when none of them contains it.
        /// </summary>
        Role GetDefaultRoleForLambda()
        {
            BasicAWSCredentials awsCredentials = new BasicAWSCredentials(aws_account_access_key, aws_account_secret_key);

            // Get region for the lambda service
            RegionEndpoint awsRegionEndpoint = RegionEndpoint.GetBySystemName(aws_region);
            if (awsRegionEndpoint.DisplayName.Equals("Unknown"))
                throw new Exception("Unknown Aws region name " + aws_region);

            // Connect the IAM management service so we can look up the role
            using (AmazonIdentityManagementServiceClient awsIamManagementClient = new AmazonIdentityManagementServiceClient(awsCredentials, awsRegionEndpoint))
            {
                ListRolesRequest listRolesRequest = new ListRolesRequest();
                Role foundRole = null;
                do
                {
                    var response = awsIamManagementClient.ListRoles(listRolesRequest);
                    // Pages are searched in order and the loop stops at the first page holding the
                    // role, so later pages are not fetched.
                    foundRole = response.Roles.FirstOrDefault(r => r.RoleName.Equals("EmailParserBackendApiLambdaRole"));
                    // A marker is only carried forward when the page says it is truncated; a null
                    // marker ends the loop.
                    listRolesRequest.Marker = response.IsTruncated == true ? response.Marker : null;
                } while (foundRole == null && !string.IsNullOrEmpty(listRolesRequest.Marker));
                return foundRole;
            }
        }

        /// <summary>
        /// Returns the existing EmailParserBackendApiLambdaRole if paging finds one; otherwise it
        /// creates that role with a trust policy and returns the new role.
        /// </summary>
        Role SetupDefaultRoleForLambda()
        {
            // Trust policy only: it lets the Lambda service assume the role and grants no
            // permissions itself.
            string lambdaExecPolicyDocument = @"{
            ""Version"": ""2012-10-17"",
            ""Statement"": [
            {
                ""Effect"": ""Allow"",
                ""Principal"": {
                ""Service"": ""lambda.amazonaws.com""
                },
                ""Action"": ""sts:AssumeRole""
            }
            ]
            }";

            // Create the role that the function will use (give it some permissions)
            // In this case - none, but ok
            BasicAWSCredentials awsCredentials = new BasicAWSCredentials(aws_account_access_key, aws_account_secret_key);

            // Get region for the lambda service
            RegionEndpoint awsRegionEndpoint = RegionEndpoint.GetBySystemName(aws_region);
            if (awsRegionEndpoint.DisplayName.Equals("Unknown"))
                throw new Exception("Unknown Aws region name " + aws_region);

            // Connect the IAM management service so we can create the role
            using (AmazonIdentityManagementServiceClient awsIamManagementClient = new AmazonIdentityManagementServiceClient(awsCredentials, awsRegionEndpoint))
            {
                ListRolesRequest listRolesRequest = new ListRolesRequest();
                Role foundRole = null;
                do
                {
                    var response = awsIamManagementClient.ListRoles(listRolesRequest);
                    foundRole = response.Roles.FirstOrDefault(r => r.RoleName.Equals("EmailParserBackendApiLambdaRole"));
                    listRolesRequest.Marker = response.IsTruncated == true ? response.Marker : null;
                } while (foundRole == null && !string.IsNullOrEmpty(listRolesRequest.Marker));

                // The role is created only when no page contained it, so repeated calls do not try
                // to create a duplicate.
                if (foundRole == null)
                {
                    CreateRoleRequest createLambdaRoleRequest = new CreateRoleRequest();
                    createLambdaRoleRequest.RoleName = "EmailParserBackendApiLambdaRole";
                    createLambdaRoleRequest.Description = "Created by email parser backend api";
                    createLambdaRoleRequest.AssumeRolePolicyDocument = lambdaExecPolicyDocument;

                    CreateRoleResponse createRoleResponse = awsIamManagementClient.CreateRole(createLambdaRoleRequest);
                    foundRole = createRoleResponse.Role;
                }

                return foundRole;
            }
        }

        string GetFunctionDescription()
        {
            // The description is rebuilt on both create and update, so the stored hash always
            // reflects the js_script deployed at that moment.
            return g_LambdaFunctionPropertyAction + this.name + g_LambdaFunctionPropertyScript + GetSha256HashAsString(js_script);
        }

        string GetHashFromDescription(string functionDescription)
        {
            // Example: in "Action: A Script:xyz=" the marker starts at index 9, so the hash is the
            // substring from index 17, "xyz=".
            int start = functionDescription.LastIndexOf(g_LambdaFunctionPropertyScript);
            // When the marker is missing, "" is returned, which never equals a real hash, so such
            // a function is treated as needing an update.
            if (start < 0 || start + 8 > functionDescription.Length)
                return "";
            return functionDescription.Substring(start + 8);
        }

        string GetSha256HashAsString(string value)
        {
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
                return Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(value)));
        }

        /// <summary>
        /// Returns an in-memory zip with a single entry, index.js, holding js_script; the caller
        /// owns and disposes the stream.
        /// </summary>
        MemoryStream CreateLambdaFunctionZipPackage()
        {
            MemoryStream ms = new MemoryStream();

            // Connect to the zip file
            using (ZipArchive zipArchive = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                // Setup the output file
                ZipArchiveEntry zipArchiveEntry = zipArchive.CreateEntry(@"index.js");
                // The writer must be disposed before the archive closes, so the entry's data is
                // flushed into it first.
                using (StreamWriter writer = new StreamWriter(zipArchiveEntry.Open()))
                {
                    // Setup the output file to be the script generated by the rule
                    using (StringReader reader = new StringReader(js_script))
                        writer.Write(reader.ReadToEnd());
                }

            }

            return ms;
        }

        /// <summary>
        /// Uploads a fresh zip to the owned function, waits for that code update to finish, then
        /// sets the description to carry the new script hash.
        /// </summary>
        void UpdateLambdaFunctionForThisAction()
        {
            BasicAWSCredentials awsCredentials = new BasicAWSCredentials(aws_account_access_key, aws_account_secret_key);
            RegionEndpoint awsRegionEndpoint = RegionEndpoint.GetBySystemName(aws_region);
            if (awsRegionEndpoint.DisplayName.Equals("Unknown"))
                throw new Exception("Unknown Aws region name " + aws_region);

            using (AmazonLambdaClient awsLamdaClient = new AmazonLambdaClient(awsCredentials, awsRegionEndpoint))
            {
                using (MemoryStream zipMemoryBuffer = CreateLambdaFunctionZipPackage())
                {
                    // First update the code
                    string lambdaFunctionName = g_LambdaFunctionPrefix + this.id.ToString();

                    UpdateFunctionCodeRequest updateFunctionCodeRequest = new UpdateFunctionCodeRequest();
                    var code = new FunctionCode();
                    updateFunctionCodeRequest.FunctionName = lambdaFunctionName;
                    updateFunctionCodeRequest.ZipFile = zipMemoryBuffer;
                    awsLamdaClient.UpdateFunctionCode(updateFunctionCodeRequest);

                    // The configuration cannot change while the code update is still in progress
                    GetFunctionConfigurationRequest getFunctionConfigurationRequest = new GetFunctionConfigurationRequest();
                    getFunctionConfigurationRequest.FunctionName = lambdaFunctionName;
                    // Lambda rejects a configuration change while the code update is still
                    // running, so this polls once per second until LastUpdateStatus leaves
                    // InProgress.
                    while (awsLamdaClient.GetFunctionConfiguration(getFunctionConfigurationRequest).LastUpdateStatus == LastUpdateStatus.InProgress)
                        Thread.Sleep(1000);

                    // Now update the description so it carries the new script hash
                    UpdateFunctionConfigurationRequest updateFunctionConfigurationRequest = new UpdateFunctionConfigurationRequest();
                    updateFunctionConfigurationRequest.FunctionName = lambdaFunctionName;
                    updateFunctionConfigurationRequest.Description = GetFunctionDescription();
                    var resp = awsLamdaClient.UpdateFunctionConfiguration(updateFunctionConfigurationRequest);
                }
            }
        }

        public override List<string> ActionGetAddedFields()
        {
            return new List<string>();
        }

        protected override void OnDeserializedSpecific()
        {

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

        /// <summary>
        /// Checks the same settings as RunSpecific, then gathers every page of ListFunctions into
        /// name, description, ARN and code hash records.
        /// </summary>
        public List<LambdaFunctionInfo> GetAvailableFunctions()
        {
            if (string.IsNullOrWhiteSpace(aws_account_access_key) || string.IsNullOrWhiteSpace(aws_account_secret_key))
                throw new Exception("You must fill Aws account CONFIGURATION");

            if (string.IsNullOrWhiteSpace(aws_region))
                throw new Exception("You must choose an Aws region");

            // Create account credentials first
            AWSCredentials awsCredentials = new BasicAWSCredentials(aws_account_access_key, aws_account_secret_key);

            RegionEndpoint awsRegionEndpoint = RegionEndpoint.GetBySystemName(aws_region);
            if (awsRegionEndpoint.DisplayName.Equals("Unknown"))
                throw new Exception("Unknown Aws region name " + aws_region);

            // Create client to get a list of functions
            AmazonLambdaClient awsLambdaClient = new AmazonLambdaClient(awsCredentials, awsRegionEndpoint);
            // Every page of the ListFunctions results is considered.
            List<FunctionConfiguration> listFunctionConfiguration = new List<FunctionConfiguration>();
            ListFunctionsRequest listFunctionsRequest = new ListFunctionsRequest();
            do
            {
                ListFunctionsResponse listFunctionsResponse = awsLambdaClient.ListFunctions(listFunctionsRequest);
                listFunctionConfiguration.AddRange(listFunctionsResponse.Functions);
                // NextMarker is null or empty on the last page, which ends the loop.
                listFunctionsRequest.Marker = listFunctionsResponse.NextMarker;
            } while (!string.IsNullOrEmpty(listFunctionsRequest.Marker));
            List<LambdaFunctionInfo> functionInfo = new List<LambdaFunctionInfo>();
            foreach (FunctionConfiguration functionConfiguration in listFunctionConfiguration)
            {
                LambdaFunctionInfo function = new LambdaFunctionInfo();
                function.name = functionConfiguration.FunctionName;
                function.description = functionConfiguration.Description;
                function.arn = functionConfiguration.FunctionArn;
                // This is Lambda's own hash of the deployment package, separate from the script
                // hash kept in the description.
                function.code_sha_256 = functionConfiguration.CodeSha256;
                functionInfo.Add(function);
            }

            return functionInfo;
        }
    }
}
