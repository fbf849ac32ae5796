/*
 * Holds the serial driver options for a printer: a driver type parsed from its name, a list of
 * baud rates split from text, and the flip-axis text.
 */
namespace MileRia.Setting
{
    using System;
    using ZenbeLio.VectorMath;
    public class WSerialDriver
    {
        public SerialDriverType Type;
        public string[] BaudRate;
        public string FlipAxisStr { get; private set; }

        public Vector3Float FlipVector
        {
            get
            {
                // Recomputed from FlipAxisStr by WMachineLan.GetFlipAxis each time it is read.
                return WMachineLan.GetFlipAxis(FlipAxisStr);
            }
        }
        public WSerialDriver(string typeStr, string rateStr,string flipAxisStr)
        {
            Type = ParseDriverType(typeStr);
            if (string.IsNullOrEmpty(rateStr))
            {
                BaudRate = new string[] { "115200" };
            }
            else
            {
                // Splits on commas without trimming, so "57600,115200" gives two entries.
                BaudRate = rateStr.Split(',');
            }

            FlipAxisStr = flipAxisStr;

        }

        public static SerialDriverType ParseDriverType(string typeStr)
        {
            
            var driverType = SerialDriverType.StandardRepRap;
            if (string.IsNullOrEmpty(typeStr))
            {
                return driverType;
            }
            // Compares case-insensitively and requires an exact match. Any other name, including
            // "wmarlin" without the 6, stays StandardRepRap.
            if (typeStr.ToLower() == "mightyboard")
            {
                driverType = SerialDriverType.S3G;
            }
            else if(typeStr.ToLower() == "wmarlin6")
            {
                driverType = SerialDriverType.WMarlin6;
            }

            return driverType;
            
            
        }

        
    }
}
