using System;
using System.Drawing;
using System.IO;
using System.Threading;
using GameUtilities;
using SystemUtilities;
using Xunit;

namespace Tests.Core
{
	public class UtilitiesTests
	{
		static string TempFile(string name)
		{
			string dir = Path.Combine(Path.GetTempPath(), "cambience-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, name);
		}

		[Fact]
		public void SettingsSaveAndLoadKeepValuesAndTokenLists()
		{
			string file = TempFile("settings.ini");
			Settings.Initialize();
			Settings.SetSetting("urls", "localhost, example ,other");
			Settings.SetSetting("path", "C:\\music:x");
			Assert.True(Settings.Save(file));

			Settings.Initialize();
			Assert.Null(Settings.GetSetting("urls"));
			Assert.True(Settings.Load(file));
			Assert.Equal("C:\\music:x", Settings.GetSetting("path"));
			Assert.Equal(3, Settings.GetNumTokens("urls", ","));
			Assert.Equal(new object[] { "localhost", "example", "other" }, Settings.GetTokenArrayList("urls", ",").ToArray());
			Assert.Null(Settings.GetSettingToken("urls", ",", 3));

			Settings.SetSetting("empty", "");
			Assert.Equal(0, Settings.GetNumTokens("empty", ","));
			Assert.False(Settings.Load(file + ".missing"));
		}

		[Fact]
		public void SimpleDataFileSavesLoadsAndTracksChanges()
		{
			string file = TempFile("items.dat");
			SimpleDataFile data = new SimpleDataFile();
			data.SetData("name", "value; cut");
			Assert.True(data.HasChanged);
			Assert.True(data.Save(file));
			Assert.False(data.HasChanged);

			SimpleDataFile back = new SimpleDataFile();
			Assert.True(back.Load(file));
			Assert.Equal("value", back["name"]);
			Assert.False(back.HasChanged);
			Assert.Equal("items", back.ToString());
			Assert.True(back.Delete());
			Assert.False(back.Load());
		}

		[Fact]
		public void EventLoggerWritesBannerAndIndentedMessages()
		{
			string file = TempFile("log.txt");
			Assert.True(EventLogger.Start(file, true));
			EventLogger.Log("first\nsecond");
			string text = File.ReadAllText(file);
			Assert.Contains("Begun logging at:", text);
			Assert.Contains(": first\n\tsecond", text.Replace("\r", ""));

			Assert.False(EventLogger.Start(Path.Combine(file, "no", "such", "dir.txt")));
			EventLogger.Log("dropped");
		}

		class CountingTask : ITask
		{
			public TaskStatus Status = TaskStatus.Running;
			public int Calls;
			public float Elapsed;
			public TaskStatus TaskStatus { get { return Status; } }
			public int Priority { get; set; }
			public void Resume() { Status = TaskStatus.Running; }
			public void Suspend() { Status = TaskStatus.Suspended; }
			public void Update(float fElapsed) { Calls++; Elapsed += fElapsed; }
		}

		[Fact]
		public void TaskManagerUpdatesRunningTasksWithElapsedMilliseconds()
		{
			CountingTask running = new CountingTask();
			CountingTask suspended = new CountingTask();
			suspended.Suspend();
			CountingTask sleeping = new CountingTask { Status = TaskStatus.Sleeping };
			TaskManager.Add(running);
			TaskManager.Add(suspended);
			TaskManager.Add(sleeping);
			Assert.True(TaskManager.Contains(running));
			TaskManager.Interval = 20;

			Thread.Sleep(30);
			DateTime start = DateTime.Now;
			TaskManager.Run();
			TaskManager.Run();
			TaskManager.Run();
			Assert.True((DateTime.Now - start).TotalMilliseconds >= 35);

			Assert.Equal(3, running.Calls);
			Assert.True(running.Elapsed >= 60, "elapsed " + running.Elapsed);
			Assert.Equal(0, suspended.Calls);
			Assert.Equal(0, sleeping.Calls);

			suspended.Resume();
			TaskManager.Run();
			Assert.Equal(1, suspended.Calls);
		}

		[Fact]
		public void BlendColorIsLinearAndClamped()
		{
			Color a = Color.FromArgb(0, 100, 200), b = Color.FromArgb(200, 100, 0);
			Assert.Equal(a.ToArgb(), GameUtilities.GameUtilities.BlendColor(a, b, 0).ToArgb());
			Assert.Equal(b.ToArgb(), GameUtilities.GameUtilities.BlendColor(a, b, 1).ToArgb());
			Assert.Equal(Color.FromArgb(50, 100, 150).ToArgb(), GameUtilities.GameUtilities.BlendColor(a, b, 0.25).ToArgb());
			Assert.Equal(b.ToArgb(), GameUtilities.GameUtilities.BlendColor(a, b, 3).ToArgb());
		}
	}
}
