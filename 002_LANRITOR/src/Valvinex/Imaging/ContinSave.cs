using System;
using Valvinex.Imager;

namespace Valvinex.Imaging
{
	public class ContinSave : IImageProcessable, IDisposable
	{
		public void Dispose() { }
		public string FileName { get; private set; }
		public ContinSave(string objName, ValvinexImage.FileType fileType, bool final)
		{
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
