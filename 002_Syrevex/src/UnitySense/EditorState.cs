/*
 * Resting editor state whose RunState and Cancel do nothing until another state replaces it.
 */
namespace UnitySense
{
    class EditorState : APPState
    {
        public EditorState(ApplicationView app)
        {
            appShell = app;
        }
        public override void Cancel(){}
        public override void RunState() {}
    }
}
