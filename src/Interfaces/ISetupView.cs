/*
 * Lets the view model switch the window's busy display without depending on the window type.
 */
namespace wellevia.Interfaces
{
    public interface ISetupView
    {
        void SetBusyState(bool value);
    }
}
