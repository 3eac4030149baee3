// The start: builds the scene, then reads commands from standard input (one a line, also piped) until
// `quit` or the end of input. Debug.Log lines are printed by the engine stand-in as the game runs.
using System;

public static class Program
{
	public static void Main()
	{
		Console.WriteLine("Evil horse in the city (console). " + Commands.Help);
		Scene scene = SceneBuilder.Build();
		string line;
		while (null != (line = Console.ReadLine()) && Commands.Execute(scene, line, Console.Out)) { }
		UnityEngine.Host.ApplicationQuit();
	}
}
