using System;
using Valvinex.Imaging;

namespace Valvinex.Imager
{
	/// <summary>Carries an image with an imager's or a process's event.</summary>
	public class ImageEventArgs : EventArgs
	{
		public readonly ValvinexImage theImage;

		public ImageEventArgs(ValvinexImage image)
		{
			theImage = image;
		}

		/// <summary>
		/// Callers pass true when an image already shown is sent round again rather than newly
		/// taken; handlers treat both alike.
		/// </summary>
		public ImageEventArgs(ValvinexImage image, bool shownAgain) : this(image) { }
	}
}
