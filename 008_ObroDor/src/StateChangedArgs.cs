using System.Threading.Tasks;

namespace ObroDor
{
    /// <summary>
    /// Async handler, so the caller can await each subscriber one by one.
    /// </summary>
    public delegate Task StateChanged(object sender, StateChangedArgs args);
}
