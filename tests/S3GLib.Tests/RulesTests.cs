/*
 * Checks the byte-level and parsing rules with small hand-built inputs: packet framing and CRC,
 * reply decoding, G-code modal state, driver calls, build-time estimates and step rounding. Reply
 * builds the exact framed bytes a PacketBuilder should produce. Process then feeds such a frame
 * back through a PacketProcessor. Run pushes G-code lines through a GCodeParser and runs the
 * queued commands on a RecordingDriver, so each parser test compares a list of driver calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using S3GLib.Command;
using S3GLib.Drivers;
using S3GLib.Enum;
using S3GLib.GCode;
using S3GLib.Packets;
using S3GLib.Point;
using S3GLib.Stream;
using Xunit;

namespace S3GLib.Tests
{
	/// <summary>The rules the jobs rest on: packets and CRC, the G-code parser, the estimate.</summary>
	public class RulesTests
	{
		/// <summary>Records what the parser's commands ask of a driver.</summary>
		sealed class RecordingDriver : DriverBaseImplementation
		{
			public readonly List<string> Calls = new List<string>();

			/// <summary>
			/// Starting at the origin gives relative moves and G92 a known base.
			/// </summary>
			public RecordingDriver() { currentPosition = new Point5d(); }

			/// <summary>
			/// Passes on to the base class after recording, so the driver's position keeps
			/// following the moves that later lines build on.
			/// </summary>
			public override void queuePoint(Point5d p, double feedrate) { Calls.Add("move " + p + " F" + feedrate); base.queuePoint(p, feedrate); }
			public override void setCurrentPosition(Point5d p) { Calls.Add("set " + p); base.setCurrentPosition(p); }
			/// <summary>
			/// Homing, dwells, tools and temperatures are only recorded, so they leave the position
			/// untouched.
			/// </summary>
			public override void homeAxes(List<AxisId> axes, bool positive, double feedrate) { Calls.Add("home " + string.Join("", axes) + (positive ? "+" : "-")); }
			public override void delay(long millis) { Calls.Add("delay " + millis); }
			public override void selectTool(int toolIndex) { Calls.Add("tool " + toolIndex); }
			public override void requestToolChange(int toolhead, int timeout) { Calls.Add("wait " + toolhead + " " + timeout); }
			public override void setTemperature(double t, int toolhead) { Calls.Add("temp " + t + " T" + toolhead); }
			public override void setPlatformTemperature(double t, int toolhead) { Calls.Add("platform " + t); }
		}

		static List<string> Run(params string[] lines)
		{
			var driver = new RecordingDriver();
			var parser = new GCodeParser();
			parser.init(driver);
			var commands = new Queue<DriverCommand>();
			foreach (string line in lines)
			{
				// The queue is drained after each line, so commands run in the order parsed and a
				// line sees the state the previous line left.
				parser.parse(line, commands);
				while (commands.Count > 0) commands.Dequeue().run(driver);
			}
			return driver.Calls;
		}

		static byte[] Reply(params byte[] payload)
		{
			// Frame: 0xD5, the payload length, the payload, then the CRC of the payload alone.
			var packet = new List<byte> { 0xD5, (byte)payload.Length };
			packet.AddRange(payload);
			packet.Add(IButtonCrc.compute(payload, 0, payload.Length));
			return packet.ToArray();
		}

		static PacketResponse Process(byte[] packet)
		{
			var processor = new PacketProcessor();
			for (int i = 0; i < packet.Length; i++)
			{
				// Only the final byte may report a finished packet; an early or missing completion
				// fails here.
				Assert.Equal(i == packet.Length - 1, processor.processByte(packet[i]));
			}
			return processor.getResponse();
		}

		[Fact]
		public void Crc_IsTheIButtonCrc8()
		{
			byte[] check = Encoding.ASCII.GetBytes("123456789");
			Assert.Equal(0xA1, IButtonCrc.compute(check, 0, check.Length));
			// An empty range gives zero.
			Assert.Equal(0, IButtonCrc.compute(new byte[0], 0, 0));
		}

		[Fact]
		public void PacketBuilder_FramesLittleEndianArgumentsAndCrc()
		{
			var pb = new PacketBuilder((byte)HostCommands.DELAY);
			// Only the low byte is kept, so 0x1FF gives 0xFF; 0x1234 gives 0x34 0x12, -2 gives FE
			// FF FF FF, and 1.5f gives 00 00 C0 3F.
			pb.add8(0x1FF);
			pb.add16(0x1234);
			pb.add32(-2);
			pb.addFloat(1.5f);
			// The return value is the count of characters written, without the terminating zero; a
			// limit of 2 cuts "xyz" to "xy" before the zero.
			Assert.Equal(3, pb.addString("abc", 20));
			Assert.Equal(2, pb.addString("xyz", 2));
			byte[] packet = pb.getPacket();
			byte[] payload = { 133, 0xFF, 0x34, 0x12, 0xFE, 0xFF, 0xFF, 0xFF, 0x00, 0x00, 0xC0, 0x3F, (byte)'a', (byte)'b', (byte)'c', 0, (byte)'x', (byte)'y', 0 };
			Assert.Equal(Reply(payload), packet);
		}

		[Fact]
		public void PacketResponse_ReadsInOrderSignExtendsAndKnowsItsCode()
		{
			// The first payload byte is the response code; get16, get32 and get8 then read the
			// rest in order, and the four bytes FE FF FF FF come back as -2.
			PacketResponse pr = Process(Reply(0x81, 0x34, 0x12, 0xFE, 0xFF, 0xFF, 0xFF, 7));
			Assert.True(pr.isOK());
			Assert.False(pr.isEmpty());
			Assert.Equal(0x1234, pr.get16());
			Assert.Equal(-2L, pr.get32());
			Assert.Equal(7, pr.get8());
			// Reading past the payload end throws rather than returning zero.
			Assert.Throws<IndexOutOfRangeException>(() => pr.get8());
			Assert.Equal(0x81, pr.getPayload()[0]);

			PacketResponse overflow = Process(Reply(0x82));
			Assert.Equal(ResponseCode.BUFFER_OVERFLOW, overflow.getResponseCode());
			// A reply holding only its code counts as empty.
			Assert.True(overflow.isEmpty());
			Assert.Equal(ResponseCode.UNKNOWN, Process(Reply(0x99)).getResponseCode());
			Assert.Equal(ResponseCode.TIMEOUT, PacketResponse.timeoutResponse().getResponseCode());
			Assert.False(PacketResponse.timeoutResponse().isOK());
			Assert.True(PacketResponse.okResponse().isOK());
			Assert.True(PacketResponse.okResponse().isEmpty());
		}

		[Fact]
		public void PacketProcessor_RejectsNoiseAndBadCrc()
		{
			// A first byte other than the start byte is rejected at once.
			Assert.Throws<PacketProcessor.PacketNoiseException>(() => new PacketProcessor().processByte(0x00));
			byte[] reply = Reply(0x81, 5);
			// Flipping one bit of the CRC byte must be caught.
			reply[reply.Length - 1] ^= 0x01;
			Assert.Throws<PacketProcessor.CRCException>(() => Process(reply));
		}

		[Fact]
		public void Parser_KeepsModalStateAcrossLines()
		{
			Assert.Equal(new[] {
				"move (10, 20, 0, 0, 0) F1200",
				"move (10, 20, 0, 0, 0) F0",        // G0 rapid: the fastest safe feedrate; F stays modal
				"move (35.4, 20, 0, 0, 0) F600",    // G20 inches, G91 relative
				"move (35.4, 20, 0, 2, 0) F600",    // M83: E relative, on A for tool 0
				"move (35.4, 20, 0, 3, 0) F600",
				"tool 1",
				"move (35.4, 20, 0, 3, 4) F600",    // tool 1 extrudes on B; G90 back to absolute, G21 mm
				"move (1, 20, 0, 3, 4) F600" },     // a line of coordinates alone repeats the move
				Run("G21", "G90", "G1 X10 Y20 F1200", "G0 F600", "G20", "G91", "G1 X1", "G21", "M83", "G1 E2", "G1 E1", "T1", "G90", "G1 E4", "X1"));
		}

		[Fact]
		public void Parser_PositionHomingTemperaturesAndUnknownCodes()
		{
			Assert.Equal(new[] {
				"set (5, 0, 0, 0, 0)",
				"move (5, 0, 1, 0, 0) F0",
				"set (0, 0, 0, 0, 0)",
				"home Z+",
				"home XYZ-",
				"temp 210 T0", "wait 0 120",
				"platform 60", "wait 0 120",
				"delay 2000", "delay 250",
				"wait 1 30" },
				Run("G92 X5", "G91", "G1 Z1", "G92", "G162 Z", "G28", "M999", "G17", "; just a comment", "", "M117 Going up",
					"M109 S210", "M190 S60", "G4 S2", "G4 P250", "M6 T1 P30"));
		}

		[Fact]
		public void Estimate_AddsMovesAtSafeOrGivenFeedratesHomingAndDwells()
		{
			var driver = new EstimationDriver();
			var parser = new GCodeParser();
			parser.init(driver);
			var commands = new Queue<DriverCommand>();
			// Z 11.7 mm at the Z limit of 1170 mm/min: 0.6 s; back home at Z's 1100 mm/min homing feedrate: 0.638 s;
			// X 30 / Y 40 = 50 mm at 3000 mm/min: 1 s; E alone 5 mm at 300 mm/min: 1 s; a 0.5 s dwell
			foreach (string line in new[] { "G1 Z11.7", "G28 Z", "G1 X30 Y40 F3000", "G1 E5 F300", "G4 P500", "G1 E5" })
			{
				parser.parse(line, commands);
				while (commands.Count > 0) commands.Dequeue().run(driver);
			}
			Assert.Equal(0.6 + 11.7 / 1100 * 60 + 1 + 1 + 0.5, driver.getBuildTime(), 6);
			// 3665 s is one hour, one minute and five seconds; 0.2 s shows as zero.
			Assert.Equal("1:01:05", EstimationDriver.getBuildTimestring(3665));
			Assert.Equal("0:00:00", EstimationDriver.getBuildTimestring(0.2));
		}

		[Fact]
		public void Point5d_MmToStepsCarriesRoundingIntoExcess()
		{
			var model = new S3GLib.Machine.MachineModel();   // X 94.139704 steps/mm
			var excess = new Point5d();
			// 0.01 mm is about 0.94 steps, which rounds to 1 and leaves about -0.06 in excess.
			Point5d first = model.mmToSteps(new Point5d(0.01, 0, 0, 0, 0), excess);
			Point5d second = model.mmToSteps(new Point5d(0.01, 0, 0, 0, 0), excess);
			Assert.Equal(1, first.x());
			Assert.Equal(1, second.x());                      // 0.94 + 0.88 - 1 rounds up again
			// Two rounded steps against 1.88 true steps leave about -0.12 carried forward.
			Assert.Equal(2 * 0.94139704 - 2, excess.x(), 9);
		}
	}
}
