using System;
using System.Reflection;

namespace AlneRio.TestRunner
{
	/// <summary>
	/// The helper program that ProcessInvoker starts: its arguments are the method's assembly
	/// file, its type, its name and then the method's own arguments.
	/// </summary>
	public class ProcessHost
	{
		public static int Main(string[] args)
		{
			try
			{
				Type type = Assembly.LoadFrom(args[0]).GetType(args[1], true);
				MethodInfo method = type.GetMethod(args[2], BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

				object[] methodArgs = new object[args.Length - 3];
				Array.Copy(args, 3, methodArgs, 0, methodArgs.Length);

				method.Invoke(null, methodArgs);
				return 0;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
				return 1;
			}
		}
	}
}
