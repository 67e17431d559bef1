using System;

namespace LANRITOR
{
	public class RemAccess
	{
		public enum Status { OK, ImageNotAvailable, Error }

		public IRemAccImgMgr ImgMgr { get; set; }
		public IRemAccImgrCon ImgrCon { get; set; }
		public bool Listening { get; private set; }

		public void StartListening()
		{
			throw new NotImplementedException("Remote access: drive the first camera over the network");
		}

		public void StopListening()
		{
		}
	}
}
