using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using CambienceEcology;
using ToolAssembly;
using Xunit;

namespace Tests.Tools
{
	/// <summary>
	/// The tool items as the program makes them: by name from the factory, placed in an ecology,
	/// fed through connections from a meter's hook, settings set through their own FromXML.
	/// </summary>
	public class ToolTests : IDisposable
	{
		Form form = new Form();
		CustomEcology eco = new CustomEcology();
		int next = 0;

		public ToolTests()
		{
			// the factory finds types among the loaded assemblies, as the module loader leaves them
			typeof(ToolPlug).ToString();
			form.Size = new Size(900, 700);
			eco.Dock = DockStyle.Fill;
			form.Controls.Add(eco);
			form.Show();
		}

		public void Dispose()
		{
			form.Dispose();
		}

		EcologyItem Make(string name)
		{
			EcologyItem item = (EcologyItem)EcologyItemFactory.Instance.CreateItem("ToolAssembly." + name);
			item.Location = new Point(20 + 170 * (next % 5), 20 + 200 * (next / 5));
			next++;
			eco.AddItem(item);
			return item;
		}

		/// <summary>A meter wired from its hook to the item's socket.</summary>
		EcologyItem Source(EcologyItem item, int socket)
		{
			EcologyItem meter = Make("MeterItem");
			eco.AddConnection(new ItemConnection(meter.Hooks[0], item.Sockets[socket]));
			return meter;
		}

		static void Send(EcologyItem source, double v, double min = 0, double max = 10)
		{
			source.Hooks[0].DoNotify(new ScaledValue(null, min, max, min, v));
		}

		static double Out(EcologyItem item, int hook = 0)
		{
			return item.Hooks[hook].LastValue.Value;
		}

		/// <summary>Applies "name=value;..." through the item's own ToXML/FromXML.</summary>
		static void Set(EcologyItem item, string settings)
		{
			XmlElement x = item.ToXML(new XmlDocument());
			foreach(string kv in settings.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				x.SetAttribute(kv.Split('=')[0], kv.Split('=')[1]);
			item.FromXML(x);
		}

		[Theory]
		[InlineData("MeterItem", "", new double[] { 4 }, 0, 4)]
		[InlineData("HistoryItem", "", new double[] { 4 }, 0, 4)]
		[InlineData("BoosterItem", "buffersize=3;leftpos=0;rightpos=1;leftlevel=1;rightlevel=0;degree=1", new double[] { 2, 8, 4 }, 0, 8)]
		[InlineData("SmootherItem", "buffersize=3;leftpos=0;rightpos=1;leftlevel=1;rightlevel=0;degree=1", new double[] { 2, 8, 5 }, 0, 5)]
		[InlineData("ReducerItem", "buffersize=3;leftpos=0;rightpos=1;leftlevel=1;rightlevel=0;degree=1", new double[] { 2, 8, 4 }, 0, 2)]
		[InlineData("ThresholdItem", "leftpos=0.25;rightpos=0.75;leftlevel=0;rightlevel=1;degree=1", new double[] { 6 }, 0, 0.3)]
		[InlineData("InverseItem", "", new double[] { 3 }, 0, 7)]
		[InlineData("RangeItem", "min=2;max=5;value=3", new double[] { 7 }, 0, 5)]
		[InlineData("ScaleItem", "min=2;max=5", new double[] { 5 }, 0, 3.5)]
		[InlineData("TrigItem", "operation=Sine;units=0", new double[] { 30 }, 0, 0.5)]
		[InlineData("TrigItem", "operation=Sine;units=1", new double[] { Math.PI / 2 }, 0, 1)]
		[InlineData("AccumulatorItem", "operation=Add;depth=2", new double[] { 1, 2, 3 }, 0, 6)]
		[InlineData("AccumulatorItem", "operation=Root;depth=1", new double[] { 2, 9 }, 0, 3)]
		[InlineData("StatisticItem", "operation=Average;depth=3", new double[] { 2, 5, 7, 4 }, 0, 4.5)]
		[InlineData("StatisticItem", "operation=Minimum;depth=1", new double[] { 1, 6, 4 }, 0, 4)]
		[InlineData("BufferItem", "", new double[] { 1, 2, 3 }, 0, 2)]
		[InlineData("TriggerItem", "thresh=0.5;operator=IDENTITY", new double[] { 8 }, 1, 1)]
		[InlineData("TriggerItem", "thresh=0.5;operator=NOT", new double[] { 8 }, 1, 0)]
		[InlineData("TriggerItem", "thresh=0.5;operator=NOT", new double[] { 3 }, 0, 3)]
		public void OneInputItemsTurnTheirInputIntoTheirOutput(string name, string settings, double[] inputs, int hook, double expected)
		{
			EcologyItem item = Make(name);
			Set(item, settings);
			EcologyItem source = Source(item, 0);
			foreach(double v in inputs)
				Send(source, v, 0, Math.Max(10, v));
			Assert.Equal(expected, Out(item, hook), 6);
		}

		[Fact]
		public void AMeterLeftUnconnectedIsAConstantSource()
		{
			EcologyItem constant = Make("MeterItem");
			EcologyItem shown = Make("MeterItem");
			eco.AddConnection(new ItemConnection(constant.Hooks[0], shown.Sockets[0]));

			Set(constant, "min=0;max=20;value=15");

			Assert.Equal(15, Out(shown));
			Assert.Equal(20, shown.Hooks[0].LastValue.Maximum);
		}

		[Theory]
		[InlineData(2)]
		[InlineData(3)]
		[InlineData(4)]
		public void TimeCycleSendsTheTimeThroughItsCurve(int unit)
		{
			EcologyItem time = Make("TimeItem");
			// unit week, day or hour: x is the share of it gone; the curve rises straight from 0 to 1
			Set(time, "unit=" + unit + ";level1=0;level2=1;pos1=0;pos2=1;pos3=1;pos4=1;degree=1");
			double x0, x1;
			do
			{
				// again when the clock wraps around between the readings
				x0 = Share(unit, DateTime.Now);
				((TimeItem)time).UpdateTime();
				x1 = Share(unit, DateTime.Now);
			} while(x1 < x0);
			Assert.InRange(Out(time), 1 - x1 - 1e-9, 1 - x0 + 1e-9);
		}

		static double Share(int unit, DateTime t)
		{
			if(unit == 2)
				return (int)t.DayOfWeek / 6.9;
			if(unit == 3)
				return (t.Hour * 3600 + t.Minute * 60 + t.Second) / 86399.0;
			return (t.Minute * 60 + t.Second) / 3599.0;
		}

		[Fact]
		public void TwoGateCombinesItsThresholdedInputs()
		{
			EcologyItem gate = Make("GateItem");
			Set(gate, "threshA=0.5;threshB=0.5");
			EcologyItem a = Source(gate, 0);
			EcologyItem b = Source(gate, 1);
			string[] ops = { "AND", "OR", "XOR", "NAND", "NOR", "XNOR" };
			double[] aHighBLow = { 0, 1, 1, 1, 0, 0 };
			double[] bothHigh = { 1, 1, 0, 0, 0, 1 };
			double[] bothLow = { 0, 0, 0, 1, 1, 1 };

			Send(a, 8);
			Send(b, 2);
			Assert.Equal(8, Out(gate, 0));
			Assert.Equal(2, Out(gate, 1));
			for(int i = 0; i < ops.Length; i++)
			{
				Set(gate, "operator=" + ops[i]);
				Assert.Equal(aHighBLow[i], Out(gate, 2));
			}
			Send(b, 9);
			for(int i = 0; i < ops.Length; i++)
			{
				Set(gate, "operator=" + ops[i]);
				Assert.Equal(bothHigh[i], Out(gate, 2));
			}
			Send(a, 1);
			Send(b, 3);
			for(int i = 0; i < ops.Length; i++)
			{
				Set(gate, "operator=" + ops[i]);
				Assert.Equal(bothLow[i], Out(gate, 2));
			}
		}

		[Fact]
		public void ArithmeticAppliesEachOperationToItsTwoInputs()
		{
			ArithmeticItem item = (ArithmeticItem)Make("ArithmeticItem");
			EcologyItem y = Source(item, 0);
			EcologyItem z = Source(item, 1);
			Send(y, 8, 0, 100);
			Send(z, 2, 0, 100);

			ArithmeticOperation[] ops = { ArithmeticOperation.Add, ArithmeticOperation.Subtract, ArithmeticOperation.Multiply,
				ArithmeticOperation.Divide, ArithmeticOperation.Exponent, ArithmeticOperation.Root, ArithmeticOperation.Logarithm };
			double[] expected = { 10, 6, 16, 4, 64, Math.Sqrt(8), 3 };
			for(int i = 0; i < ops.Length; i++)
			{
				item.Operation = ops[i];
				Assert.Equal(expected[i], Out(item), 6);
			}
		}

		[Fact]
		public void ChangingTheAccumulatorsOperationRecomputesTheLastUpdate()
		{
			AccumulatorItem item = (AccumulatorItem)Make("AccumulatorItem");
			Set(item, "operation=Add;depth=2");
			EcologyItem source = Source(item, 0);
			foreach(double v in new double[] { 2, 3, 4 })
				Send(source, v, 0, 100);
			Assert.Equal(9, Out(item));
			item.Operation = ArithmeticOperation.Multiply;
			Assert.Equal(24, Out(item));
		}

		[Fact]
		public void ItemsTakeInputsBeyondTheirValueBoxesAndBoundsUnderOneApart()
		{
			// a region's sample count can pass the value boxes' limit of 10000
			EcologyItem arith = Make("ArithmeticItem");
			Send(Source(arith, 0), 20000, 0, 40000);
			Assert.Equal(10000, Out(arith));
			Send(Source(Make("AccumulatorItem"), 0), 20000, 0, 40000);
			Send(Source(Make("TrigItem"), 0), 20000, 0, 40000);

			EcologyItem meter = Make("MeterItem");
			Send(Source(meter, 0), 0.25, 0, 0.5);
			Assert.Equal(0.25, Out(meter), 6);
			EcologyItem scale = Make("ScaleItem");
			Set(scale, "min=0;max=1");
			Send(Source(scale, 1), 0.7, 0.5, 10);
			Assert.Equal(0.5, scale.Hooks[0].LastValue.Minimum);
		}

		[Fact]
		public void StatisticCombinesTheConnectedInputsInTheNewestInputsRange()
		{
			EcologyItem item = Make("AverageItem");
			Set(item, "operation=Average");
			Send(Source(item, 0), 2);
			Send(Source(item, 2), 0.6, 0, 1);

			// sockets 1 and 3 are unconnected and left out
			Assert.Equal(0.4, Out(item), 6);
			Assert.Equal(1, item.Hooks[0].LastValue.Maximum);
			Set(item, "operation=Maximum");
			Assert.Equal(0.6, Out(item), 6);
			Set(item, "operation=Minimum");
			Assert.Equal(0.2, Out(item), 6);
		}

		[Fact]
		public void ArithmeticClampsToTheDominantRangeAndGuardsDivisionByZero()
		{
			ArithmeticItem item = (ArithmeticItem)Make("ArithmeticItem");
			Set(item, "operation=Add;y-dominant=True");
			EcologyItem y = Source(item, 0);
			EcologyItem z = Source(item, 1);
			Send(y, 8, 0, 10);
			Send(z, 50, 0, 100);

			// 58 is out of Y's range 0..10; with Z dominant it fits in 0..100
			Assert.Equal(10, Out(item));
			Set(item, "y-dominant=False");
			Assert.Equal(58, Out(item));

			Send(z, 0, 0, 100);
			item.Operation = ArithmeticOperation.Divide;
			Assert.Equal(100, Out(item));
			item.Operation = ArithmeticOperation.Root;
			Assert.Equal(100, Out(item));
			Send(y, 0, 0, 10);
			Send(z, 2, 0, 100);
			item.Operation = ArithmeticOperation.Logarithm;
			Assert.Equal(0, Out(item));
		}

		[Fact]
		public void LoadedUnitsApplyToTheTrigItemsResultAtOnce()
		{
			EcologyItem trig = Make("TrigItem");
			Set(trig, "operation=Sine;units=0");
			Send(Source(trig, 0), Math.PI / 2);
			Set(trig, "units=1");
			Assert.Equal(1, Out(trig), 6);
		}

		[Fact]
		public void UnconnectedSocketsUseTheItemsConstants()
		{
			// Arithmetic: Z unconnected takes its constant
			EcologyItem arith = Make("ArithmeticItem");
			Set(arith, "operation=Multiply;z-factor=3");
			Send(Source(arith, 0), 4, 0, 100);
			Assert.Equal(12, Out(arith));

			// Range: a connected minimum socket takes the input's minimum, the maximum stays constant
			EcologyItem range = Make("RangeItem");
			Set(range, "min=0;max=5;value=1");
			EcologyItem min = Source(range, 1);
			Send(min, 4, 3, 10);
			Send(Source(range, 0), 1);
			Assert.Equal(3, Out(range));
			Assert.Equal(5, range.Hooks[0].LastValue.Maximum);

			// Booster: with socket 1 unconnected the time multiple is not applied
			EcologyItem booster = Make("BoosterItem");
			Set(booster, "timemultiple=3;leftpos=0;rightpos=1;leftlevel=1;rightlevel=0;degree=1");
			Send(Source(booster, 0), 2);
			Assert.Equal(2, Out(booster), 6);
		}

		[Fact]
		public void EverySettingComesBackFromAnEcologyFile()
		{
			string[] items = {
				"MeterItem", "min=2;max=5;value=3",
				"TimeItem", "pos1=0.3;pos2=0.7;pos3=0.8;pos4=0.9;level1=0.2;level2=0.9;degree=1.5;unit=2;pinned=True",
				"GateItem", "threshA=0.3;threshB=0.6;operator=XNOR",
				"TriggerItem", "thresh=0.4;operator=NOT",
				"BoosterItem", "timemultiple=2;buffersize=5;decayrate=1;leftpos=0.1;rightpos=0.7;leftlevel=0.2;rightlevel=0.8;degree=2",
				"SmootherItem", "timemultiple=2;buffersize=5;decayrate=1;leftpos=0.1;rightpos=0.7;leftlevel=0.2;rightlevel=0.8;degree=2",
				"ReducerItem", "timemultiple=2;buffersize=5;decayrate=1;leftpos=0.1;rightpos=0.7;leftlevel=0.2;rightlevel=0.8;degree=2",
				"ThresholdItem", "leftpos=0.1;rightpos=0.7;leftlevel=0.2;rightlevel=0.8;degree=2",
				"RangeItem", "min=2;max=5;value=3",
				"ScaleItem", "min=-5;max=-2",
				"ArithmeticItem", "operation=Exponent;y-dominant=False;y-factor=3.00;z-factor=2.00",
				"AverageItem", "operation=Average",
				"TrigItem", "operation=ArcTangent;units=1",
				"AccumulatorItem", "operation=Multiply;depth=4",
				"StatisticItem", "operation=Minimum;depth=4",
				"InverseItem", "", "BufferItem", "", "HistoryItem", "" };
			for(int i = 0; i < items.Length; i += 2)
				Set(Make(items[i]), items[i + 1]);
			string file = Path.Combine(Path.GetTempPath(), "cambience-tools-" + Guid.NewGuid().ToString("N") + ".eco");
			eco.SaveEcology(file);

			CustomEcology loaded = new CustomEcology();
			form.Controls.Add(loaded);
			Assert.True(loaded.LoadEcology(file));
			File.Delete(file);

			Assert.Equal(items.Length / 2, loaded.ItemCount);
			for(int i = 0; i < items.Length; i += 2)
			{
				XmlElement x = ((EcologyItem)loaded.Items[i / 2]).ToXML(new XmlDocument());
				Assert.Equal("ToolAssembly." + items[i], loaded.Items[i / 2].GetType().FullName);
				foreach(string kv in items[i + 1].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string want = kv.Split('=')[1], got = x.GetAttribute(kv.Split('=')[0]);
					double w, g;
					if(double.TryParse(want, out w) && double.TryParse(got, out g))
						Assert.True(Math.Abs(w - g) < 1e-9, items[i] + " " + kv + " came back as " + got);
					else
						Assert.Equal(want, got, true);
				}
			}
		}
	}
}
