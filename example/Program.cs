using System;

/// <summary>Starts the game: `dotnet run --project example [-- --seed N]`, then one command a line on standard input.</summary>
public static class Program
{
	public static void Main(string[] args)
	{
		int at = Array.IndexOf(args, "--seed");
		Host host = new Host(at >= 0 ? int.Parse(args[at + 1]) : 1);
		Console.Write(host.Do("wait 5"));
		string line;
		while (!UnityEngine.Engine.quit && (line = Console.ReadLine()) != null)
		{
			if (Console.IsInputRedirected)
				Console.WriteLine("> " + line);
			Console.Write(host.Do(line));
		}
	}
}
