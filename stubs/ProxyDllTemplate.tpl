// Stand-in for the host program's proxy template: each method prints its name and the filled-in values.
namespace Autodesk.SubassemblyComposer.CivilRuntime {
    public class %SubassemblyClassName_Proxy% {
        private static void Print(string method) {
            System.Console.WriteLine(method + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void Draw() {
            Print("Draw");
        }

        public void GetLogicalNames() {
            Print("GetLogicalNames");
        }

        public void GetInputParameters() {
            Print("GetInputParameters");
        }

        public void GetOutputParameters() {
            Print("GetOutputParameters");
        }
    }
}
