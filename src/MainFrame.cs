namespace Sylatro.Interface.Core
{
    /// <summary>
    /// The native browser frame. C# never looks inside it: it only holds its address as MainFrame*.
    /// </summary>
    public struct MainFrame
    {
    }
}
