using System;
using Valvinex.Imager;

namespace Valvinex.Imaging
{
	public class KernelFilter : IImageProcessable
	{
		public enum filterType { BookKeeping, Gaussian, High, Low, LowDebayerFilter, Sharpen, Sketch, EeeCancel }

		public filterType FiltType { get; set; }
		public int Delay { get; set; }
		public KernelFilter(filterType type, int delay)
		{
			FiltType = type;
			Delay = delay;
		}
		public event RedisplayImageHandler OnRedisplay;
		public event ProcessingCompleteHandler OnProcessComplete;
		public event AImager.StatusHandler OnStatus;
		public ValvinexImage LastImage { get; private set; }

		public int InitProcess()
		{
			throw new NotImplementedException("File imager and the processing chain: align and combine, filters, drizzle, saving");
		}

		public void ProcessImage(ref ValvinexImage image, ROI roi)
		{
			throw new NotImplementedException("File imager and the processing chain: align and combine, filters, drizzle, saving");
		}
	}
}
