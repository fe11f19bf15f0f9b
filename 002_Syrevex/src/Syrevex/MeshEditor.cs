/*
 * Interface for a mesh editing tool that is applied or cancelled and exposes a Completed event.
 */
using System;
using UnityEngine;

namespace Syrevex
{
	public interface MeshEditor
	{
		event EventHandler Completed;
		bool IsActive { get; }
		bool UsesApplyButton { get; }
		void SetApplication(ScanApplication app);
		void SetModalWaitPanel(GameObject waitPanel);
		void Apply();
		void Cancel();
	}
}
