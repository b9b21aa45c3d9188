using System;
using System.Xml;
using System.Text;

namespace CoreLib.Io {
	/// <summary>
	/// The abstract "utility" class of all profiles that are stored as XML.
	/// </summary>
	public abstract class XmlBased : Profile {
		/// <summary>
		/// The internal buffer in use for this object.
		/// </summary>
		internal XmlBuffer m_buffer;

		/// <summary>
		/// Defaults to UTF-8. The copy constructor takes the source profile's encoding instead.
		/// </summary>
		private Encoding m_encoding = Encoding.UTF8;

		/// <summary>
		/// Initializes a new instance of the <see cref="XmlBased"/> class.
		/// </summary>
		protected XmlBased() {}
		/// <summary>
		/// Initializes a new instance of the <see cref="XmlBased"/> class.
		/// </summary>
		/// <param name="fileName">Name of the file that is managed.</param>
		protected XmlBased(string fileName) : base(fileName) {}
		/// <summary>
		/// Initializes a new instance of the <see cref="XmlBased"/> class.
		/// </summary>
		/// <param name="profile">The profile to copy.</param>
		protected XmlBased(XmlBased profile) : base(profile) { m_encoding = profile.Encoding; }

		/// <summary>
		/// Returns a representation of this class as an <see cref="XmlDocument"/>.
		/// </summary>
		/// <returns>An <see cref="XmlDocument"/> object that represents the contents of this profile.  Returns null if no file exists.</returns>
		protected XmlDocument GetXmlDocument() {
			// A buffered profile reads from its buffer rather than the file, so buffered edits are
			// visible.
			if (m_buffer != null)
				return m_buffer.XmlDocument;
			VerifyName();
			// A missing file yields null, not an empty document, so callers must handle null.
			if (!File.Exists(Name))
				return null;
			XmlDocument doc = new XmlDocument();
			// A null resolver stops external resources such as DTDs from being fetched during
			// loading.
			doc.XmlResolver = null;
			doc.Load(Name);
			return doc;
		}
		/// <summary>
		/// Saves the specified XmlDocument to the underlying file.
		/// </summary>
		/// <param name="doc">The XmlDocument to save.</param>
		protected void Save(XmlDocument doc) {
			// While buffered, the document is not written here. The flag records that the buffer
			// holds unsaved changes.
			if (m_buffer != null)
				m_buffer.m_needsFlushing = true;
			else
				doc.Save(Name);
		}
		/// <summary>
		/// Gets a buffer for this object that allows locking.
		/// </summary>
		/// <param name="lockFile">Should the file be locked?  If you don't know what this means, this is safe to set 'true'.</param>
		/// <returns>A buffer for the object</returns>
		public XmlBuffer Buffer(bool lockFile) {
			// The buffer is created only once. Later calls return the same buffer and ignore
			// lockFile.
			if (m_buffer == null)
				m_buffer = new XmlBuffer(this, lockFile);
			return m_buffer;
		}
		/// <summary>
		/// Gets a buffer for this object that allows locking.
		/// </summary>
		/// <returns>A buffer for the object</returns>
		public XmlBuffer Buffer() {
			return Buffer(true);
		}
		/// <summary>
		/// Buffering determines whether or not the specified XmlBased object is currently buffered.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if currently buffered; otherwise, <c>false</c>.
		/// </value>
		public bool Buffering {
			get {
				return m_buffer != null;
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="Encoding"/> of this profile, which dictates the encoding
		/// used in the output XML file.
		/// </summary>
		/// <value>
		/// The encoding.
		/// </value>
		public Encoding Encoding {
			get {
				return m_encoding;
			}
			// Setting the current encoding raises no events. The first RaiseChangeEvent can cancel
			// the change, and the second reports it after the value is stored.
			set {
				this.VerifyNotReadOnly();
				if (m_encoding == value)
					return;
				if (!this.RaiseChangeEvent(true, ProfileChangeType.Other, null, "Encoding", value))
					return;
				m_encoding = value;
				this.RaiseChangeEvent(false, ProfileChangeType.Other, null, "Encoding", value);
			}
		}
	}
}
