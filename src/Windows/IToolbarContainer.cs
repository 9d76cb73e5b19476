namespace Windows
{
    /// <summary>
    /// Software whose window has a toolbar: WindowController calls it once the toolbar is set up.
    /// </summary>
    public interface IToolbarContainer
    {
        /// <summary>
        /// Runs after toolbar setup, so toolbar elements can be used here.
        /// </summary>
        public void DidFinishToolbarSetup();
    }
}
