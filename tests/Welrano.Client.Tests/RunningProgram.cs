using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Welrano.Client.Tests
{
	/// <summary>
	/// A program of the project started as a process, with piped standard input and
	/// its output collected, as a person runs it from the README.
	/// </summary>
	public sealed class RunningProgram : IDisposable
	{
		private static readonly string root = findRoot();
		private readonly Process process;
		private readonly StringBuilder output = new StringBuilder();

		public RunningProgram(string project, params string[] args)
		{
			string dll = assemblyOf(project, "net10.0");
			ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
			info.ArgumentList.Add(dll);
			foreach (string arg in args)
				info.ArgumentList.Add(arg);
			process = Process.Start(info);
			process.OutputDataReceived += (s, e) => append(e.Data);
			process.ErrorDataReceived += (s, e) => append(e.Data);
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
		}

		/// <summary>Starts the stand-in broker on a free port, its TLS and HTTP listeners on any free ports.</summary>
		public static RunningProgram startBroker(out int port)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			port = ((IPEndPoint) listener.LocalEndpoint).Port;
			listener.Stop();
			RunningProgram broker = new RunningProgram("stubs/Broker/Broker.csproj", port.ToString(), "-ssl", "0", "-http", "0");
			broker.waitFor("listening");
			return broker;
		}

		public void writeLine(string line)
		{
			process.StandardInput.WriteLine(line);
			process.StandardInput.Flush();
		}

		/// <summary>Waits until the output holds text; fails with the output so far after the timeout.</summary>
		public void waitFor(string text, int seconds = 30)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!getOutput().Contains(text))
			{
				if (DateTime.Now > end)
					throw new TimeoutException("'" + text + "' not seen in:\n" + getOutput());
				Thread.Sleep(50);
			}
		}

		/// <summary>Closes standard input and waits for the program to end.</summary>
		public void closeInput(int seconds = 30)
		{
			process.StandardInput.Close();
			if (!process.WaitForExit(seconds * 1000))
				throw new TimeoutException("still running:\n" + getOutput());
		}

		public string getOutput()
		{
			lock (output)
				return output.ToString();
		}

		public void Dispose()
		{
			if (!process.HasExited)
				process.Kill(true);
			process.WaitForExit();
		}

		private void append(string line)
		{
			if (line != null)
				lock (output)
					output.AppendLine(line);
		}

		/// <summary>The assembly that the build of a project of the solution makes for a framework.</summary>
		public static string assemblyOf(string project, string framework)
		{
			string configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
			return Path.Combine(root, Path.GetDirectoryName(project), "bin", configuration, framework, Path.GetFileNameWithoutExtension(project) + ".dll");
		}

		private static string findRoot()
		{
			DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
			while (!File.Exists(Path.Combine(dir.FullName, "Welrano.sln")))
				dir = dir.Parent;
			return dir.FullName;
		}
	}
}
