/*
 * Abstract base for application states: each holds its ApplicationView shell and implements
 * RunState and Cancel.
 */
namespace UnitySense
{
    public abstract class APPState
    {
        private ApplicationView shell;
        public ApplicationView appShell
        {
            get { return shell; }
            set { this.shell = value; }
        }

        public abstract void RunState();
        public abstract void Cancel();
    }
}
