namespace DalvoVio.Core.Extensions
{
    /// <summary>
    /// Nothing lives in this namespace yet. Ralvolix.Core's Models/ApplicationResultModel.cs
    /// imports it without using any type from it, and importing a namespace that does not exist
    /// does not compile.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
