using System;
using Valvinex.Imager;

namespace Valvinex.Imaging
{
	public class PhotonXfer : IImageProcessable
	{
		public int ExpCnt { get; set; } = 10;
		public double LastExp { get; set; } = 1;
		public PhotonXfer(AImager imager)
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
