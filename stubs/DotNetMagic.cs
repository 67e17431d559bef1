// STAND-IN for the outside DotNetMagic tab and button library, which no package registry serves.
// It is a small replacement built on WinForms' own TabControl, TabPage and Button, holding only
// the members the program uses.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Common
{
	public enum VisualStyle { IDE }
}

namespace Crownwood.DotNetMagic.Controls
{
	using Crownwood.DotNetMagic.Common;

	public enum VisualAppearance { MultiDocument }

	public enum HideTabsModes { ShowAlways }

	public delegate void SelectTabHandler(TabControl sender, TabPage oldPage, TabPage newPage);

	/// <summary>
	/// A tab page whose Title is the tab's text and whose ToolTip is the tab's tool-tip. The colour
	/// setters and the page's Font are used when the tab strip draws this page's tab.
	/// </summary>
	public class TabPage : System.Windows.Forms.TabPage
	{
		public TabPage() { }

		public TabPage(string title, Control control)
		{
			Title = title;
			if (control != null)
				Controls.Add(control);
		}

		public string Title
		{
			get { return Text; }
			set { Text = value; Parent?.Invalidate(); }
		}

		public string ToolTip
		{
			get { return ToolTipText; }
			set { ToolTipText = value; }
		}

		public bool Selected
		{
			set
			{
				if (value && Parent is TabControl)
					((TabControl)Parent).SelectedTab = this;
			}
		}

		public Color InactiveBackColor { get; set; }
		public Color InactiveTextBackColor { get; set; }
		public Color InactiveTextColor { get; set; }
		public Color SelectBackColor { get; set; }
		public Color SelectTextBackColor { get; set; }
		public Color SelectTextColor { get; set; }

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			Parent?.Invalidate();
		}
	}

	/// <summary>The pages of a TabControl, typed as this library's TabPage.</summary>
	public class TabPageCollection : IEnumerable
	{
		private readonly System.Windows.Forms.TabControl.TabPageCollection pages;
		private readonly TabControl owner;

		internal TabPageCollection(System.Windows.Forms.TabControl.TabPageCollection pages, TabControl owner)
		{
			this.pages = pages;
			this.owner = owner;
		}

		public TabPage this[int index]
		{
			get { return (TabPage)pages[index]; }
		}

		public void Add(TabPage page) { pages.Add(page); }

		public void AddRange(TabPage[] newPages) { pages.AddRange(newPages); }

		public void Remove(TabPage page)
		{
			pages.Remove(page);
			owner.ShowSelected();
		}

		public IEnumerator GetEnumerator() { return pages.GetEnumerator(); }
	}

	/// <summary>
	/// A tab strip that draws each tab with its page's colours and font, raises SelectionChanged
	/// with the old and new page on every change of selection, and raises ClosePressed when the
	/// user chooses Close from the strip's context menu while ShowClose is true.
	/// </summary>
	public class TabControl : System.Windows.Forms.TabControl
	{
		private TabPage lastSelected;

		public event EventHandler ClosePressed;
		public event SelectTabHandler SelectionChanged;

		public TabControl()
		{
			DrawMode = TabDrawMode.OwnerDrawFixed;
			ShowClose = true;
			ContextMenu closeMenu = new ContextMenu();
			MenuItem close = new MenuItem("Close");
			close.Click += (s, e) => { if (ShowClose && SelectedTab != null && ClosePressed != null) ClosePressed(this, EventArgs.Empty); };
			closeMenu.MenuItems.Add(close);
			closeMenu.Popup += (s, e) => close.Enabled = ShowClose && SelectedTab != null;
			ContextMenu = closeMenu;
		}

		public new VisualAppearance Appearance { get; set; }
		public HideTabsModes HideTabsMode { get; set; }
		public bool OfficeDockSides { get; set; }
		public bool ShowArrows { get; set; }
		public bool ShowClose { get; set; }

		public bool TextTips
		{
			get { return ShowToolTips; }
			set { ShowToolTips = value; }
		}

		public new TabPage SelectedTab
		{
			get { return base.SelectedTab as TabPage; }
			set { base.SelectedTab = value; }
		}

		public new Crownwood.DotNetMagic.Controls.TabPageCollection TabPages
		{
			get { return new Crownwood.DotNetMagic.Controls.TabPageCollection(base.TabPages, this); }
		}

		/// <summary>Brings the page's tab into view; WinForms only scrolls to the selected tab.</summary>
		public void MakePageVisible(TabPage page)
		{
			if (SelectedTab == null && base.TabPages.Contains(page))
				SelectedTab = page;
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			RaiseSelectionChanged();
		}

		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			// WinForms selects the first page added without raising SelectedIndexChanged.
			if (lastSelected == null && SelectedTab != null)
				RaiseSelectionChanged();
		}

		/// <summary>
		/// After a removal the selected index can stay while the page under it changes, and WinForms
		/// then neither shows that page nor raises SelectedIndexChanged.
		/// </summary>
		internal void ShowSelected()
		{
			if (SelectedTab != null && SelectedTab != lastSelected)
			{
				((Control)SelectedTab).Visible = true;
				RaiseSelectionChanged();
			}
		}

		private void RaiseSelectionChanged()
		{
			TabPage newPage = SelectedTab;
			if (newPage == lastSelected)
				return;
			TabPage oldPage = lastSelected;
			lastSelected = newPage;
			if (newPage != null && SelectionChanged != null)
				SelectionChanged(this, oldPage, newPage);
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			TabPage page = base.TabPages[e.Index] as TabPage;
			if (page == null)
			{
				base.OnDrawItem(e);
				return;
			}
			bool selected = (e.State & DrawItemState.Selected) != 0;
			Color back = selected ? page.SelectBackColor : page.InactiveBackColor;
			Color textBack = selected ? page.SelectTextBackColor : page.InactiveTextBackColor;
			Color text = selected ? page.SelectTextColor : page.InactiveTextColor;
			if (!textBack.IsEmpty) back = textBack;
			using (Brush b = new SolidBrush(back.IsEmpty ? (selected ? SystemColors.Window : SystemColors.Control) : back))
				e.Graphics.FillRectangle(b, e.Bounds);
			TextRenderer.DrawText(e.Graphics, page.Title, page.Font, e.Bounds,
				text.IsEmpty ? SystemColors.ControlText : text,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
		}
	}

	/// <summary>A button whose Style picks its look: IDE is a flat button.</summary>
	public class ButtonWithStyle : System.Windows.Forms.Button
	{
		private VisualStyle style;

		public VisualStyle Style
		{
			get { return style; }
			set
			{
				style = value;
				FlatStyle = value == VisualStyle.IDE ? FlatStyle.Flat : FlatStyle.Standard;
			}
		}
	}
}
