/*
 * Defines the contract for pages in a settings dialog, a manager list that reports additions,
 * removals and selection, and plugins that register pages with it. SettingsBase supplies defaults:
 * it builds its page on first access and finds an XML resource file belonging to the concrete
 * type's assembly. That file both registers translations with the global translator and locates a
 * bitmap icon beside it.
 */
namespace WELTETIX.RALRONOR
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Drawing;
	using System.Collections;
	using System.Globalization;
	using System.Windows.Forms;
	using WELTETIX.Translation;

	public interface ISettings
	{
		string Id { get; set; }
		string Text { get; set; }
		Image GetImage(Size size);
		Size MinSize { get; set; }
		CultureInfo Language { get; set; }
		Control Page { get; }
		IList AdditionalItems { get; }

		void Activate();
		void Deactivate();

		bool HasApply { get; }
		void Apply();

		bool HasReset { get; }
		void Reset();

		bool HasCancel { get; }
		void Cancel();
	}

	public delegate void SettingsEventHandler(Object sender, Object item);
	public interface ISettingsManager : IList
	{
		int SelectedIndex { get; set; }

		event SettingsEventHandler Added;
		event SettingsEventHandler Removed;
		event SettingsEventHandler Selected;
	}

	public interface ISettingsPlugin
	{
		void Initialize(ISettingsManager sm);
		void Shutdown();
	}

	public abstract class SettingsBase : ISettings
	{
		protected abstract Control CreatePage();

		#region ISettings Members

		public virtual string Id { get { return m_Id; } set { m_Id = value; } }
		public virtual string Text { get { return m_Text; } set { m_Text = value; OnTextChanged(); } }
		public virtual CultureInfo Language { get { return m_Language; } set { m_Language = value; OnLocalize(); } }
		public virtual Size MinSize { get { return m_MinSize; } set { m_MinSize = value; } }
		public virtual IList AdditionalItems { get { return null; } }

		public virtual Control Page
		{
			get
			{
				// The page is created once, on first access; OnLocalize runs right after, so
				// translations are registered when the page is first built.
				if (m_Page == null)
				{
					m_Page = CreatePage();
					OnLocalize();
				}
				return m_Page;
			}
		}

		public virtual Image GetImage(Size size)
		{
			// An empty size returns null before any disk access.
			if (size.IsEmpty)
				return null;

			string filename = GetResourceFilename();
			if (filename == null)
				return null;
			else
				filename = Path.ChangeExtension(filename, ".bmp");

			if (!File.Exists(filename))
				return null;

			Bitmap full = new Bitmap(filename);
			// Returns a copy scaled to the requested size, not the full-size bitmap.
			return new Bitmap(full, size);
		}

		public virtual void Activate()
		{
		}

		public virtual void Deactivate()
		{
		}

		public virtual bool HasApply { get { return false; } }

		public virtual bool HasReset { get { return false; } }

		public virtual bool HasCancel { get { return false; } }

		public virtual void Apply()
		{
		}

		public virtual void Reset()
		{
		}

		public virtual void Cancel()
		{
		}

		#endregion

		protected virtual void OnTextChanged()
		{
			// Before the page exists, only the stored text changes.
			if (m_Page != null)
				m_Page.Text = Text;
		}

		protected virtual void OnLocalize()
		{
			string filename = GetResourceFilename();
			if (filename != null)
				Translator.Global.Add(new XmlTranslatorProvider(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename)), false);
		}

		public virtual string GetResourceFilename()
		{
			Type type = this.GetType();
			// For assembly app\Foo.dll this first tries app\Foo.xml, then app\Foo.res\Foo.xml,
			// else null.
			string filename = Path.ChangeExtension(Assembly.GetAssembly(type).Location, ".xml");

			if (File.Exists(filename))
				return filename;

			string directory = Path.GetDirectoryName(filename);
			string file = Path.GetFileName(filename);
			string name = Path.GetFileNameWithoutExtension(filename);
			filename = Path.Combine(Path.Combine(directory, name + ".res"), file);

			if (File.Exists(filename))
				return filename;

			return null;
		}

		/// <summary>
		/// Captures the global culture when the instance is constructed.
		/// </summary>
		protected CultureInfo m_Language = Translator.Global.CurrentCulture;
		protected Control m_Page = null;

		protected string m_Id = String.Empty;
		protected string m_Text = String.Empty;
		protected Size m_MinSize = new Size(100, 100);
	}
}
