/*
 * Runs the example host as a separate mono process against copies of the host and plug-in builds
 * in a temporary folder, then checks its output and the proxy library left in the plug-in folder.
 * The tests cover a first build from the template, a rebuild only for a strictly newer template,
 * reuse of a library whose template is gone, failure when neither exists, and removal of the
 * library after a failed compile.
 */
using System.Diagnostics;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test lays out a host folder and a plug-in folder and starts the example host under mono,
    /// since the plug-in's type initializer runs once per process.
    /// </summary>
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// Climbs four directories from the test output folder to the repository root, where the
        /// net48 builds and the stub template live.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        private static readonly string StubTemplate = File.ReadAllText(Path.Combine(Root, "stubs/ProxyDllTemplate.tpl"));
        /// <summary>
        /// Each test instance gets its own folder, so no test sees another's template or library;
        /// Dispose deletes it recursively.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        private string Template => Path.Combine(_folder, "host/ProxyDllTemplate.tpl");
        /// <summary>
        /// The library is expected in the plug-in folder while the template sits in the host
        /// folder.
        /// </summary>
        private string Library => Path.Combine(_folder, "plugin/1f7f2b3e211c44c8a7180310e56d188b_Proxy.dll");

        public PluginTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "host"));
            Directory.CreateDirectory(Path.Combine(_folder, "plugin"));
            File.Copy(Path.Combine(Root, "host/bin/Debug/net48/Host.exe"), Path.Combine(_folder, "host/Host.exe"));
            File.Copy(Path.Combine(Root, "src/bin/Debug/net48/Noppenbord_Halle_V2021.dll"), Path.Combine(_folder, "plugin/Noppenbord_Halle_V2021.dll"));
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private (int ExitCode, string Output) RunHost()
        {
            var start = new ProcessStartInfo("mono", new[] { Path.Combine(_folder, "host/Host.exe"), Path.Combine(_folder, "plugin/Noppenbord_Halle_V2021.dll") })
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using Process process = Process.Start(start)!;
            // Standard error is appended after standard output, so exception names from a failing
            // run show up in Output.
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        private void WriteTemplate(string text, DateTime writeTime)
        {
            File.WriteAllText(Template, text);
            // An explicit write time lets a test place the template exactly at, or one second
            // after, the library's time.
            File.SetLastWriteTime(Template, writeTime);
        }

        [Fact]
        public void LoadCompilesTheLibraryBesideThePluginAndEachCallReachesTheProxy()
        {
            File.WriteAllText(Template, StubTemplate);

            var (exitCode, output) = RunHost();

            Assert.Equal(0, exitCode);
            // One line per method the host invokes, in call order; empty entries are dropped so
            // the trailing newline adds no element.
            Assert.Equal(new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" }
                .Select(method => method + " Noppenbord_Halle_V2021 1f7f2b3e211c44c8a7180310e56d188b 13.0.1361.0"),
                output.Split('\n', StringSplitOptions.RemoveEmptyEntries));
            Assert.True(File.Exists(Library));
        }

        [Fact]
        public void OnlyATemplateStrictlyNewerThanTheLibraryRebuildsIt()
        {
            File.WriteAllText(Template, StubTemplate);
            RunHost();
            string changedTemplate = StubTemplate.Replace("%Version_Proxy%", "changed");

            // An equal timestamp must not rebuild, so the old version still prints.
            WriteTemplate(changedTemplate, File.GetLastWriteTime(Library));
            Assert.Contains("13.0.1361.0", RunHost().Output);

            // One second newer triggers a rebuild, and the replaced placeholder text "changed"
            // appears in the output.
            WriteTemplate(changedTemplate, File.GetLastWriteTime(Library).AddSeconds(1));
            Assert.Contains("Draw Noppenbord_Halle_V2021 1f7f2b3e211c44c8a7180310e56d188b changed", RunHost().Output);
        }

        [Fact]
        public void ALibraryWithoutTemplateIsLoadedAsItIs()
        {
            File.WriteAllText(Template, StubTemplate);
            RunHost();
            // The library built by the previous run stays, now without a template.
            File.Delete(Template);

            var (exitCode, output) = RunHost();

            Assert.Equal(0, exitCode);
            Assert.Contains("Draw Noppenbord_Halle_V2021 1f7f2b3e211c44c8a7180310e56d188b 13.0.1361.0", output);
        }

        [Fact]
        public void NeitherLibraryNorTemplateFailsTheTypeInitializerOnTheTemplateRead()
        {
            // No template was written and no library exists yet.
            var (exitCode, output) = RunHost();

            Assert.NotEqual(0, exitCode);
            Assert.Contains("TypeInitializationException", output);
            Assert.Contains("FileNotFoundException", output);
        }

        [Fact]
        public void ANewerTemplateThatDoesNotCompileFailsAndLeavesNoLibrary()
        {
            // An empty library older than the template must be removed when the template fails to
            // compile.
            File.WriteAllText(Library, "");
            WriteTemplate("not C#", File.GetLastWriteTime(Library).AddSeconds(1));

            var (exitCode, output) = RunHost();

            Assert.NotEqual(0, exitCode);
            Assert.Contains("ApplicationException: Failed to compile assembly from source!", output);
            Assert.False(File.Exists(Library));
        }
    }
}
