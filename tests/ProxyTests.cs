namespace Tests {
    public class ProxyTests {
        private const string Proxy = "2cc41722248042d8aebbba7631192401_Proxy.dll";

        /// <summary>
        /// The leading space separates each printed method name from these values.
        /// </summary>
        private const string Values = " SEC_GRAL_PROYECTO_V25 2cc41722248042d8aebbba7631192401 13.3.854.0";

        // A new host folder holding Example.exe and Subassembly.dll, with the template when asked.
        private static string HostFolder(bool template) {
            // Each run gets its own folder, so a proxy built by one test is never seen by another.
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            foreach (string file in new string[] { "Example.exe", "Subassembly.dll" }) {
                System.IO.File.Copy(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, file), System.IO.Path.Combine(folder, file));
            }
            if (template) {
                System.IO.File.Copy(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ProxyDllTemplate.tpl"), System.IO.Path.Combine(folder, "ProxyDllTemplate.tpl"));
            }
            return folder;
        }

        // Runs the host there; the exit code and all that it printed.
        private static System.Tuple<int, string> Run(string folder) {
            System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("mono", "Example.exe");
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(start)) {
                // Reading stderr asynchronously while stdout is read to its end keeps a full
                // stderr pipe from blocking the child, which would hang both processes.
                System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
                // The combined text is stdout followed by stderr, not interleaved in the order
                // printed.
                string output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                return System.Tuple.Create(process.ExitCode, output);
            }
        }

        private static void EditTemplate(string folder, string oldText, string newText) {
            string path = System.IO.Path.Combine(folder, "ProxyDllTemplate.tpl");
            System.IO.File.WriteAllText(path, System.IO.File.ReadAllText(path).Replace(oldText, newText));
        }

        [Xunit.Fact]
        public void BuildsTheProxyAndForwardsEachCall() {
            string folder = HostFolder(true);
            System.Tuple<int, string> run = Run(folder);
            Xunit.Assert.Equal(0, run.Item1);
            string expected = "GetLogicalNames" + Values + "\nGetInputParameters" + Values + "\nGetOutputParameters" + Values + "\nDraw" + Values + "\n";
            Xunit.Assert.Equal(expected, run.Item2);
            Xunit.Assert.True(System.IO.File.Exists(System.IO.Path.Combine(folder, Proxy)));
        }

        [Xunit.Fact]
        public void RebuildsOnlyAProxyOlderThanTheTemplate() {
            string folder = HostFolder(true);
            string proxy = System.IO.Path.Combine(folder, Proxy);
            string template = System.IO.Path.Combine(folder, "ProxyDllTemplate.tpl");
            Run(folder);
            // Prefixing "old " to every printed line shows which build of the proxy answered.
            EditTemplate(folder, "(method + \"", "(\"old \" + method + \"");
            // Backdating the proxy makes it older than the edited template, so the next run must
            // rebuild it.
            System.IO.File.SetLastWriteTime(proxy, System.DateTime.Now.AddHours(-1));
            Xunit.Assert.Contains("old Draw" + Values, Run(folder).Item2);
            EditTemplate(folder, "old ", "new ");
            // Backdating the template behind the proxy means the "new " edit must be ignored.
            System.IO.File.SetLastWriteTime(template, System.DateTime.Now.AddHours(-2));
            Xunit.Assert.Contains("old Draw" + Values, Run(folder).Item2);
            // With the template gone, the existing proxy must still load and run.
            System.IO.File.Delete(template);
            System.Tuple<int, string> run = Run(folder);
            Xunit.Assert.Equal(0, run.Item1);
            Xunit.Assert.Contains("old Draw" + Values, run.Item2);
        }

        [Xunit.Fact]
        public void FailsWithNeitherTemplateNorProxy() {
            System.Tuple<int, string> run = Run(HostFolder(false));
            Xunit.Assert.NotEqual(0, run.Item1);
            Xunit.Assert.Contains("ProxyDllTemplate.tpl", run.Item2);
        }

        [Xunit.Fact]
        public void ReportsWhyTheProxyFailsToLoad() {
            string folder = HostFolder(true);
            // The proxy still compiles, but the expected class is missing from it.
            EditTemplate(folder, "class %SubassemblyClassName_Proxy%", "class Other");
            System.Tuple<int, string> run = Run(folder);
            Xunit.Assert.NotEqual(0, run.Item1);
            Xunit.Assert.Contains("TypeLoadException", run.Item2);
            Xunit.Assert.DoesNotContain("NullReferenceException", run.Item2);
        }

        [Xunit.Fact]
        public void ReportsTheCompilerErrorsOfABrokenTemplate() {
            string folder = HostFolder(true);
            // Dropping the closing parenthesis makes the template fail to compile.
            EditTemplate(folder, "Print(\"Draw\")", "Print(\"Draw\"");
            System.Tuple<int, string> run = Run(folder);
            Xunit.Assert.NotEqual(0, run.Item1);
            // Either line ending may follow the message.
            Xunit.Assert.Matches(@"Failed to compile assembly from source!\r?\n.*error CS\d+", run.Item2);
            Xunit.Assert.False(System.IO.File.Exists(System.IO.Path.Combine(folder, Proxy)));
        }
    }
}
