/*
 * Pulls frames from an HTTP MJPEG stream on a background task and hands them out by polling.
 * Connect cancels any earlier reader and starts ReadStream, which scans the bytes for JPEG start
 * and end markers. OnFrame decodes and scales each complete frame and places it in newImage under
 * the lock. IsNewImageReady moves that frame into CurrentImage, so frames arriving between two
 * polls replace each other.
 */
namespace MileRia.Connection
{
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using SixLabors.ImageSharp;
    using SixLabors.ImageSharp.PixelFormats;
    using SixLabors.ImageSharp.Processing;
    using ZenbeLio.Agg.Image;
    using Color = ZenbeLio.Agg.Color;

    /// <summary>
    /// A LAN printer's camera: reads its MJPEG stream over HTTP (JPEG frames one after another)
    /// and keeps the newest frame, scaled to the camera's size.
    /// </summary>
    public class AForgeCamera
    {
        private readonly int width;
        private readonly int height;
        private readonly object locker = new object();
        private ImageBuffer newImage;
        private CancellationTokenSource cancellation;

        public enum DownSample
        {
            None
        }

        public AForgeCamera(string cameraName, double width, double height, DownSample downSample)
        {
            // Sizes are truncated to whole pixels with a minimum of 1, so 639.8 becomes 639 and 0
            // becomes 1.
            this.width = Math.Max(1, (int)width);
            this.height = Math.Max(1, (int)height);
            // A blank image is shown until the first frame is taken.
            CurrentImage = new ImageBuffer(this.width, this.height);
        }

        /// <summary>
        /// The frame last taken by IsNewImageReady.
        /// </summary>
        public ImageBuffer CurrentImage { get; private set; }

        public void Connect(string url)
        {
            // Cancels the token of any earlier reader before a new one starts.
            Disconnect();
            cancellation = new CancellationTokenSource();
            var token = cancellation.Token;
            // The task is not awaited; its failures end inside ReadStream's catch.
            Task.Run(() => ReadStream(url, token));
        }

        public void Disconnect()
        {
            // Cancelling makes the reader's pending request or read throw, and that ends the
            // reader.
            cancellation?.Cancel();
            cancellation = null;
        }

        /// <summary>
        /// Whether a frame came since the last call; if so it becomes CurrentImage.
        /// </summary>
        public bool IsNewImageReady()
        {
            lock (locker)
            {
                if (newImage == null)
                {
                    return false;
                }

                CurrentImage = newImage;
                // Cleared so that each frame is reported only once.
                newImage = null;
                return true;
            }
        }

        private async Task ReadStream(string url, CancellationToken token)
        {
            try
            {
                // The stream has no natural end, so only the token stops it, never a timeout.
                using var client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
                using var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token);
                using var stream = await response.Content.ReadAsStreamAsync(token);
                var frame = new MemoryStream();
                var buffer = new byte[8192];
                // previous carries the last byte across reads, so a marker split between two
                // buffers is still found.
                int previous = -1;
                bool inFrame = false;
                int read;
                while ((read = await stream.ReadAsync(buffer, token)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        byte b = buffer[i];
                        if (inFrame)
                        {
                            frame.WriteByte(b);
                            // The end marker is already written at this point, so the bytes passed
                            // on run from FF D8 through FF D9.
                            if (previous == 0xFF && b == 0xD9)
                            {
                                inFrame = false;
                                OnFrame(frame.ToArray());
                            }
                        }
                        else if (previous == 0xFF && b == 0xD8)
                        {
                            // A JPEG starts with FF D8 and ends with FF D9.
                            inFrame = true;
                            // One MemoryStream is reused for every frame. ToArray copies the
                            // bytes, so OnFrame gets its own array.
                            frame.SetLength(0);
                            // The FF byte was read while outside a frame and was not stored, so
                            // both marker bytes are written here.
                            frame.Write(new byte[] { 0xFF, 0xD8 });
                        }

                        previous = b;
                    }
                }
            }
            catch (Exception)
            {
                // Disconnected, or the stream ended or failed: no more frames.
            }
        }

        private void OnFrame(byte[] jpeg)
        {
            // A frame that fails to decode throws, and ReadStream's catch turns that into the end
            // of reading.
            using var image = Image.Load<Rgba32>(jpeg);
            // Scaled to the camera size so that every frame matches the size of CurrentImage.
            image.Mutate(x => x.Resize(width, height));
            var frame = new ImageBuffer(width, height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    var pixel = image[x, y];
                    // Each pixel is copied as its R, G, B and A bytes into the Agg buffer.
                    frame.SetPixel(x, y, new Color(pixel.R, pixel.G, pixel.B, pixel.A));
                }
            }

            lock (locker)
            {
                // An earlier frame that no poll has taken yet is replaced, not queued.
                newImage = frame;
            }
        }
    }
}
