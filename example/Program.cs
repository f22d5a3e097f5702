// Does the host program's part: loads the subassembly by name and calls it as the host does.
namespace Example {
    internal static class Program {
        private static void Main() {
            System.Reflection.Assembly asm = System.Reflection.Assembly.Load("Subassembly");
            System.Type type = asm.GetType("Subassembly.SEC_GRAL_PROYECTO_V25", true);
            object subassembly = System.Activator.CreateInstance(type);
            foreach (string method in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" }) {
                type.GetMethod(method).Invoke(subassembly, null);
            }
        }
    }
}
