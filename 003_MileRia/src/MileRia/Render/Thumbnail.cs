/*
 * Renders a scene to a square image, optionally rotates it, encodes it and returns the bytes as
 * hex text lines between fixed marker lines. GetSceneThumbnailHexString is the entry point. It
 * gets the pixels from GanerateSceneThumbnail, then calls GetSjepgBytes or GetJepgBytes depending
 * on the thumbnail type, and splits the result into lines of MaxByteNum bytes. The only shared
 * state is the content provider, which is created once in the constructor and reused by every
 * call.
 */
using ZenbeLio.Agg;
using ZenbeLio.Agg.Image;
using ZenbeLio.MatterControl;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MileRia.Setting;
using Color = ZenbeLio.Agg.Color;

namespace MileRia.Render
{
    public class Thumbnail
    {
        private MeshContentProvider meshContentProvider;
        /// <summary>
        /// Bytes per hex data line; each byte becomes two hex characters, so a full line carries 80
        /// characters after the prefix.
        /// </summary>
        const int MaxByteNum = 40;
        public Thumbnail()
        {
            meshContentProvider = new MeshContentProvider();
        }

        /// <summary>
        /// Ganerate the thumbnail from the scene
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private ImageBuffer GanerateSceneThumbnail(ZenbeLio.DataConverters3D.InteractiveScene scene,
            int size,
            Dictionary<int, Color> materialColors)
        {
           // Width and height both take size, so the image is square, which lets GetSjepgBytes
           // crop strips using size as the width.
           return meshContentProvider.GetThumbnail(scene,string.Empty, size, size, materialColors);
        }

        /// <summary>
        /// Get printer hex string with Belraren printer codes
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public List<string> GetSceneThumbnailHexString(ZenbeLio.DataConverters3D.InteractiveScene scene,
            int size,
            int rotateAngle, ThumbnailType thumbnailType,
            Dictionary<int,Color> materialColors)
        {
            List<string> retCodeLs = new List<string>();
            var image = GanerateSceneThumbnail(scene, size,materialColors);

            // A null render yields an empty list, without even the start and end marker lines.
            if (image != null)
            {
                var img = ZenbeLio.Agg.Image.ImageIO.ImageBufferToImage(image);
                // Any angle other than 90, 180 or 270 leaves the image as rendered; because the
                // image is square, rotating it keeps its dimensions.
                switch (rotateAngle)
                {
                    case 90:
                        img.Mutate(x =>
                        {
                            x.RotateFlip(SixLabors.ImageSharp.Processing.RotateMode.Rotate90, SixLabors.ImageSharp.Processing.FlipMode.None);
                        });
                        break;
                    case 180:
                        img.Mutate(x =>
                        {
                            x.RotateFlip(SixLabors.ImageSharp.Processing.RotateMode.Rotate180, SixLabors.ImageSharp.Processing.FlipMode.None);
                        });
                        break;
                    case 270:
                        img.Mutate(x =>
                        {
                            x.RotateFlip(SixLabors.ImageSharp.Processing.RotateMode.Rotate270, SixLabors.ImageSharp.Processing.FlipMode.None);
                        });
                        break;
                }
                // The block-wise format needs the side length for its header and strip cropping,
                // so size is passed as a ushort; plain JPEG needs only the image.
                var bytes = thumbnailType == ThumbnailType.Sjpeg ? GetSjepgBytes(img, (ushort)size) : GetJepgBytes(img);

                StringBuilder hexSb = new StringBuilder();
                int index = 0;
                retCodeLs.Add(";Start printer preprocessing data.Do not change the following data");
                retCodeLs.Add("W221");
                foreach (byte b in bytes)
                {
                    hexSb.Append(b.ToString("x2"));
                    index++;
                    // Flushes at every 40th byte and at the last byte, so 100 bytes give data
                    // lines of 40, 40 and 20 bytes, while an empty array gives no data lines at
                    // all.
                    if (index % MaxByteNum == 0 || index == bytes.Length)
                    {
                        retCodeLs.Add("W220 " + hexSb.ToString());
                        hexSb = new StringBuilder();
                    }
                }
                retCodeLs.Add("W222");
                retCodeLs.Add(";End printer preprocessing data");
            }
            return retCodeLs;
        }

        private byte[] GetJepgBytes(SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32> bitmap)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                // Uses ImageSharp's default JPEG encoder settings, as does each strip in
                // GetSjepgBytes.
                bitmap.SaveAsJpeg(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Format of SJPEG:
        /// Field Name              Byte number     data type
        /// Header name             7               ASCII
        /// value1                  1               NULL
        /// Version Number          6               ASCII
        /// value2                  Null
        /// Image width             2               uint16
        /// Image height            2               uint16
        /// Number of blocks        2               uint16
        /// Block height            2               uint16
        /// Block data size          BK*2                    uint16
        /// block data              N
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        private byte[] GetSjepgBytes(SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32> bitmap,ushort size)
        {
            const string NAME_TYPE = "_SJPG__";
            const string VERSION_TYPE = "V1.00";

            List<byte> retBytes = new List<byte>();
            ushort width = size;
            ushort height = size;
            // Fixed strip height. Size 100 gives 5 strips; size 110 also gives 5, so its bottom 10
            // rows are not encoded, and any size below 20 gives no strips, only the header.
            ushort blockHeight = 20;
            ushort blockNum = (ushort)(height / blockHeight);
            List<UInt16> blockLengths = new List<UInt16>();
            List<byte> blocksByte = new List<byte>();
            for (int i = 0; i < blockNum; i++)
            {
                // A per-iteration copy, so the crop lambda uses this iteration's index.
                var blIdx = i;
                using SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32> img = bitmap.Clone(x =>
                {
                    // Strip i covers rows i*20 through i*20+19 across the full width and is
                    // encoded as its own independent JPEG.
                    x.Crop(new SixLabors.ImageSharp.Rectangle(0, blIdx * blockHeight, width, blockHeight));
                });
                using (var stream = new System.IO.MemoryStream())
                {
                    img.SaveAsJpeg(stream);
                    byte[] jpegBytes= stream.ToArray();
                    // Lengths are kept in strip order so that a reader can find where each strip
                    // starts in the concatenated data.
                    blockLengths.Add((UInt16)(jpegBytes.Length));
                    blocksByte.AddRange(jpegBytes);
                }
            }
            
            // Both header strings are written as UTF-8 bytes, each followed by a single zero byte.
            retBytes.AddRange(Encoding.UTF8.GetBytes(NAME_TYPE));
            retBytes.Add(0x00);
            retBytes.AddRange(Encoding.UTF8.GetBytes(VERSION_TYPE));
            retBytes.Add(0x00);
            // BitConverter writes two bytes per ushort in the platform byte order, which is
            // little-endian on common hardware.
            retBytes.AddRange(BitConverter.GetBytes(width));
            retBytes.AddRange(BitConverter.GetBytes(height));
            retBytes.AddRange(BitConverter.GetBytes(blockNum));
            retBytes.AddRange(BitConverter.GetBytes(blockHeight));
            // One two-byte length per strip, in the same order as the strip data appended after
            // the table.
            foreach (var blockLen in blockLengths)
            {
                retBytes.AddRange(BitConverter.GetBytes(blockLen));
            }
            retBytes.AddRange(blocksByte);
            return retBytes.ToArray();
        }
    }
}
