/*
 * Each RunState replaces the shell's current state with a new IdleState; Cancel does nothing.
 */
namespace UnitySense
{
    class IdleState : APPState
    {
        public IdleState(ApplicationView app)
        {
            appShell = app;
        }
        public override void Cancel() { }
        public override void RunState()
        {
            appShell.currentState = new IdleState(appShell);
        }
    }
}
