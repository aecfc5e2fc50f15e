/*
 * Starts satin-sync.exe through a hidden cmd.exe, but only if no process named satin-sync is
 * already running, and passes on its path and process arguments. Main reads key=value arguments
 * into a dictionary and strips characters from the path before quoting it into the command line.
 * Any exception, including a bad argument, is caught and its message printed.
 */
namespace SatinSyncStart
{
    class Program
    {
        static string _Path { get; set; }
        static int _Process { get; set; }
        static void Main(string[] args)
        {
            try
            {
                if (System.Diagnostics.Process.GetProcessesByName("satin-sync").Length == 0)
                {
                    System.Collections.Generic.Dictionary<string, string> parameters = new System.Collections.Generic.Dictionary<string, string>();
                    for (int i = 0; i < args.Length; i++)
                    {
                        // Splitting into at most two parts keeps later '=' signs in the value. An
                        // argument without '=' makes sp[1] throw, and a repeated key keeps its
                        // last value.
                        string[] sp = args[i].Split('=', 2);
                        parameters[sp[0]] = sp[1];
                    }
                    _Path = parameters.ContainsKey("path") ? parameters["path"] : "";
                    _Process = parameters.ContainsKey("process") ? int.Parse(parameters["process"]) : 0;

                    string safePath = _Path ?? "";
                    // Removes cmd metacharacters, quotes, percent signs and line breaks so the
                    // path can't close its quotes or be expanded by cmd.
                    foreach (char c in "&|<>^\"%\r\n")
                    {
                        safePath = safePath.Replace(c.ToString(), "");
                    }
                    // Doubled so the closing quote below stays a quote.
                    safePath = System.Text.RegularExpressions.Regex.Replace(safePath, @"\\+$", "$0$0");

                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                    startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    startInfo.FileName = "cmd.exe";
                    startInfo.Arguments = $@"/C start satin-sync.exe path=""{safePath}"" process={_Process}";
                    process.StartInfo = startInfo;
                    process.Start();
                }
                else
                {
                    System.Console.WriteLine("Already running");
                }
            }
            catch (System.Exception err)
            {
                System.Console.WriteLine(err.Message);
            }
        }
    }
}
