using System;
using System.Linq;

namespace MileRia.Setting
{
    /// <summary>
    /// Wireless LAN and camera capabilities of a machine
    /// </summary>
    public class WMachineLan
    {
        /// <summary>
        /// Whether supports WIFI
        /// </summary>
        public bool HasWlan { get; private set; }
        /// <summary>
        /// Whether supports camera
        /// </summary>
        public bool HasCamera { get; private set; }
        /// <summary>
        /// WIFI module type
        /// </summary>
        public WLanType LanType { get; private set; }
        /// <summary>
        /// When printing, x/y/z is flip or not
        /// </summary>
        public string FlipAxisStr { get; private set; }
        /// <summary>
        /// Type code for printer, each machine has different type code. The length of code is 4
        /// </summary>
        public string TypeCode { get; private set; }
        /// <summary>
        /// Recomputed from FlipAxisStr on every read.
        /// </summary>
        public ZenbeLio.VectorMath.Vector3Float FlipVector { get => GetFlipAxis(FlipAxisStr); }

        /// <summary>
        /// Each of "x", "y" and "z" found anywhere in the string sets that axis to -1. The match is
        /// case-sensitive, so "X" leaves X at 1. A null or empty string gives (1, 1, 1).
        /// </summary>
        public static ZenbeLio.VectorMath.Vector3Float GetFlipAxis(string flipStr)
        {
            double XFlip = 1;
            double YFlip = 1;
            double ZFlip = 1;
            if (flipStr != null)
            {
                if (flipStr.Contains("x"))
                    XFlip = -1;
                if (flipStr.Contains("y"))
                    YFlip = -1;
                if (flipStr.Contains("z"))
                    ZFlip = -1;
            }
            return new ZenbeLio.VectorMath.Vector3Float(XFlip, YFlip, ZFlip);
        }

        /// <summary>
        /// TypeCode is left null here.
        /// </summary>
        public WMachineLan()
        {
            HasWlan = false;
            HasCamera = false;
            LanType = WLanType.ESP32;
            FlipAxisStr = "";
        }
        public WMachineLan(bool hasWLan, bool hasCamera, WLanType lanType, string flipAxisStr, string typeCode)
        {
            HasWlan = hasWLan;
            HasCamera = hasCamera;
            LanType = lanType;
            FlipAxisStr = flipAxisStr;
            TypeCode = typeCode;
        }
    }
}
