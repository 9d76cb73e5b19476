using Windows;

namespace Program
{
    /// <summary>
    /// Windows that implements this interface can use DialogManager methods
    /// </summary>
    public interface ISaveableWindow
    {
        /// <summary>
        /// Implementers must handle both outcomes: a completed save and a cancel.
        /// </summary>
        public void DidSaveFile();
        public void DidCancelSave();
    }
}
