/*
 * Shows a network camera stream inside a widget. Connect builds a stream URL on port 8080 from the
 * given IP, opens the camera and marks the widget connected. OnDraw polls the camera and renders
 * its current image only while the widget is connected. Closing the widget disconnects the camera.
 */
using MileRia.Connection;
using ZenbeLio.Agg;
using ZenbeLio.Agg.Image;
using ZenbeLio.Agg.UI;
using ZenbeLio.VectorMath;
using System;
using System.Threading.Tasks;

namespace MileRia.View
{
	public class WebCamWidget : GuiWidget
	{
		private AForgeCamera camera;
		private ImageBuffer imageBuffer;
		private object imagelocker = new object();
		private Vector2 parentSize;
		public bool ParentVisible = false;

		private bool connected = false;

		public WebCamWidget(Vector2 size)
		{
			parentSize = size;
			camera = new AForgeCamera(null,size.X, size.Y, AForgeCamera.DownSample.None);
			AnchorAll();
		}
		public override void OnClosed(EventArgs e)
		{
			Disconnect();
			base.OnClosed(e);
		}
		public override void OnDraw(Graphics2D graphics2D)
		{
			base.OnDraw(graphics2D);
			if (!connected)
				return;
			camera.IsNewImageReady();
			// The frame is stretched to the construction size minus one pixel. For example, a size
			// of 320 by 240 draws to the corners 0,0 and 319,239.
			graphics2D.Render(camera.CurrentImage, 0.0, 0.0, parentSize.X - 1, parentSize.Y - 1);
			// Invalidating on every draw requests the next draw, so frames keep refreshing until
			// Disconnect clears connected.
			Invalidate();
		}


		void RenderImage(ImageBuffer image)
		{
			Task.Run(() =>
			{
				lock (imagelocker)
				{
						//RAW Image comes in variable vertical size, needs to be resized
						double ratioX = parentSize.X / image.Width;
						
						image.ScaleImage(ratioX);
					
					UiThread.RunOnIdle(() =>
					{
						imageBuffer = image;				
						Invalidate();
					});
				}
			});
		}

		public void Connect(string ip)
		{
			camera.Connect("http://" + ip + ":8080/?action=stream");
			connected = true;
		}
		public void Disconnect()
		{
			camera.Disconnect();
			connected = false;
		}
	}
}
