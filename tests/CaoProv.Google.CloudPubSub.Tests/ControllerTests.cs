using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace CaoProv.Google.CloudPubSub.Tests
{
    public class ControllerTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates the file empty. That is enough for Connect with CredentialType=0
        /// as these tests call it; the missing-file case appends ".missing" to get a path that does
        /// not exist.
        /// </summary>
        private readonly string _keyFile = Path.GetTempFileName();

        private string Option(string extra = "")
        {
            // The extra text is appended as is, so it must start with its own comma, as in
            // ",UseProxy=yes".
            return $"CredentialType=0,CredentialFile={this._keyFile},ProjectId=demo,UseProxy=false{extra}";
        }

        public void Dispose()
        {
            File.Delete(this._keyFile);
        }

        [Fact]
        public void Connect_ServiceAccountWithoutProxy_PointsGoogleCredentialsAtTheFile()
        {
            var engine = new Engine();
            engine.Controller.Connect("c", this.Option());

            // The variable is set for the whole process. The assembly-wide CollectionBehavior in
            // Engine.cs keeps tests from running in parallel and racing on it.
            Assert.Equal(this._keyFile, Environment.GetEnvironmentVariable("GOOGLE_APPLICATION_CREDENTIALS"));
            engine.Dispose();
        }

        [Theory]
        [InlineData("CredentialType=2,CredentialFile={0},ProjectId=demo", typeof(ArgumentException))]
        [InlineData("CredentialType=0,CredentialFile={0}.missing,ProjectId=demo", typeof(FileNotFoundException))]
        [InlineData("CredentialType=0,CredentialFile={0},ProjectId= ", typeof(ArgumentException))]
        [InlineData("CredentialType=1,CredentialFile={0},ProjectId=demo", typeof(ArgumentException))]
        [InlineData("CredentialType=0,CredentialFile={0},ProjectId=demo,UseProxy=yes", typeof(ArgumentException))]
        [InlineData("CredentialType=0,CredentialFile={0},ProjectId=demo,@EventDisable=1", typeof(ArgumentException))]
        public void Connect_BadOption_Throws(string option, Type expected)
        {
            var engine = new Engine();

            // Dispose is not called because Connect is expected to throw first.
            Assert.Throws(expected, () => engine.Controller.Connect("c", string.Format(option, this._keyFile)));
        }

        /// <summary>
        /// The rows are a publisher option without OperationMode, mode 0 without TopicId, mode 1
        /// without SubscriptionId, PollingSpan 0, MaxMessages 1001, and ReceiveType 3, which is
        /// outside the 0 to 2 used by the other tests.
        /// </summary>
        [Theory]
        [InlineData("TopicId=t")]
        [InlineData("OperationMode=0")]
        [InlineData("OperationMode=1")]
        [InlineData("OperationMode=1,SubscriptionId=s,PollingSpan=0")]
        [InlineData("OperationMode=1,SubscriptionId=s,MaxMessages=1001")]
        [InlineData("OperationMode=1,SubscriptionId=s,ReceiveType=3")]
        public void AddVariable_BadOption_ThrowsAndRaisesError(string option)
        {
            var engine = new Engine();
            engine.Controller.Connect("c", this.Option());

            Assert.Throws<ArgumentException>(() => engine.Controller.AddVariable("v", option));
            var error = Assert.Single(engine.Events);
            // The failed AddVariable also raises exactly one OnMessage, whose description, number
            // and level are checked together as a tuple.
            Assert.Equal(("Error", 0, 0x20003), (error.Description, error.Number, error.ErrorLevel));
            engine.Dispose();
        }

        [Fact]
        public void SystemVariables_GiveVersionAndMakerAndRefuseUnknownNames()
        {
            var engine = new Engine();
            engine.Controller.Connect("c", this.Option());

            Assert.Equal("1.0.0", engine.Controller.AddVariable("@version", string.Empty).Value);
            Assert.Equal("Google", engine.Controller.AddVariable("@MAKER_NAME", string.Empty).Value);
            // The names come back upper-case even though "@version" was added in lower case, and a
            // robot object lists no system variables.
            Assert.Equal(new[] { "@VERSION", "@MAKER_NAME" }, (string[])engine.Controller.get_VariableNames(string.Empty));
            Assert.Empty((string[])new CaoManagedProvRobot().get_VariableNames(string.Empty));
            Assert.Throws<NotImplementedException>(() => engine.Controller.AddVariable("@UNKNOWN", string.Empty));
            engine.Dispose();
        }

        [Fact]
        public void Installer_CommitRegistersTheLocalServerAndUninstallRemovesIt()
        {
            // Commit writes under HKEY_CURRENT_USER: the ProgID's CLSID default value, and
            // LocalServer32 pointing at the test's own assembly file. Uninstall must remove both
            // keys entirely.
            const string progIdKey = @"Software\Classes\CaoProv.Google.CloudPubSub";
            const string clsidKey = @"Software\Classes\CLSID\{856D8E51-9D15-4246-B426-678E0FFCE92C}";
            var installer = new ProviderInstaller();

            installer.Commit(new Hashtable());
            Assert.Equal("{856D8E51-9D15-4246-B426-678E0FFCE92C}", Registry.CurrentUser.OpenSubKey(progIdKey + @"\CLSID").GetValue(string.Empty));
            Assert.Equal(typeof(ProviderInstaller).Assembly.Location, Registry.CurrentUser.OpenSubKey(clsidKey + @"\LocalServer32").GetValue(string.Empty));

            installer.Uninstall(new Hashtable());
            Assert.Null(Registry.CurrentUser.OpenSubKey(progIdKey));
            Assert.Null(Registry.CurrentUser.OpenSubKey(clsidKey));
        }

        [Fact]
        public void Exe_TakesTheEngineCallsFromStandardInput()
        {
            // The exe runs under mono, so mono must be on the PATH; output is read from its
            // standard output.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CaoProv.Google.CloudPubSub.exe") + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            using (var process = Process.Start(start))
            {
                // One engine call per line: connect, two Gets, VariableNames, an AddVariable that
                // lacks TopicId and so must fail, then Disconnect.
                process.StandardInput.Write($"AddController c {this.Option()}\nGet @VERSION\nGet @MAKER_NAME\nVariableNames\nAddVariable v OperationMode=0\nDisconnect\n");
                // ReadToEnd returns once the process closes its output. RemoveEmptyEntries drops
                // blank lines so that the indexes below count only written lines.
                string[] output = process.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                Assert.True(process.WaitForExit(30000));

                // The first four lines are the two values and the two names from VariableNames.
                // The failing AddVariable then prints its OnMessage event line, followed by the
                // exception text.
                Assert.Equal(new[] { "1.0.0", "Google", "@VERSION", "@MAKER_NAME" }, output.Take(4));
                Assert.StartsWith("OnMessage number=0 level=0x20003 description=Error", output[4]);
                Assert.StartsWith("System.ArgumentException: ", output[5]);
            }
        }
    }
}
