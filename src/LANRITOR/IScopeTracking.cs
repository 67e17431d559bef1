namespace LANRITOR
{
	/// <summary>What a camera panel needs of the telescope panel that tracks on its imager.</summary>
	public interface IScopeTracking
	{
		/// <summary>Moves the tracking reference to an image point.</summary>
		void SetTargetLocation(double x, double y);

		/// <summary>The name of the imager the telescope tracks on; empty when none.</summary>
		string SelectedImagerName { get; }

		/// <summary>Raised with true when tracking starts and false when it stops.</summary>
		event LockTrackRegion OnLockTrackRegion;
	}
}
