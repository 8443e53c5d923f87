using System.Reflection;

namespace DalvoVio.Core
{
    /// <summary>
    /// Names the assembly whose embedded Resources hold the test data.
    /// </summary>
    public interface ISoltenorCoreAssembly
    {
        Assembly Assembly { get; }
    }

    public class SoltenorCoreAssembly : ISoltenorCoreAssembly
    {
        public Assembly Assembly { get; set; }
    }
}
