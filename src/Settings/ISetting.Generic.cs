using Cysharp.Threading.Tasks;

namespace Settings
{
    /// <summary>
    /// A setting whose value is of type T.
    /// </summary>
    public interface ISetting<T> : ISetting
    {
        public T GetValue();

        /// <summary>
        /// Returns a UniTask; the settings controllers await each write before the next step.
        /// </summary>
        public UniTask SetNewValue(T newValue);
    }
}
