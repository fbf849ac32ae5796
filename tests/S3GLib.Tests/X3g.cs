/*
 * Walks an .x3g byte array packet by packet: each command byte is followed by a fixed-size
 * argument block, or a tool packet whose length is read from its third argument byte; the command
 * and its copied arguments are collected in file order.
 */
using System;
using System.Collections.Generic;
using S3GLib.Enum;

namespace S3GLib.Tests
{
	/// <summary>Test helper: splits an .x3g file into its action packets by their argument lengths.</summary>
	internal static class X3g
	{
		internal sealed class Packet
		{
			public HostCommands Command;
			public byte[] Args;
		}

		static int ArgLength(HostCommands command, byte[] data, int at)
		{
			switch (command)
			{
				// Three fixed bytes, the third telling how many more follow.
				case HostCommands.TOOL_COMMAND: return 3 + data[at + 2];
				case HostCommands.QUEUE_POINT_NEW: return 25;
				case HostCommands.QUEUE_ABSOLUTE_POINT_NEW: return 24;
				case HostCommands.QUEUE_EXTENDED_POINT_NEW: return 31;
				case HostCommands.SET_POSITION: return 20;
				case HostCommands.FIND_AXES_MINIMUM:
				case HostCommands.FIND_AXES_MAXIMUM: return 7;
				case HostCommands.DELAY: return 4;
				case HostCommands.CHANGE_TOOL:
				case HostCommands.ENABLE_AXES: return 1;
				case HostCommands.WAIT_FOR_TOOL:
				case HostCommands.PLATFORM_RESET: return 5;
				// Any other command stops the walk, because its length is not known.
				default: throw new NotSupportedException("no length for " + command);
			}
		}

		internal static List<Packet> Read(byte[] data)
		{
			var packets = new List<Packet>();
			for (int i = 0; i < data.Length;)
			{
				var command = (HostCommands)data[i];
				int length = ArgLength(command, data, i + 1);
				// A length that runs past the end of the data throws.
				packets.Add(new Packet { Command = command, Args = data.AsSpan(i + 1, length).ToArray() });
				i += 1 + length;
			}
			return packets;
		}
	}
}
