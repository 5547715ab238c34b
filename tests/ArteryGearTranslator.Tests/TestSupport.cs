using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace ArteryGearTranslator.Tests;

/// <summary>
/// Starts the DeepL stand-in once for the run, on a free port, and points DEEPL_API_URL at it.
/// </summary>
static class StandIn
{
	public static readonly string Url = Start();

	static string Start()
	{
		var Listener = new TcpListener(IPAddress.Loopback, 0);
		Listener.Start();
		string Port = ((IPEndPoint)Listener.LocalEndpoint).Port.ToString();
		Listener.Stop();
		var Info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
		Info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "DeepL.dll"));
		Info.ArgumentList.Add(Port);
		Info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "data", "glossary.tsv"));
		var Stub = Process.Start(Info);
		AppDomain.CurrentDomain.ProcessExit += (Sender, Args) => Stub.Kill();
		Stub.StandardOutput.ReadLine();
		return "http://127.0.0.1:" + Port + "/v2/translate";
	}
}

/// <summary>
/// Tests that run MassFilterKorean or TranslateKorean share their static state, so they run one
/// at a time, with DEEPL_API_URL pointing at the stand-in.
/// </summary>
[CollectionDefinition("Service", DisableParallelization = true)]
public class ServiceCollection : ICollectionFixture<ServiceCollection>
{
	public ServiceCollection()
	{
		Environment.SetEnvironmentVariable("DEEPL_API_URL", StandIn.Url);
	}
}

/// <summary>
/// A scratch working folder with Source/ and Result/ in place, in which the built program runs as
/// a user starts it.
/// </summary>
class WorkFolder
{
	public readonly string Root = Directory.CreateTempSubdirectory("agt").FullName;

	public WorkFolder()
	{
		foreach (var Lang in new[] { "CN", "JAP", "TW", "KOR" })
		{
			Directory.CreateDirectory(Path.Combine(Root, "Source", Lang));
		}
		foreach (var Lang in new[] { "CN", "JAP", "TW", "EN" })
		{
			Directory.CreateDirectory(Path.Combine(Root, "Result", Lang));
		}
	}

	public string PathOf(string Name)
	{
		return Path.Combine(Root, Name);
	}

	public void Write(string Name, string Text)
	{
		File.WriteAllText(PathOf(Name), Text);
	}

	public string Read(string Name)
	{
		return File.ReadAllText(PathOf(Name));
	}

	public string Run(params string[] Args)
	{
		var Info = new ProcessStartInfo("dotnet") { WorkingDirectory = Root, RedirectStandardOutput = true };
		Info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ArteryGearTranslator.dll"));
		foreach (var Arg in Args)
		{
			Info.ArgumentList.Add(Arg);
		}
		Info.Environment["DEEPL_API_URL"] = StandIn.Url;
		var Program = Process.Start(Info);
		string Output = Program.StandardOutput.ReadToEnd();
		Program.WaitForExit();
		Assert.True(Program.ExitCode == 0, Output);
		return Output;
	}
}
