// Stand-in for an S3G printer board (a device that can't be had): what the board keeps (EEPROM, position,
// heaters, SD card) and the answer to each request payload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace S3GBoard
{
    class Board
    {
        public const int FirmwareVersion = 705; // reported as 7.5
        const int Axes = 5;

        public int PacketCount, SentPacketCount, PacketFailureCount, PacketRetryCount, NoiseByteCount;
        /// <summary>
        /// EEPROM writes stay in this array only. The image file read by the constructor is never
        /// written back, so nothing written here survives a restart, unlike a board's EEPROM.
        /// </summary>
        public readonly byte[] Eeprom = new byte[Map.SIZE];
        readonly object sync = new object();
        readonly int[] position = new int[Axes];
        readonly Dictionary<int, Heater> heaters = new Dictionary<int, Heater>(); // tool * 2, + 1 for its platform
        readonly Dictionary<(int, byte), byte[]> toolSettings = new Dictionary<(int, byte), byte[]>();
        readonly SortedDictionary<string, byte[]> sdCard = new SortedDictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        MemoryStream capture;
        string captureName, buildName = "", lcdMessage = "";
        IEnumerator<string> fileList;
        Thread playback;
        volatile bool paused;
        volatile int buildId;

        public Board(string eepromImage)
        {
            if (eepromImage != null && File.Exists(eepromImage))
            {
                byte[] image = File.ReadAllBytes(eepromImage);
                Array.Fill(Eeprom, (byte)0xFF);
                Array.Copy(image, Eeprom, Math.Min(image.Length, Map.SIZE));
            }
            else
            {
                Factory();
            }
        }

        void Factory()
        {
            Array.Fill(Eeprom, (byte)0xFF);
            Array.Clear(Eeprom, Map.MACHINE_NAME, 16);
            Encoding.ASCII.GetBytes("S3GBoard").CopyTo(Eeprom, Map.MACHINE_NAME);
            Eeprom[Map.TOOL_COUNT] = 1;
            Eeprom[Map.ACCELERATION_STATE] = 1;
            Array.Fill(Eeprom, (byte)118, Map.DIGI_POT_SETTINGS, Axes);
            Array.Clear(Eeprom, Map.AXIS_HOME_POSITIONS, Axes * 4);
            int[] lengths = { 250, 250, 200, 0, 0 }, stepsPerMM = { 94139704, 94139704, 400000000, 0, 0 }; // mm, x 1,000,000
            for (int i = 0; i < Axes; i++)
            {
                BitConverter.GetBytes(lengths[i]).CopyTo(Eeprom, Map.AXIS_LENGTHS + i * 4);
                BitConverter.GetBytes(stepsPerMM[i]).CopyTo(Eeprom, Map.AXIS_STEPS_PER_MM + i * 4);
            }
            for (int sensor = 0; sensor < 2; sensor++) // a 100 kOhm thermistor at 25 C, beta 4067
            {
                int at = Map.THERM_TABLE + sensor * 16;
                BitConverter.GetBytes(100000).CopyTo(Eeprom, at);
                BitConverter.GetBytes(25).CopyTo(Eeprom, at + 4);
                BitConverter.GetBytes(4067).CopyTo(Eeprom, at + 8);
            }
        }

        public byte[] Handle(byte[] request)
        {
            var r = new Reader(request);
            var o = new Writer(Reply.SUCCESS);
            try
            {
                lock (sync)
                {
                    byte cmd = r.U8();
                    if (cmd >= 0x80 && capture != null)
                    {
                        capture.Write(request); // an SD capture stores the action instead of running it
                    }
                    else if (cmd >= 0x80 ? !Act(cmd, r) : !Query(cmd, r, o))
                    {
                        return new[] { Reply.UNSUPPORTED };
                    }
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is ArgumentException)
            {
                return new[] { Reply.GENERIC_ERROR }; // payload shorter than the command needs, or outside the EEPROM
            }
            return o.ToArray();
        }

        bool Query(byte cmd, Reader r, Writer o)
        {
            switch (cmd)
            {
                case Host.GET_VERSION: r.U16(); o.U16(FirmwareVersion); break;
                case Host.INIT: case Host.ABORT: StopBuild(); break;
                case Host.PAUSE_RESUME: paused = !paused; break;
                case Host.TOOL_QUERY: return ToolQuery(r.U8(), r.U8(), r, o);
                case Host.IS_FINISHED: o.U8(playback == null ? 1 : 0); break;
                case Host.READ_FROM_EEPROM:
                    {
                        int offset = r.U16(), length = r.U8();
                        o.Bytes(Eeprom.AsSpan(offset, length).ToArray());
                        break;
                    }
                case Host.WRITE_TO_EEPROM:
                    {
                        int offset = r.U16(), length = r.U8();
                        r.Bytes(length).CopyTo(Eeprom, offset);
                        o.U8(length);
                        break;
                    }
                case Host.CAPTURE_TO_FILE:
                    captureName = r.CString();
                    capture = new MemoryStream();
                    o.U8(Reply.SD_SUCCESS);
                    break;
                case Host.END_CAPTURE:
                    o.U32(capture == null ? 0 : capture.Length);
                    if (capture != null)
                    {
                        sdCard[captureName] = capture.ToArray();
                    }
                    capture = null;
                    break;
                case Host.PLAYBACK_CAPTURE:
                    {
                        string name = r.CString();
                        o.U8(!sdCard.ContainsKey(name) ? Reply.SD_NO_FILE : playback != null ? Reply.SD_LOCKED : Reply.SD_SUCCESS);
                        if (o.Last == Reply.SD_SUCCESS)
                        {
                            StartBuild(name, sdCard[name]);
                        }
                        break;
                    }
                case Host.RESET:
                    StopBuild();
                    capture = null;
                    Array.Clear(position);
                    heaters.Clear();
                    break;
                case Host.LIST_FILES:
                    if (r.U8() != 0 || fileList == null)
                    {
                        fileList = sdCard.Keys.ToList().GetEnumerator();
                    }
                    o.U8(Reply.SD_SUCCESS);
                    o.CString(fileList.MoveNext() ? fileList.Current : "");
                    break;
                case Host.GET_BUILD_NAME: o.CString(buildName); break;
                case Host.GET_POSITION:
                    foreach (int steps in position)
                    {
                        o.U32(steps);
                    }
                    o.U16(0); // endstops: none triggered
                    break;
                case Host.GET_COMMUNICATIONS_STATS:
                    foreach (int count in new[] { PacketCount, SentPacketCount, PacketFailureCount, PacketRetryCount, NoiseByteCount })
                    {
                        o.U32(count);
                    }
                    break;
                default: return false;
            }
            return true;
        }

        // Runs one action; reads exactly its arguments, so that a captured file can be played back in sequence.
        bool Act(byte cmd, Reader r)
        {
            switch (cmd)
            {
                case Host.FIND_AXES_MINIMUM: case Host.FIND_AXES_MAXIMUM:
                    {
                        int axes = r.U8();
                        r.U32(); r.U16(); // step interval, timeout
                        for (int i = 0; i < Axes; i++)
                        {
                            if ((axes & (1 << i)) != 0)
                            {
                                position[i] = cmd == Host.FIND_AXES_MINIMUM ? 0 : MaximumEnd(i);
                            }
                        }
                        break;
                    }
                // The delay is read but not waited for, so playback goes straight on to the next
                // action.
                case Host.DELAY: r.U32(); break;
                case Host.CHANGE_TOOL: r.U8(); break;
                // The wait is skipped: its arguments are read and playback goes on at once,
                // whatever the heater's temperature, unlike a board, which holds its queue until
                // the tool is ready.
                case Host.WAIT_FOR_TOOL: case Host.WAIT_FOR_PLATFORM: r.U8(); r.U16(); r.U16(); break;
                case Host.TOOL_COMMAND:
                    {
                        int tool = r.U8();
                        byte sub = r.U8();
                        return ToolAction(tool, sub, r.Bytes(r.U8()));
                    }
                case Host.ENABLE_AXES: r.U8(); break;
                case Host.QUEUE_ABSOLUTE_POINT_NEW: Move(r, 0); r.U32(); break;
                case Host.SET_POSITION: Move(r, 0); break;
                case Host.QUEUE_POINT_NEW:
                    {
                        int[] steps = Steps(r);
                        r.U32();
                        Move(steps, r.U8());
                        break;
                    }
                case Host.QUEUE_EXTENDED_POINT_NEW:
                    {
                        int[] steps = Steps(r);
                        r.U32();
                        Move(steps, r.U8());
                        r.U32(); r.U16(); // distance, feedrate
                        break;
                    }
                case Host.STORE_HOME_POSITIONS: case Host.RECALL_HOME_POSITIONS:
                    {
                        int axes = r.U8();
                        for (int i = 0; i < Axes; i++)
                        {
                            if ((axes & (1 << i)) == 0)
                            {
                                continue;
                            }
                            if (cmd == Host.STORE_HOME_POSITIONS)
                            {
                                BitConverter.GetBytes(position[i]).CopyTo(Eeprom, Map.AXIS_HOME_POSITIONS + i * 4);
                            }
                            else
                            {
                                position[i] = BitConverter.ToInt32(Eeprom, Map.AXIS_HOME_POSITIONS + i * 4);
                            }
                        }
                        break;
                    }
                case Host.SET_POT_VALUE: r.U8(); r.U8(); break; // stepper, reference value
                case Host.SET_RGB_LED:
                    {
                        byte[] led = r.Bytes(5); // red, green, blue, blink, effect
                        Show($"led {led[0]} {led[1]} {led[2]}");
                        break;
                    }
                case Host.BUZZER_REPEATS: Show($"beep {r.U16()} Hz {r.U16()} ms"); r.U8(); break;
                case Host.USER_INPUT: r.U8(); r.U16(); r.U8(); break;
                case Host.DISPLAY_MESSAGE:
                    {
                        int options = r.U8();
                        r.U8(); r.U8(); r.U8(); // position, seconds
                        string text = r.CString();
                        lcdMessage = (options & Host.APPEND_TO_MESSAGE) != 0 ? lcdMessage + text : text;
                        if ((options & Host.LAST_MESSAGE) != 0)
                        {
                            Show("lcd " + lcdMessage);
                        }
                        break;
                    }
                case Host.UPDATE_BUILD_PROGRESS: r.U8(); r.U8(); break;
                case Host.PLAY_SONG: Show("song " + r.U8()); break;
                case Host.LEGACY_RESET_TO_FACTORY: r.U8(); r.U8(); Factory(); break;
                case Host.STORE_HOST_ACTION: r.U32(); buildName = r.CString(); Show("build start " + buildName); break;
                case Host.SEND_HOST_NOTIFICATION: Show("build end " + r.U8()); break;
                case Host.QUEUE_AND_SET_ACCELERATION_TOGGLE: r.U8(); break;
                case Host.ADVANCED_VERSION_INFO: r.Bytes(20); break;
                case Host.PAUSE_AT_ZPOS: r.U32(); break;
                case Host.RECALL_HOST_ACTION: r.U8(); r.U8(); break;
                default: return false;
            }
            return true;
        }

        bool ToolAction(int tool, byte sub, byte[] data)
        {
            switch (sub)
            {
                case Slave.SET_TEMP: case Slave.SET_PLATFORM_TEMP:
                    Heater(tool, sub == Slave.SET_PLATFORM_TEMP).Target = data[0] | data[1] << 8;
                    return true;
                case Slave.TOGGLE_FAN:
                    Show($"fan {tool} " + (data[0] != 0 ? "on" : "off"));
                    toolSettings[(tool, sub)] = data;
                    return true;
                case Slave.SET_MOTOR_1_PWM: case Slave.SET_MOTOR_2_PWM: case Slave.SET_MOTOR_2_RPM: case Slave.TOGGLE_MOTOR_2:
                case Slave.TOGGLE_VALVE: case Slave.SET_SERVO_1_POS: case Slave.SET_SERVO_2_POS:
                case Slave.AMB_ENABLE: case Slave.SET_COOLING_FAN:
                    toolSettings[(tool, sub)] = data;
                    return true;
            }
            return false;
        }

        bool ToolQuery(int tool, byte sub, Reader r, Writer o)
        {
            switch (sub)
            {
                case Slave.GET_TEMP: o.U16(Heater(tool, false).Current()); break;
                case Slave.GET_SP: o.U16(Heater(tool, false).Target); break;
                case Slave.GET_PLATFORM_TEMP: o.U16(Heater(tool, true).Current()); break;
                case Slave.GET_PLATFORM_SP: o.U16(Heater(tool, true).Target); break;
                case Slave.GET_TOOL_STATUS: o.U8(Heater(tool, false).Ready() ? 1 : 0); break; // bit 0: extruder ready
                case Slave.GET_PID_STATE:
                    foreach (Heater heater in new[] { Heater(tool, false), Heater(tool, true) })
                    {
                        int now = heater.Current();
                        o.U16(heater.Target - now);
                        o.U16(now - heater.LastRead);
                        o.U16(heater.Target > now ? 255 : 0);
                        heater.LastRead = now;
                    }
                    break;
                case Slave.GET_MOTOR_1_PWM: o.U8(Setting(tool, Slave.SET_MOTOR_1_PWM, 1)[0]); break;
                case Slave.GET_MOTOR_2_PWM: o.U8(Setting(tool, Slave.SET_MOTOR_2_PWM, 1)[0]); break;
                case Slave.GET_MOTOR_1_RPM: o.U32(0); break; // motor 1 is driven by PWM only
                case Slave.GET_MOTOR_2_RPM: o.U32(BitConverter.ToUInt32(Setting(tool, Slave.SET_MOTOR_2_RPM, 4))); break;
                case Slave.WRITE_TO_EEPROM:
                    {
                        int offset = r.U16(), length = r.U8();
                        r.Bytes(length).CopyTo(Eeprom, (tool == 1 ? Map.T1_DATA_BASE : Map.T0_DATA_BASE) + offset);
                        o.U8(length);
                        break;
                    }
                default: return false;
            }
            return true;
        }

        // What a user would see or hear at the board (display, LEDs, buzzer, fan) goes to the standard output.
        static void Show(string text)
        {
            Console.WriteLine(text);
        }

        byte[] Setting(int tool, byte sub, int size)
        {
            return toolSettings.TryGetValue((tool, sub), out byte[] data) && data.Length >= size ? data : new byte[size];
        }

        Heater Heater(int tool, bool platform)
        {
            int key = tool * 2 + (platform ? 1 : 0);
            if (!heaters.ContainsKey(key))
            {
                heaters[key] = new Heater();
            }
            return heaters[key];
        }

        // The far end of an axis: its length (mm) times its steps per mm (x 1,000,000), as kept in the EEPROM.
        int MaximumEnd(int axis)
        {
            int length = BitConverter.ToInt32(Eeprom, Map.AXIS_LENGTHS + axis * 4);
            int stepsPerMM = BitConverter.ToInt32(Eeprom, Map.AXIS_STEPS_PER_MM + axis * 4);
            return length <= 0 || stepsPerMM <= 0 ? 0 : (int)((long)length * stepsPerMM / 1000000);
        }

        static int[] Steps(Reader r)
        {
            var steps = new int[Axes];
            for (int i = 0; i < Axes; i++)
            {
                steps[i] = (int)r.U32();
            }
            return steps;
        }

        void Move(Reader r, int relative)
        {
            Move(Steps(r), relative);
        }

        // Each axis whose bit is set in `relative` moves by its value; the others go to it.
        void Move(int[] steps, int relative)
        {
            for (int i = 0; i < Axes; i++)
            {
                position[i] = (relative & (1 << i)) != 0 ? position[i] + steps[i] : steps[i];
            }
        }

        void StartBuild(string name, byte[] file)
        {
            buildName = name;
            paused = false;
            int id = ++buildId;
            playback = new Thread(() =>
            {
                var r = new Reader(file);
                try
                {
                    while (id == buildId && r.More)
                    {
                        while (paused && id == buildId)
                        {
                            Thread.Sleep(20);
                        }
                        lock (sync)
                        {
                            if (id != buildId || !Act(r.U8(), r))
                            {
                                break;
                            }
                        }
                        Thread.Sleep(5);
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    // a truncated last command ends the build
                }
                lock (sync)
                {
                    if (id == buildId)
                    {
                        playback = null;
                    }
                }
            }) { IsBackground = true };
            playback.Start();
        }

        void StopBuild()
        {
            buildId++;
            paused = false;
            playback = null;
        }
    }

    // An extruder or platform heater: the temperature moves towards the target (or the room) at 100 C a second.
    class Heater
    {
        public int Target, LastRead = Room;
        const int Room = 25;
        double temperature = Room;
        DateTime updated = DateTime.UtcNow;

        public int Current()
        {
            double goal = Target > 0 ? Target : Room, step = (DateTime.UtcNow - updated).TotalSeconds * 100;
            updated = DateTime.UtcNow;
            temperature = Math.Abs(goal - temperature) <= step ? goal : temperature + Math.Sign(goal - temperature) * step;
            return (int)Math.Round(temperature);
        }

        public bool Ready()
        {
            return Target == 0 || Math.Abs(Current() - Target) <= 2;
        }
    }
}
