/*
 * Exposes the native library's undo history through static methods. Both query calls turn the
 * native unsigned flag into a bool, with any nonzero value meaning true, and the action calls
 * simply forward to the native side, which holds the history itself.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace Syrevex
{
    public class ADPUndo
    {
        [DllImport("UnityADP", EntryPoint = "ADP_UndoCanUndo", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_UndoCanUndo();

        [DllImport("UnityADP", EntryPoint = "ADP_UndoCanRedo", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_UndoCanRedo();

        [DllImport("UnityADP", EntryPoint = "ADP_UndoUndo", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ADP_UndoUndo();

        [DllImport("UnityADP", EntryPoint = "ADP_UndoRedo", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ADP_UndoRedo();

        [DllImport("UnityADP", EntryPoint = "ADP_UndoPurge", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ADP_UndoPurge();

		/// <summary>
		/// True when the native history has a step that Undo can revert.
		/// </summary>
		public static bool CanUndo()
		{
			return 0 != ADP_UndoCanUndo();
		}

		/// <summary>
		/// True when an undone step is available for Redo.
		/// </summary>
		public static bool CanRedo()
		{
			return 0 != ADP_UndoCanRedo();
		}

		public static void Undo()
		{
			ADP_UndoUndo();
		}
		
		public static void Redo()
		{
			ADP_UndoRedo();
		}

		/// <summary>
		/// Clears the native undo history; afterwards CanUndo and CanRedo report whatever the
		/// native state gives.
		/// </summary>
		public static void Purge()
		{
			ADP_UndoPurge();
		}
	}
}
