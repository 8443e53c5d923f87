namespace Ralvolix.Core.ErrorHandling
{
    /// <summary>
    /// Nothing lives in this namespace yet. Services/RestoreFlowService.cs imports it without
    /// using any type from it, and importing a namespace that does not exist does not compile.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
