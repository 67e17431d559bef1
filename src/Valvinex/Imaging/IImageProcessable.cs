using Valvinex.Imager;

namespace Valvinex.Imaging
{
	/// <summary>Raised when a process wants its image shown again.</summary>
	public delegate void RedisplayImageHandler(object source, ImageEventArgs e);

	/// <summary>Raised when a process has finished and the capture should end.</summary>
	public delegate void ProcessingCompleteHandler(object source, ImageEventArgs e);

	/// <summary>
	/// A step of an image chain. InitProcess prepares it for a run (non-zero means it cannot
	/// run); ProcessImage works on each frame and may replace it, or set it to null to end the
	/// chain for that frame.
	/// </summary>
	public interface IImageProcessable
	{
		int InitProcess();
		void ProcessImage(ref ValvinexImage image, ROI roi);
		event RedisplayImageHandler OnRedisplay;
		event ProcessingCompleteHandler OnProcessComplete;
		event AImager.StatusHandler OnStatus;
		ValvinexImage LastImage { get; }
	}

	/// <summary>A process that follows the tracking box and its centroid.</summary>
	public interface ITrackRegion
	{
		Centroid Cent { get; set; }
		ROI Roi { get; set; }
	}
}
