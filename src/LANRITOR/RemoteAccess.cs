/*
 * Declares remote-access imaging contracts, each returning RemAccess.Status: one interface saves
 * images to files and sets two track boxes, one sets exposures and starts or stops, plus a lock
 * callback.
 */
using System.Windows.Forms;

namespace LANRITOR
{
    public interface IRemAccImgMgr
    {
        RemAccess.Status ImageNow(string filename);
        RemAccess.Status ImageLive(string filename);
        /// <summary>
        /// Takes two boxes, each given as a size followed by its X and Y.
        /// </summary>
        RemAccess.Status TrackBox(int Size1, int X1, int Y1,
                                                int Size2, int X2, int Y2);
    }
    public interface IRemAccImgrCon
    {
        RemAccess.Status LongExpEnable(bool ena);
        RemAccess.Status LiveExp(double exp);
        RemAccess.Status LongExp(double exp);
        RemAccess.Status Start();
        RemAccess.Status Stop();

    }
    public delegate void LockTrackRegion(bool lockit);
}
