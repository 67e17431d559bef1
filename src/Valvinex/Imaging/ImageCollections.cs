using System.Collections.Generic;
using System.Windows.Forms;

namespace Valvinex.Imaging
{
	/// <summary>Stored images by name.</summary>
	public class ValvinexImageCollection
	{
		private readonly Dictionary<string, ValvinexImage> images = new Dictionary<string, ValvinexImage>();

		public bool Contains(string name) { return name != null && images.ContainsKey(name); }
		public ValvinexImage this[string name] { get { return images[name]; } }
		/// <summary>A name already held is given the new image.</summary>
		public void Add(string name, ValvinexImage image) { images[name] = image; }
		public void Remove(string name) { images.Remove(name); }
	}

	/// <summary>The picture boxes that show stored images, by name.</summary>
	public class PictureBoxCollection
	{
		private readonly Dictionary<string, PictureBox> boxes = new Dictionary<string, PictureBox>();

		public bool Contains(string name) { return name != null && boxes.ContainsKey(name); }
		public PictureBox this[string name] { get { return boxes[name]; } }
		public void Add(string name, PictureBox box) { boxes[name] = box; }
		public void Remove(string name) { boxes.Remove(name); }
	}
}
