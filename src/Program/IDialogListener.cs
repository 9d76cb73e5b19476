using Windows;

namespace Program
{
    /// <summary>
    /// Windows that implements this interface can use DialogManager methods
    /// </summary>
    public interface IDialogListener
    {
        /// <summary>
        /// Implementers receive the input as a plain string and parse it themselves.
        /// </summary>
        public void DidSubmitValidInput(string input);
    }
}
