// STAND-IN for the DSI camera, which cannot be attached here (see CameraStandIn).
namespace Valvinex.Imager
{
	public class DSI : CameraStandIn
	{
		public DSI() : base("DSI-0", 2.0) { }
	}
}
