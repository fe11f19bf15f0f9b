// The program's start: registers the three scenes by the names Application.LoadLevel uses, loads the
// first and hands control to the stand-in player loop (typed commands on standard input).
using System;
using UnityEngine;

namespace Syrevex.Start
{
	public static class Program
	{
		public static int Main(string[] args) {
			Load();
			return Player.Run(Console.In);
		}

		public static void Load() {
			Player.ProgramName = "Syrevex";
			Player.RegisterScene("StartUp", Scenes.StartUp);
			Player.RegisterScene("SplashScreen", Scenes.SplashScreen);
			Player.RegisterScene("UnitySense", Scenes.UnitySense);
			Player.LoadScene("StartUp");
		}
	}
}
