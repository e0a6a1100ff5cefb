using System;

public static class Program
{
	public static int Main(string[] args)
	{
		Console.WriteLine("The game does not build whole yet; nothing to start.");
		return 0;
	}
}
