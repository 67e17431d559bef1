using System;
using System.Windows.Forms;
using Valvinex.Imager;
using Valvinex.Imaging;

namespace LANRITOR
{
	public class ImagerControl : UserControl, IRemAccImgrCon
	{
		public AImager TheImager { get; set; }
		public ImageManagerControl TheManager { get; set; }
		public IScopeTracking ScopeTrack { get; set; }

		private const string Title = "Cameras: the camera panel (ImagerControl), exposures, dark frames and the photon-transfer test";
		public RemAccess.Status LongExpEnable(bool ena) { throw new NotImplementedException(Title); }
		public RemAccess.Status LiveExp(double exp) { throw new NotImplementedException(Title); }
		public RemAccess.Status LongExp(double exp) { throw new NotImplementedException(Title); }
		public RemAccess.Status Start() { throw new NotImplementedException(Title); }
		public RemAccess.Status Stop() { throw new NotImplementedException(Title); }
	}
}
