using System;
using System.Text;

namespace MileRia.Connection
{
    /// <summary>
    /// Status code in the data byte of a printer's '0' reply.
    /// </summary>
    public enum UdpPrinterStatus
    {
        Idle = 0,
        Printing = 1
    }

    /// <summary>
    /// What a LAN printer last reported over UDP. The reply layouts: '0' one status byte; 'V' the
    /// version text; 'T' six 16-bit values (high byte first) in tenths of a degree: extruder 0
    /// actual and target, extruder 1 actual and target, bed actual and target; 'S' the progress in
    /// percent, then the name of the file being printed. Any change raises UdpPrinterStatusChanged.
    /// </summary>
    public class UdpPrinter
    {
        public EventHandler<UdpPrinterStatus> UdpPrinterStatusChanged;

        public UdpPrinterStatus UdpPrinterStatus { get; private set; }
        public string Version { get; private set; } = "";
        public float Extruder0Temperature { get; private set; }
        public float Extruder0TargetTemperature { get; private set; }
        public float Extruder1Temperature { get; private set; }
        public float Extruder1TargetTemperature { get; private set; }
        public float BedTemperature { get; private set; }
        public float BedTargetTemperature { get; private set; }
        public int PrintProgress { get; private set; }
        public string PrintFileName { get; private set; } = "";

        public void SetPrinterStatus(byte status)
        {
            var old = UdpPrinterStatus;
            UdpPrinterStatus = (UdpPrinterStatus)status;
            OnChanged(old != UdpPrinterStatus);
        }

        public void SetVersion(byte[] data)
        {
            var old = Version;
            Version = Encoding.ASCII.GetString(data).TrimEnd('\0');
            OnChanged(old != Version);
        }

        public void SetTemperature(byte[] data)
        {
            if (data.Length < 12)
                return;
            var old = (Extruder0Temperature, Extruder0TargetTemperature, Extruder1Temperature, Extruder1TargetTemperature, BedTemperature, BedTargetTemperature);
            Extruder0Temperature = Tenths(data, 0);
            Extruder0TargetTemperature = Tenths(data, 2);
            Extruder1Temperature = Tenths(data, 4);
            Extruder1TargetTemperature = Tenths(data, 6);
            BedTemperature = Tenths(data, 8);
            BedTargetTemperature = Tenths(data, 10);
            OnChanged(old != (Extruder0Temperature, Extruder0TargetTemperature, Extruder1Temperature, Extruder1TargetTemperature, BedTemperature, BedTargetTemperature));
        }

        public void SetPrintDetail(byte[] data)
        {
            if (data.Length < 1)
                return;
            var old = (PrintProgress, PrintFileName);
            PrintProgress = data[0];
            PrintFileName = Encoding.ASCII.GetString(data, 1, data.Length - 1).TrimEnd('\0');
            OnChanged(old != (PrintProgress, PrintFileName));
        }

        private static float Tenths(byte[] data, int index)
        {
            return ((data[index] << 8) | data[index + 1]) / 10f;
        }

        private void OnChanged(bool changed)
        {
            if (changed)
            {
                UdpPrinterStatusChanged?.Invoke(this, UdpPrinterStatus);
            }
        }
    }
}
