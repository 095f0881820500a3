using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Amazon;
using Amazon.IdentityManagement;
using Amazon.IdentityManagement.Model;
using Amazon.Runtime;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Actions;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// The AWS Lambda action and the function list, against the stand-in's Lambda and IAM (which
    /// run a function's index.js with node): invoking a chosen function with the email's fields,
    /// the action's own script (role, create, update, left alone), and ListAvailableAwsLambdaFunctions.
    /// </summary>
    public class AwsLambdaTests : IDisposable
    {
        const string AccessKey = "AKIDLAMBDATEST";
        const string SecretKey = "secret/lambda+test";
        const string Region = "eu-west-1";

        readonly CloudStandInServer server = new CloudStandInServer();

        public AwsLambdaTests()
        {
            TestEnvironment.EnsureInitialized();
            string base_address = server.Start();
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", base_address);
            string keys = Path.Combine(server.data_folder, "files", "aws");
            Directory.CreateDirectory(keys);
            File.WriteAllText(Path.Combine(keys, "credentials.json"), "{\"" + AccessKey + "\": \"" + SecretKey + "\"}");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", null);
            server.Stop();
        }

        static ActionAwsLambda NewAction(int id)
        {
            return new ActionAwsLambda
            {
                id = id, name = "lambda rule " + id, enabled = true,
                aws_account_access_key = AccessKey, aws_account_secret_key = SecretKey, aws_region = Region
            };
        }

        static Email NewEmail(string subject, string from)
        {
            Email email = new Email();
            email.fields.SetValue(Email.UID_FIELD, Guid.NewGuid().ToString("N"));
            email.fields.SetValue(EmailFields.Subject, subject);
            email.fields.SetValue(EmailFields.From, from);
            return email;
        }

        /// <summary>Runs the action on the email as the pipeline does after its licence gate; returns the output it gave.</summary>
        static string Run(ActionAwsLambda action, Email email)
        {
            EmailProcessor.email_being_processed = email;
            ulong from = OutputHandler.GetLastKnownOutputId();
            try
            {
                action.Run();
            }
            finally
            {
                EmailProcessor.email_being_processed = null;
            }
            return string.Join("\n", OutputHandler.GetOutput(from).Select(o => o.Item2));
        }

        /// <summary>
        /// A function the account already has: made by another rule from its script, after the
        /// role was set up in IAM by hand (so the rule does not wait for a new role).
        /// </summary>
        static string CreateFunction(int owner_rule_id, string script)
        {
            using (var iam = new AmazonIdentityManagementServiceClient(new BasicAWSCredentials(AccessKey, SecretKey), RegionEndpoint.EUWest1))
                if (!iam.ListRoles(new ListRolesRequest()).Roles.Any(r => r.RoleName == "EmailParserBackendApiLambdaRole"))
                    iam.CreateRole(new CreateRoleRequest { RoleName = "EmailParserBackendApiLambdaRole", AssumeRolePolicyDocument = "{\"Version\": \"2012-10-17\", \"Statement\": []}" });
            ActionAwsLambda owner = NewAction(owner_rule_id);
            owner.js_script = script;
            Run(owner, NewEmail("set up", "owner@example.com"));
            return "ep_rule_" + owner_rule_id;
        }

        static LambdaFunctionInfo Function(string name)
        {
            return NewAction(1).GetAvailableFunctions().Single(f => f.name == name);
        }

        [Fact]
        public void InvokingAFunctionGivesItsAnswerAsFieldsAndShowsItsLog()
        {
            string orders = CreateFunction(7100, @"exports.handler = async (event) => {
                console.log('handling ' + event['#subject'][0]);
                return { order: event['#subject'][0].replace(/\D/g, ''), count: 3, tags: ['urgent', 7], sender: event['#from'], share: 2.5 };
            };");
            ActionAwsLambda action = NewAction(7101);
            action.run_js_script = false;
            action.function_name = orders;

            foreach (var sent in new[] { new { subject = "Order 17", from = "alice@example.com" }, new { subject = "Order 18", from = "bob@example.com" } })
            {
                Email email = NewEmail(sent.subject, sent.from);
                string output = Run(action, email);

                Assert.Contains("handling " + sent.subject, output);
                Assert.Equal(sent.subject.Substring(6), email.fields.GetValue("order"));
                Assert.Equal("3", email.fields.GetValue("count"));
                Assert.Equal(new List<string> { "urgent", "7" }, email.fields.GetValues("tags"));
                Assert.Equal(new List<string> { sent.from }, email.fields.GetValues("sender"));
                // A number with a fraction matches none of the value kinds the action takes.
                Assert.False(email.fields.ContainsFieldName("share"));
                Assert.Equal(sent.subject, email.fields.GetValue(EmailFields.Subject));
            }
        }

        [Theory]
        [InlineData("", SecretKey, Region, "You must choose an Aws lambda function")]
        [InlineData("no_such_function", SecretKey, Region, "Function not found: arn:aws:lambda:eu-west-1:")]
        [InlineData("ep_rule_7107", SecretKey, Region, "Lambda returned something we do not expect!")]
        [InlineData("ep_rule_7107", "not-the-secret", Region, "signature we calculated does not match")]
        [InlineData("ep_rule_7107", SecretKey, "eu-nowhere-9", "Unknown Aws region name eu-nowhere-9")]
        public void InvocationMistakesAreReportedAndAddNoFields(string function_name, string secret_key, string region, string expected)
        {
            CreateFunction(7107, "exports.handler = (event, context, callback) => callback(null, 'just text');");
            ActionAwsLambda action = NewAction(7102);
            action.run_js_script = false;
            action.function_name = function_name;
            action.aws_account_secret_key = secret_key;
            action.aws_region = region;
            Email email = NewEmail("Order 19", "carol@example.com");
            int fields_before = email.fields.GetFieldNames().Count;

            string output = Run(action, email);

            Assert.Contains(expected, output);
            Assert.Equal(fields_before, email.fields.GetFieldNames().Count);
        }

        [Fact]
        public void TheActionsOwnScriptIsCreatedThenUpdatedOnlyWhenItChanges()
        {
            ActionAwsLambda action = NewAction(7103);
            action.run_js_script = true;
            action.js_script = "exports.handler = async (event) => ({ shout: event['#subject'][0].toUpperCase(), version: 1 });";

            // First run: no role yet, so the role is made (and waited for), then the function.
            Email first = NewEmail("first run", "alice@example.com");
            string output = Run(action, first);
            Assert.Contains("No role, creating one...", output);
            Assert.Contains("Creating BE api AWS Lambda function", output);
            Assert.Equal("FIRST RUN", first.fields.GetValue("shout"));
            LambdaFunctionInfo created = Function("ep_rule_7103");
            Assert.StartsWith("Action: lambda rule 7103 Script:", created.description);

            // The same script again: the function is called as it stands.
            Email second = NewEmail("second run", "bob@example.com");
            output = Run(action, second);
            Assert.DoesNotContain("Updating Aws Lambda function", output);
            Assert.DoesNotContain("Creating BE api AWS Lambda function", output);
            Assert.Equal("SECOND RUN", second.fields.GetValue("shout"));
            Assert.Equal(created.code_sha_256, Function("ep_rule_7103").code_sha_256);

            // A changed script (callback style) replaces the code and the hash in the description.
            action.js_script = "exports.handler = (event, context, callback) => callback(null, { shout: event['#subject'][0] + '!', version: 2 });";
            Email third = NewEmail("third run", "carol@example.com");
            output = Run(action, third);
            Assert.Contains("Updating Aws Lambda function for script owned by rule (id=7103)", output);
            Assert.Equal("third run!", third.fields.GetValue("shout"));
            Assert.Equal("2", third.fields.GetValue("version"));
            LambdaFunctionInfo updated = Function("ep_rule_7103");
            Assert.NotEqual(created.code_sha_256, updated.code_sha_256);
            Assert.NotEqual(created.description, updated.description);

            // Another rule finds the role made above and creates its function at once.
            ActionAwsLambda other = NewAction(7104);
            other.js_script = action.js_script;
            output = Run(other, NewEmail("other rule", "dan@example.com"));
            Assert.DoesNotContain("No role", output);
            Assert.Contains("Creating BE api AWS Lambda function for script owned by this rule (id=7104)", output);
        }

        [Fact]
        public void TheServiceListsTheAccountsFunctionsAndReportsAWrongRegion()
        {
            CreateFunction(7108, "exports.handler = async () => ({});");
            CreateFunction(7109, "exports.handler = async () => ({ other: 1 });");
            Api.Service service = new Api.Service { settings_not_saved_flag = new ManualResetEvent(false) };
            ActionAwsLambda action = NewAction(7105);
            ActionEmpty not_lambda = new ActionEmpty { id = 7106 };
            service.AddItems(ListType.actions, new List<Item> { action, not_lambda }, -1);
            try
            {
                List<LambdaFunctionInfo> functions = service.ListAvailableAwsLambdaFunctions(7105);
                Assert.Equal(new[] { "ep_rule_7108", "ep_rule_7109" }, functions.Select(f => f.name).OrderBy(n => n).ToArray());
                Assert.Equal("arn:aws:lambda:eu-west-1:123456789012:function:ep_rule_7109", functions.Single(f => f.name == "ep_rule_7109").arn);
                Assert.StartsWith("Action: lambda rule 7108 Script:", functions.Single(f => f.name == "ep_rule_7108").description);
                Assert.All(functions, f => Assert.Equal(44, f.code_sha_256.Length));

                action.aws_region = "eu-nowhere-9";
                Assert.Equal("Unknown Aws region name eu-nowhere-9", Assert.Throws<FaultException>(() => service.ListAvailableAwsLambdaFunctions(7105)).Message);
                action.aws_region = "us-east-2";
                Assert.Empty(service.ListAvailableAwsLambdaFunctions(7105));
                action.aws_account_secret_key = "";
                Assert.Equal("You must fill Aws account CONFIGURATION", Assert.Throws<FaultException>(() => service.ListAvailableAwsLambdaFunctions(7105)).Message);
                Assert.Contains("is not a AWS lambda action", Assert.Throws<FaultException>(() => service.ListAvailableAwsLambdaFunctions(7106)).Message);
                Assert.Contains("was not found", Assert.Throws<FaultException>(() => service.ListAvailableAwsLambdaFunctions(7199)).Message);
            }
            finally
            {
                service.DeleteItems(new List<int> { 7105, 7106 });
            }
        }
    }
}
