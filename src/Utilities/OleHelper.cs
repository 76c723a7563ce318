using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ole32
{
    /// <summary>The class context of CoCreateInstance.</summary>
    public enum CLSCTX : uint
    {
    }

    /// <summary>The OLE calls that register the adapter in the running object table.</summary>
    public static class OleHelper
    {
        [DllImport("ole32.dll")]
        public static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable prot);

        [DllImport("ole32.dll")]
        public static extern int CreateItemMoniker(byte[] lpszDelim, byte[] lpszItem, out IMoniker ppmk);
    }
}
