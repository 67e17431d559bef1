// STAND-IN for the CMos camera, which cannot be attached here (see CameraStandIn).
namespace Valvinex.Imager
{
	public class CMos : CameraStandIn
	{
		public CMos() : base("CMos-0", 1.5) { }
	}
}
