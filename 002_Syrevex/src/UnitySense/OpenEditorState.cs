/*
 * One-shot transition: opens the editor for fileName, loads that mesh too, then hands control to
 * EditorState.
 */
using System;

namespace UnitySense
{
    class OpenEditorState : APPState
    {
        string fileName;
        public OpenEditorState(ApplicationView app, string fileName)
        {
            this.fileName = fileName;
            appShell = app;
        }
        public override void Cancel() { }
        public override void RunState()
        {
            appShell.OpenEditor(this.fileName);

            // An empty name opens the editor with no mesh loaded.
            if (this.fileName != String.Empty)
            {
                appShell.OpenMesh(this.fileName);
            }


            appShell.currentState = new EditorState(appShell);
        }
    }
}
