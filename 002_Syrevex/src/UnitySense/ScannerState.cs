/*
 * Resting scanner state; RunState and Cancel do nothing until another state replaces it.
 */
namespace UnitySense
{
    class ScannerState : APPState
    {
        public ScannerState(ApplicationView app)
        {
            appShell = app;
        }
        public override void Cancel() { }
        public override void RunState() { }
    }
}
