/*
 * One-shot transition that opens the scanner through the shell, then replaces itself with
 * ScannerState.
 */
namespace UnitySense
{
    class OpenScannerState : APPState
    {
        public OpenScannerState(ApplicationView app)
        {
            appShell = app;
        }
        public override void Cancel() { }
        public override void RunState()
        {
            appShell.OpenScanner();
            appShell.currentState = new ScannerState(appShell);
        }
    }
}
