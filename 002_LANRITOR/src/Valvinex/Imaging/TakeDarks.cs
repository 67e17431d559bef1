using System;
using Valvinex.Imager;

namespace Valvinex.Imaging
{
	public class TakeDarks : IImageProcessable
	{
		public double FirstExp { get; set; } = 1;
		public double LastExp { get; set; } = 10;
		public int NumPerExp { get; set; } = 5;
		public bool DeleteExisting { get; set; }
		public TakeDarks(AImager imager)
		{
		}
		public event RedisplayImageHandler OnRedisplay;
		public event ProcessingCompleteHandler OnProcessComplete;
		public event AImager.StatusHandler OnStatus;
		public ValvinexImage LastImage { get; private set; }

		public int InitProcess()
		{
			throw new NotImplementedException("Cameras: the camera panel (ImagerControl), exposures, dark frames and the photon-transfer test");
		}

		public void ProcessImage(ref ValvinexImage image, ROI roi)
		{
			throw new NotImplementedException("Cameras: the camera panel (ImagerControl), exposures, dark frames and the photon-transfer test");
		}
	}
}
