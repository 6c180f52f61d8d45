using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Cambience;
using GameSound;
using GroupLab.Networking;
using SystemUtilities;
using Xunit;

namespace Tests.App
{
	/// <summary>
	/// The main program (002): its start, run as a user runs it from a copy of bin/, and the
	/// dialogs frmMain opens.
	/// </summary>
	public class MainProgramTests
	{
		static string Read(string file)
		{
			try { return File.ReadAllText(file); }
			catch (IOException) { return ""; }
		}

		static void WaitFor(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(30);
			while (!done() && DateTime.Now < end)
				Thread.Sleep(100);
			Assert.True(done());
		}

		static Process Start(string dir, string port)
		{
			ProcessStartInfo psi = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "Cambience.exe");
			psi.WorkingDirectory = dir;
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["GROUPLAB_PORT"] = port;
			Process p = Process.Start(psi);
			p.OutputDataReceived += delegate { };
			p.ErrorDataReceived += delegate { };
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();
			return p;
		}

		static void Stop(Process p)
		{
			if (!p.HasExited)
				p.Kill();
			p.WaitForExit(5000);
		}

		[Fact]
		public void StartWritesLogAndSettingsAndTheNextStartReadsThem()
		{
			// a copy of bin/ with the modules that are built, as the README starts it
			string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));
			string dir = Path.Combine(Path.GetTempPath(), "cambience-app-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dir, "assemblies"));
			foreach (string f in Directory.GetFiles(bin))
				if (!f.EndsWith("log.txt") && !f.EndsWith("settings.ini"))
					File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
			if (Directory.Exists(Path.Combine(bin, "assemblies")))
				foreach (string f in Directory.GetFiles(Path.Combine(bin, "assemblies")))
					File.Copy(f, Path.Combine(dir, "assemblies", Path.GetFileName(f)));
			// a native library beside the plug-ins is passed over
			File.WriteAllText(Path.Combine(dir, "assemblies", "native.dll"), "not an assembly");
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
			probe.Stop();
			string log = Path.Combine(dir, "log.txt");
			string settings = Path.Combine(dir, "settings.ini");

			Process p = Start(dir, port);
			try { WaitFor(delegate { return Read(log).Contains("Starting Task Manager Thread...") && Read(settings).Contains("urls: localhost;"); }); }
			finally { Stop(p); }
			Assert.Contains("Loading Modules...", Read(log));
			Assert.Contains("username: Unknown User;", Read(settings));

			// the next start reads the file: an unknown sound device is dropped and the file saved
			// again with the values it read
			File.WriteAllText(settings, "username: Zed;\nurls: localhost, studio;\naudiodevice: " + Guid.NewGuid() + ";\n");
			p = Start(dir, port);
			try { WaitFor(delegate { string s = Read(settings); return s.Contains("urls:") && !s.Contains("audiodevice"); }); }
			finally { Stop(p); }
			Assert.Contains("username: Zed;", Read(settings));
			Assert.Contains("urls: localhost, studio;", Read(settings));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void SoundSettingsApplyAndSaveTheChoice()
		{
			SoundEngine.Instance.Initialize(new Control(), true, true);
			string file = Path.GetTempFileName();
			Settings.Initialize();
			Settings.Save(file);
			frmSoundSettings ss = new frmSoundSettings();
			try
			{
				ss.Show();
				ComboBox speakers = (ComboBox)ss.Controls["cbSpeakers"];
				Assert.Equal("Stereo", speakers.Text);
				speakers.SelectedItem = "Quad";
				((Button)ss.Controls["btnOK"]).PerformClick();

				Assert.Equal(SpeakerConfig.Quad, SoundEngine.Instance.SpeakerConfiguration);
				string saved = File.ReadAllText(file);
				Assert.Contains("speakerconfig: Quad;", saved);
				Assert.Contains("audiodevice: " + SoundEngine.Instance.Driver + ";", saved);
			}
			finally
			{
				SoundEngine.Instance.SpeakerConfiguration = SpeakerConfig.Stereo;
				ss.Dispose();
				File.Delete(file);
			}
		}

		[Fact]
		public void DictionaryInspectorListsKeysAndClosingOnlyHidesIt()
		{
			SharedDictionary sd = new SharedDictionary();
			frmMonitor monitor = new frmMonitor();
			try
			{
				monitor.dictionaryInspector1.Dictionary = sd;
				sd["/cambience/user/pc"] = "me";
				monitor.Show();
				ListView list = (ListView)monitor.dictionaryInspector1.Controls[0];
				Assert.Equal("/cambience/user/pc", list.Items[0].Text);

				monitor.Close();
				Assert.False(monitor.Visible);
				Assert.False(monitor.IsDisposed);
				monitor.Show();
				Assert.True(monitor.Visible);
			}
			finally
			{
				monitor.Dispose();
			}
		}
	}
}
