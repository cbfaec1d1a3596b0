/*
 * Runs the host executable under mono with the subassembly DLL and checks what the DLL prints for
 * each called method. Each test gets a fresh temporary directory holding copies of the host, the
 * proxy template and the DLL, and Dispose deletes it. Run starts one host process per call, so the
 * tests see whether the proxy DLL is compiled from the template, reused or refused across runs.
 */
namespace Subassembly.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Xunit;

    public class ProxyTests : IDisposable
    {
        /// <summary>
        /// Text printed after every forwarded method name; the assertions repeat it once per call,
        /// for example "Draw" + Filled for a single Draw.
        /// </summary>
        private const string Filled = " RStO12_Tafel_2_Zeile_1_1_V2020_1 92890123d5744b449895786c47365b75.xaml 13.0.1361.0\n";

        /// <summary>
        /// A new GUID for each test instance keeps tests from sharing files or proxies.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        private string Template
        {
            get { return Path.Combine(dir, "ProxyDllTemplate.tpl"); }
        }

        private string Proxy
        {
            get { return Path.Combine(dir, "92890123d5744b449895786c47365b75_Proxy.dll"); }
        }

        public ProxyTests()
        {
            Directory.CreateDirectory(dir);
            foreach (string name in new[] { "Civil3D.exe", "ProxyDllTemplate.tpl", "TeltaTix_B03_R01-NORVITIX.dll" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(dir, name));
            }
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Run(string methods)
        {
            var start = new ProcessStartInfo("mono", "\"" + dir + "/Civil3D.exe\" \"" + dir + "/TeltaTix_B03_R01-NORVITIX.dll\" " + methods);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process process = Process.Start(start))
            {
                // Standard error is drained asynchronously while standard output is read, so
                // neither pipe can fill up and block the child process.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Error text follows normal output, which lets failure messages be found with
                // Contains.
                return output + error.Result;
            }
        }

        [Fact]
        public void FirstLoadCompilesProxyAndForwardsAllFourCalls()
        {
            string output = Run("GetLogicalNames GetInputParameters GetOutputParameters Draw");

            Assert.True(File.Exists(Proxy));
            Assert.Equal("GetLogicalNames" + Filled + "GetInputParameters" + Filled + "GetOutputParameters" + Filled + "Draw" + Filled, output);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ProxyIsCompiledAgainOnlyWhenTemplateIsNewer(bool templateIsNewer)
        {
            Run("Draw");
            // Inserts " changed" into the template's printed text, so the next reply shows whether
            // the proxy was rebuilt from it.
            File.WriteAllText(Template, File.ReadAllText(Template).Replace("(method + \" ", "(method + \" changed "));
            // Dates the template one minute after or before the proxy built by the first run; only
            // the later date should trigger a recompile.
            File.SetLastWriteTime(Template, File.GetLastWriteTime(Proxy).AddMinutes(templateIsNewer ? 1 : -1));

            Assert.Equal("Draw" + (templateIsNewer ? " changed" : "") + Filled, Run("Draw"));
        }

        [Fact]
        public void ExistingProxyIsLoadedWhenTemplateIsMissing()
        {
            Run("Draw");
            // With no template present, the proxy from the first run must still load and answer
            // unchanged.
            File.Delete(Template);

            Assert.Equal("Draw" + Filled, Run("Draw"));
        }

        [Fact]
        public void TemplateThatDoesNotCompileEndsTheRun()
        {
            File.WriteAllText(Template, "not C#");

            Assert.Contains("ApplicationException: Failed to compile assembly from source!", Run("Draw"));
        }
    }
}
